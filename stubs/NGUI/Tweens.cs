// Stand-in for NGUI (widget kit): the scale tween.
using UnityEngine;

public class TweenScale : MonoBehaviour
{
    public float duration = 1f;
    public Vector3 from = Vector3.one, to = Vector3.one;
    float mFactor, mDirection = 1f;

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
        Update();
    }

    // Advances the factor; the tween switches itself off at the end, as NGUI does.
    protected void Update()
    {
        mFactor = Mathf.Clamp01(mFactor + mDirection * (duration > 0f ? Time.deltaTime / duration : 1f));
        transform.localScale = Vector3.Lerp(from, to, mFactor);
        if (mDirection > 0 ? mFactor >= 1f : mFactor <= 0f) enabled = false;
    }
}
