/// <summary>
/// Touch gesture shapes: vertical, horizontal, or an upward or downward curve.
/// </summary>
public enum TouchPatternType
{
	Vertical, Horizantal, UpCurve, DownCurve
}
