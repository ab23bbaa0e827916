// Stand-in for Unity's legacy Animation (no clips: the art is not here), AnimationCurve and Keyframe.
using System;
using System.Collections;
using System.Linq;
namespace UnityEngine
{
    public enum AnimationCullingType { AlwaysAnimate }
    public class AnimationState
    {
        public float time { get; set; }
        public float speed { get; set; } = 1;
        public float length { get; }
    }
    /// <summary>Blank legacy animation: it holds no clips, so Play finds none and nothing plays.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        public AnimationCullingType cullingType { get; set; }
        public bool isPlaying => false;
        public bool Play(string animation) { Debug.Log($"The AnimationClip '{animation}' could not be played because it couldn't be found!"); return false; }
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public IEnumerator GetEnumerator() => new AnimationState[0].GetEnumerator();
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>Hermite curve over keys sorted by time, clamped outside them (serialized as its public field keys).</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0;
            var k = keys.OrderBy(x => x.time).ToArray();
            if (t <= k[0].time) return k[0].value;
            if (t >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0; while (t > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }
}
