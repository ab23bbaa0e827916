/*
 * Plays named sprite flipbook clips on a SpriteRenderer that the component adds in Start.
 * CrossFade or PauseOnLastFrame selects a clip, and Update shows the sprite at the fractional
 * frame index, then advances it. Once the index passes the last sprite, the clip is cleared, so
 * IsPlaying turns false while the renderer keeps the last sprite.
 */
using System;
using System.Linq;
using UnityEngine;

public class FrameAnimation : MonoBehaviour, IAnimation
{
    public FrameAnim[] FrameAnims;
    private FrameAnim _currentFrameAnim;
    private float _FrameIndex;
    private SpriteRenderer _spriteRenderer;
    public string SortingLayerName;

    public FrameAnimation()
    {
        Speed = 1;
    }

    public bool IsPlaying
    {
        get { return _currentFrameAnim != null; }
    }

    public float Speed { get; set; }

    public void CrossFade(string animationName, float fade)
    {
        // The fade argument is ignored; First throws if no clip has this name.
        _currentFrameAnim = FrameAnims.First(anim => anim.AnimationName == animationName);
        _FrameIndex = 0;
    }

    /// <summary>
    /// Shows the named clip's last sprite, which the renderer keeps once the clip ends; Speed is
    /// left unchanged.
    /// </summary>
    public void PauseOnLastFrame(string animationName)
    {
        _currentFrameAnim = FrameAnims.First(anim => anim.AnimationName == animationName);
        _FrameIndex = _currentFrameAnim.Sprites.Length - 1;
    }

    private void Start()
    {
        _spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        if (!string.IsNullOrEmpty(SortingLayerName))
            _spriteRenderer.sortingLayerName = SortingLayerName;
    }

    private void Update()
    {
        // A clip with no sprites is never cleared, so IsPlaying stays true.
        if (_currentFrameAnim == null || _currentFrameAnim.Sprites.Length == 0)
            return;

        _spriteRenderer.sprite = _currentFrameAnim.Sprites[(int)_FrameIndex];
        // With Fps 12, Speed 1 and 60 updates a second, the index grows by 0.2 per update, so each
        // sprite shows for five updates.
        _FrameIndex += Time.deltaTime * Speed * _currentFrameAnim.Fps;
        if (_FrameIndex >= _currentFrameAnim.Sprites.Length)
        {
            _FrameIndex = 0;
            _currentFrameAnim = null;
        }
    }
}

[Serializable]
public class FrameAnim
{
    public string AnimationName;
    public int Fps;
    public Sprite[] Sprites;
}
