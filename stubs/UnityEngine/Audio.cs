// Stand-in for Unity's audio: silent sources that play a clip for its length in game time.
using System;
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }
    public class AudioSource : Behaviour
    {
        bool playing; float start; int startFrame; float oneShotEnd = -1;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public float time => playing ? Time.time - start : 0;
        /// <summary>True from Play until the clip's length has passed (always while loop is set).</summary>
        public bool isPlaying => playing && clip != null && (loop || Time.frameCount == startFrame || Time.time - start < clip.length) || Time.time < oneShotEnd;
        public void Play() { playing = true; start = Time.time; startFrame = Time.frameCount; }
        public void Pause() => playing = false;
        public void Stop() { playing = false; oneShotEnd = -1; }
        public void PlayOneShot(AudioClip clip) { if (clip != null) oneShotEnd = Math.Max(oneShotEnd, Time.time + clip.length); }
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
    }
}
