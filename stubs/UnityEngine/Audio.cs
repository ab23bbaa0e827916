// Stand-in for Unity's audio: silent sources; a clip is blank art of no length, so it plays only in the frame it starts.
using System;
namespace UnityEngine
{
    public class AudioClip : Object { }
    public class AudioSource : Behaviour
    {
        bool playing; int startFrame;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        /// <summary>True in the frame of Play, and on while loop is set.</summary>
        public bool isPlaying => playing && clip != null && (loop || Time.frameCount == startFrame);
        public void Play() { playing = true; startFrame = Time.frameCount; }
        public void Pause() => playing = false;
        public void Stop() => playing = false;
        public void PlayOneShot(AudioClip clip) { }
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
    }
}
