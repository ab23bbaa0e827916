// Stand-in for NGUI (widget kit): tweens.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public float tweenFactor;
    float mDirection = 1f;

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
        Update();
    }

    // Advances the factor; the tween switches itself off at the end, as NGUI does.
    protected void Update()
    {
        tweenFactor = Mathf.Clamp01(tweenFactor + mDirection * (duration > 0f ? Time.deltaTime / duration : 1f));
        bool done = mDirection > 0 ? tweenFactor >= 1f : tweenFactor <= 0f;
        OnUpdate(tweenFactor, done);
        if (done) enabled = false;
    }

    protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;

    protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = Vector3.Lerp(from, to, factor); }
}
