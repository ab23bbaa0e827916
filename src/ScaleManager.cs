/*
 * Drives a grow-then-shrink pulse on the x and y scale of registered transforms. Callers register
 * a ScaleParameterInfo through AddScaleParamer and call Tick each frame. Tick advances timers by
 * Time.deltaTime, sets localScale, and passes the ratio and phase to ExtraAction. At Duration it
 * restores BaseScale, drops the entry and reports End.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 弹跳缩放效果物体管理类
/// </summary>
public class ScaleManager
{
    /// <summary>
    /// Keyed by transform, so each transform has at most one active pulse.
    /// </summary>
    private readonly Dictionary<Transform, ScaleParameterInfo> _scaleParameterInfos = new Dictionary<Transform, ScaleParameterInfo>();
    public void Tick()
    {
        // Iterates a snapshot because entries are removed inside the loop, which would break
        // direct dictionary enumeration.
        foreach (var item in _scaleParameterInfos.ToArray())
        {
            item.Value.Timer += Time.deltaTime;
            if (item.Value.Timer >= item.Value.Duration)
            {
                item.Value.Transform.localScale = item.Value.BaseScale;
                _scaleParameterInfos.Remove(item.Key);
                if (item.Value.ExtraAction != null)
                    item.Value.ExtraAction(0, ScaleState.End);
                continue;
            }
            float ratio;
            ScaleState scaleState = ScaleState.Middle;
            // Start is reported only on the first Tick after registration.
            if (item.Value.First)
            {
                scaleState = ScaleState.Start;
                item.Value.First = false;
            }
            if (item.Value.Timer < item.Value.Duration / 2)
            {
                ratio = item.Value.Timer / item.Value.Duration * 2;
                float scale = ratio * item.Value.ScaleRatio;
                item.Value.Transform.localScale = item.Value.BaseScale + new Vector3(scale, scale);

            }
            else
            {
                // Falls linearly from 1 to 0. With Duration 1 and ScaleRatio 0.2, a Timer of 0.75
                // gives 1 - 0.25*2 = 0.5, so 0.1 is added to x and y.
                ratio = 1 - (item.Value.Timer - item.Value.Duration / 2) / item.Value.Duration * 2;
                float scale = ratio * item.Value.ScaleRatio;
                item.Value.Transform.localScale = item.Value.BaseScale + new Vector3(scale, scale);
            }
            if (item.Value.ExtraAction != null)
                item.Value.ExtraAction(ratio, scaleState);
        }
    }
    public void AddScaleParamer(ScaleParameterInfo scaleParameterInfo)
    {
        // Re-adding a transform mid-pulse keeps the earlier BaseScale. The new info's constructor
        // captured the currently enlarged scale.
        if (_scaleParameterInfos.ContainsKey(scaleParameterInfo.Transform))
        {
            scaleParameterInfo.BaseScale = _scaleParameterInfos[scaleParameterInfo.Transform].BaseScale;
        }
        _scaleParameterInfos[scaleParameterInfo.Transform] = scaleParameterInfo;
    }
}
public class ScaleParameterInfo
{
    public ScaleParameterInfo(Transform transform, float scaleRatio, float duration)
    {
        Transform = transform;
        ScaleRatio = scaleRatio;
        Duration = duration;
        BaseScale = transform.localScale;
        First = true;
    }

    public bool First { get; set; }
    public float ScaleRatio { get; set; }
    public Transform Transform { get; set; }
    public float Duration { get; set; }
    public float Timer { get; set; }
    public Vector3 BaseScale { get; set; }
    public Action<float, ScaleState> ExtraAction { get; set; }
}
