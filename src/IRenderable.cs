/// <summary>
/// An object drawn in front of the forward transforms of another renderable, scaled with depth
/// when IsScalable.
/// </summary>
public interface IRenderable
{
    ForwardTransformInfo GetForwardTransformInfo();

    bool IsScalable { get; }
}
