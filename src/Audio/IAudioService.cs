/*
 * Contract for sound playback: per-category volume, a shared speed, one-off clips, and a music
 * track that can be switched between states, paused and resumed.
 */
using UnityEngine;

namespace Audio
{
    public interface IAudioService
    {
        float Speed { get; set; }

        void UpdateVolume(AudioCategory audioCategory, float volume);
        void Play(AudioPlayBackInfo audioPlayBackInfo);
        void SetMusicState(MusicState state, bool resumePlay);
        void PauseMusic();
        void ResumeMusic();
        void PlayOneShotMusic(AudioClip audioClip);
        void InitializeMusicSource();
    }

    /// <summary>
    /// Values that SetMusicState accepts.
    /// </summary>
    public enum MusicState
    {
        Menu, Game, GameOver, Boss
    }
}
