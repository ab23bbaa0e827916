/*
 * Serializable settings holding three animation curves, a duration and a delay.
 */
using UnityEngine;

[System.Serializable]
public class CameraShake {
	public AnimationCurve ZoomRatio;
	public AnimationCurve X;
	public AnimationCurve Y;
	public float Duration;
	public float DelayTime = 0f;
}
