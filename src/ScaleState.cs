/// <summary>
/// Three scale states in order: start, middle and end.
/// </summary>
public enum ScaleState
{
	Start,
	Middle,
	End
}
