namespace AnimationOrTween
{
	/// <summary>
	/// Direction that the tween should play.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Values are signed so a direction can multiply a step: -1 runs backward and 1 runs
		/// forward.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}
