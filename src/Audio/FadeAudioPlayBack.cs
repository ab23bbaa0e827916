/*
 * Fade-out state: elapsed seconds, starting volume, and the clip queued to play after it.
 */
using Audio;

namespace Audio
{
  public class FadeAudioPlayBack
  {
  public AudioPlayBackData AudioPlayBackData { get; set; }
  public AudioPlayBackData LastAudioPlayBackData { get; set; }
    public float Position { get; set; }
  public float MainVolume { get; set; }
  }
}
