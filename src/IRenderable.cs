/// <summary>
/// Marks an object that can be the base renderable of a ForwardTransformInfo.
/// </summary>
public interface IRenderable
{
}
