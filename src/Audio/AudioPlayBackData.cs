/*
 * Pairs a playback request with the clip resolved for it.
 */
using Audio;
using UnityEngine;

namespace Audio
{
  public class AudioPlayBackData
  {
    public AudioPlayBackInfo AudioPlayBackInfo { get; set; }
    public AudioClip AudioClip { get; set; }
  }
}
