/*
 * Plays game sounds on each actor's own AudioSource and runs background music on two persistent
 * sources. Play filters a request by data, priority, chance and delay, then InternalPlay resolves
 * the clip, registers the actor's category for volume, and either plays at once or, while the
 * actor is still sounding, queues the clip behind a fade. Each frame, Update prunes finished
 * entries, applies Speed as pitch, advances fades and starts another track once music ends.
 * Volumes are kept per category, filled by Initialize from the setting service, and music needs
 * InitializeMusicSource before it can sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Audio
{

  [Service(AutoLoad = true)]
  public class AudioService : MonoBehaviour, IAudioService
  {
    /// <summary>
    /// Initialize fills one entry per enum value; UpdateSourceVolume reads it without a fallback,
    /// so a missing category throws.
    /// </summary>
    private readonly Dictionary<AudioCategory, float> _volumeMap = new Dictionary<AudioCategory, float>();
    /// <summary>
    /// Last playback info per actor, used to reapply volume to every known source and to hold an
    /// actor to one category.
    /// </summary>
    private readonly Dictionary<Actor, AudioPlayBackInfo> _audioSourceMap = new Dictionary<Actor, AudioPlayBackInfo>();
    /// <summary>
    /// Holds at most one entry per actor: InternalPlay drops the old entry before adding the new
    /// one, and Update removes entries whose source has stopped.
    /// </summary>
    private readonly List<AudioPlayBackData> _audioPlayBackDatas = new List<AudioPlayBackData>();
    /// <summary>
    /// Each rule can veto a play; while the array is empty, All returns true and no play is vetoed.
    /// </summary>
    private IAudioRestrictionRule[] _audioRestrictionRules;
    private bool _isInitialized;
    /// <summary>
    /// Makes the first SetMusicState call start music even when the state equals the default value.
    /// </summary>
    private bool _firstMusicStateSet = true;
    private AudioSource _musicSource;
    private AudioSource _oneShotMusicSource;
    private bool _musicInitialized;
    private bool _paused;
    private MusicState _musicState;
    [Dependent]
    private ISettingService _settingService;
    private readonly List<FadeAudioPlayBack> _fadeAudioPlayBacks = new List<FadeAudioPlayBack>();
    /// <summary>
    /// True while a music clip loads asynchronously; it stops PlayNextMusic from starting a second
    /// load each frame while Update sees the music source idle.
    /// </summary>
    private bool _assetLoading;
    /// <summary>
    /// Music volume set before the music sources exist; InitializeMusicSource applies it to both.
    /// </summary>
    private float? _musicVolume;
    private readonly PseudoRandom _pseudoRandom = new PseudoRandom();
    private bool _rePlayMusicAfterLoaded;

    public AudioService()
    {
      _audioRestrictionRules = new IAudioRestrictionRule[] { };
      // Speed is used as pitch, so 1 keeps playback at normal pitch.
      Speed = 1;
    }
    public AudioSource MusicSource
    {
      get
      {
        return _musicSource;
      }
    }

    void Start()
    {
      Initialize();
    }

    void Initialize()
    {
      if (_isInitialized)
      {
        return;
      }
      _isInitialized = true;
      // Reads the stored volume for every AudioCategory value so any category later has a key in
      // _volumeMap.
      foreach (var audioCategory in (AudioCategory[])Enum.GetValues(typeof(AudioCategory)))
      {
        UpdateVolume(audioCategory, _settingService.GetVolume(audioCategory));
      }
    }

    void Update()
    {
      // Drops entries whose actor source has finished and clears that actor's dialog flag; an
      // entry whose actor or source throws on access, such as one already destroyed, is dropped as
      // well.
      _audioPlayBackDatas.RemoveAll(data =>
      {
        try
        {
          if (!data.AudioPlayBackInfo.Actor.AudioSource.isPlaying)
          {
            data.AudioPlayBackInfo.Actor.IsDialogPlaying = false;
          }
          return !data.AudioPlayBackInfo.Actor.AudioSource.isPlaying;
        }
        catch (Exception)
        {
          return true;
        }
      });
      foreach (var audioPlayBackData in _audioPlayBackDatas)
      {
        if (audioPlayBackData.AudioPlayBackInfo.Actor.GameInfo != null)
        {
          // Speed becomes pitch only for actors that are neither the game's player controller nor
          // its pawn, so the player's own sounds keep their pitch.
          if (audioPlayBackData.AudioPlayBackInfo.Actor.GameInfo.PlayerController != audioPlayBackData.AudioPlayBackInfo.Actor)
          if (audioPlayBackData.AudioPlayBackInfo.Actor.GameInfo.PlayerController.Pawn != audioPlayBackData.AudioPlayBackInfo.Actor)
          audioPlayBackData.AudioPlayBackInfo.Actor.AudioSource.pitch = Speed;
        }
      }
      if (_musicSource != null)
      {
        _musicSource.pitch = Speed;
      }
      // Iterates a copy because finished or failing fades are removed from the list inside the
      // loop.
      foreach (var fadeAudioPlayBack in _fadeAudioPlayBacks.ToArray())
      {
        try
        {
          // Position counts seconds since the fade began.
          fadeAudioPlayBack.Position += Time.deltaTime;
          // Once the configured duration has passed, the old sound stops, the volume returns to
          // its level at fade start, and the queued clip plays with its dialog flag.
          if (fadeAudioPlayBack.Position >= (InfoResolver.ThugInfo.AudioServiceFadeDuration))
          {
            fadeAudioPlayBack.AudioPlayBackData.AudioPlayBackInfo.Actor.AudioSource.Stop();
            fadeAudioPlayBack.LastAudioPlayBackData.AudioPlayBackInfo.Actor.AudioSource.volume = fadeAudioPlayBack.MainVolume;
            PlayClip(fadeAudioPlayBack.LastAudioPlayBackData.AudioPlayBackInfo, fadeAudioPlayBack.LastAudioPlayBackData.AudioClip);
            fadeAudioPlayBack.LastAudioPlayBackData.AudioPlayBackInfo.Actor.IsDialogPlaying = fadeAudioPlayBack.LastAudioPlayBackData.AudioPlayBackInfo.AudioData.IsDialog;
          
            _fadeAudioPlayBacks.Remove(fadeAudioPlayBack);
          }
          else
          {
            // Until then volume is the starting level times the fade curve at the elapsed time; a
            // start of 0.8 and a curve value of 0.5 give 0.4.
            fadeAudioPlayBack.LastAudioPlayBackData.AudioPlayBackInfo.Actor.AudioSource.volume = fadeAudioPlayBack.MainVolume * (InfoResolver.ThugInfo.AudioFadeOutCurve.Evaluate(fadeAudioPlayBack.Position));
          }
        }
        catch (Exception)
        {
          // A fade whose actor or data throws is dropped, so its queued clip does not play.
          _fadeAudioPlayBacks.Remove(fadeAudioPlayBack);
        }
      }
      // An idle music source while not paused means the track ended, so another is picked; this
      // chains music from track to track.
      if (_musicSource != null)
      {
        if (!_paused)
        {
          if (!_musicSource.isPlaying)
          {
            PlayNextMusic();
          }
        }
      }
    }

    public float Speed { get; set; }

    public void UpdateVolume(AudioCategory audioCategory, float volume)
    {
      _volumeMap[audioCategory] = volume;
      // Reapplies volume to every registered actor source, not only those of the changed category,
      // since each reads its own category's value.
      foreach (var pair in _audioSourceMap)
      {
        UpdateSourceVolume(pair.Value);
      }
      // Both music sources are created together, so music volume goes straight to them when they
      // exist and otherwise waits in _musicVolume.
      if (audioCategory == AudioCategory.Music)
      {
        if (_musicSource != null)
        {
          {
            _musicSource.volume = volume;
            _oneShotMusicSource.volume = volume;
          }
        }
        else
        {
          _musicVolume = volume;
        }
      }
    }

    public void Play(AudioPlayBackInfo audioPlayBackInfo)
    {
      // Requests without data or with an empty asset are ignored.
      if (audioPlayBackInfo.AudioData == null || audioPlayBackInfo.AudioData.AudioAsset.IsEmpty())
      {
        return;
      }
      // An actor whose restriction priority exceeds the request's priority ignores it: with the
      // actor at 5, a priority 3 sound is skipped and a priority 5 sound plays.
      if (audioPlayBackInfo.Actor.AudioRestrictioPriority > audioPlayBackInfo.AudioPriority)
      {
        return;
      }
      if (audioPlayBackInfo.AudioData.ChanceOfFake > 0)
      {
        var random = new System.Random();
        // Next(100) yields 0 to 99, so a chance of N skips N out of 100 calls; 100 or more skips
        // every call.
        if (random.Next(100) < audioPlayBackInfo.AudioData.ChanceOfFake)
        {
          return;
        }
      }
      // A positive delay defers InternalPlay through the timeout service; the checks above are not
      // run again when it fires.
      if (audioPlayBackInfo.AudioData.Delay > 0)
      {
        ServiceLocator.Resolve<ITimeOutService>().TimeOut(
          TimeSpan.FromSeconds(audioPlayBackInfo.AudioData.Delay))
          .Then(() =>
          {
            InternalPlay(audioPlayBackInfo);
          });
      }
      else
      {
        InternalPlay(audioPlayBackInfo);
      }
    }
    public void SetMusicState(MusicState state, bool resumePlay)
    {
      // Music restarts on a state change, on the first call, or while paused; with resumePlay
      // false a paused service only records the new state, because the _paused check below blocks
      // the restart.
      var restartMusic = _musicState != state || _firstMusicStateSet || _paused;
      _firstMusicStateSet = false;
      if (resumePlay)
      {
        _paused = false;
      }
      _musicState = state;
      if (restartMusic)
      {
        if (!_paused)
        {
          if (_oneShotMusicSource != null)
          {
            // Stops any one-shot track so it does not overlap the new state's music.
            _oneShotMusicSource.Stop();
          }
          PlayNextMusic();
        }
      }
    }

    void PlayNextMusic()
    {
      // A blocked call does nothing; Update calls again each frame while the music source exists,
      // is idle and is not paused.
      if (!_isInitialized || _musicSource == null || _assetLoading)
      {
        return;
      }

      AudioData[] musics = null;
      switch (_musicState)
      {
        case MusicState.Menu:
          musics = InfoResolver.ThugInfo.MusicInfo.MenuMusics;
          break;
        case MusicState.Game:
          musics = InfoResolver.ThugInfo.MusicInfo.GameMusic;
          break;
        case MusicState.GameOver:
          musics = InfoResolver.ThugInfo.MusicInfo.GameOverMusic;
          break;
        case MusicState.Boss:
          musics = InfoResolver.ThugInfo.MusicInfo.BossMusic;
          break;
        default:
          // A MusicState value with no case here throws.
          throw new ArgumentOutOfRangeException();
      }
      if (musics.Length == 0)
      {
        return;
      }
      var playData = _pseudoRandom.Random(musics);
      // The flag is cleared in both the success and failure callbacks, so after a failed load the
      // next frame can try another track.
      _assetLoading = true;
      ServiceLocator.Resolve<IAssetBundleManager>()
        .ResolveObjectAsync<AudioClip>(playData.AudioAsset)
        .Then(clip =>
        {
          _musicSource.clip = clip;
          _musicSource.Play();
          _assetLoading = false;
        }, () =>
        {
          _assetLoading = false;
        });
    }


    public void PauseMusic()
    {
      if (_musicSource != null)
      {
        _musicSource.Stop();
      }

      // Setting _paused keeps Update from restarting the stopped source.
      _paused = true;
    }

    public void ResumeMusic()
    {
      // PlayNextMusic does not read _paused, so starting before clearing the flag still plays; if
      // a load is in flight it returns, and Update starts music once _paused is false.
      PlayNextMusic();
      _paused = false;
    }
    /// <summary>
    /// Plays on the second music source alongside the main track, and does nothing before
    /// InitializeMusicSource.
    /// </summary>
    public void PlayOneShotMusic(AudioClip audioClip)
    {
      if (_oneShotMusicSource != null)
      {
        _oneShotMusicSource.clip = audioClip;
        _oneShotMusicSource.Play();
      }
    }

    /// <summary>
    /// Runs once; both sources live on new GameObjects kept across scene loads, take any volume set
    /// earlier, and start the current state's music.
    /// </summary>
    public void InitializeMusicSource()
    {
      if (_musicInitialized)
      {
        return;
      }
      _musicInitialized = true;

      var musicContainer = new GameObject("MusicSource");
      DontDestroyOnLoad(musicContainer);
      _musicSource = musicContainer.AddComponent<AudioSource>();

      var oneShotMusicContainer = new GameObject("MusicSource");
      DontDestroyOnLoad(oneShotMusicContainer);
      _oneShotMusicSource = oneShotMusicContainer.AddComponent<AudioSource>();
      if (_musicVolume != null)
      {
        _musicSource.volume = _musicVolume.Value;
        _oneShotMusicSource.volume = _musicVolume.Value;
      }
      PlayNextMusic();

    }

    private void InternalPlayMusic(MusicPlayBackInfo playBackInfo)
    {
    }

    private void InternalPlay(AudioPlayBackInfo audioPlayBackInfo)
    {
      // special type for music
      if (audioPlayBackInfo is MusicPlayBackInfo)
      {
        InternalPlayMusic((MusicPlayBackInfo)audioPlayBackInfo);
        return;
      }
      // other audios
      if (audioPlayBackInfo.Actor.AudioSource == null)
      {
        audioPlayBackInfo.Actor.AudioSource = audioPlayBackInfo.Actor.gameObject.AddComponent<AudioSource>();
      }
      audioPlayBackInfo.Actor.AudioSource.loop = audioPlayBackInfo.Loop;
      // An actor may carry only one category, so its volume comes from one entry; a play in a
      // different category throws.
      if (_audioSourceMap.ContainsKey(audioPlayBackInfo.Actor))
      {
        if (_audioSourceMap[audioPlayBackInfo.Actor].Category != audioPlayBackInfo.Category)
        {
          throw new Exception("Multi category on same audio playback info");
        }
      }
      _audioSourceMap[audioPlayBackInfo.Actor] = audioPlayBackInfo;
      UpdateSourceVolume(audioPlayBackInfo);
// Every rule must allow the play; a vetoed play still leaves the actor registered with its volume
// set above.
if (_audioRestrictionRules.All(rule =>
{
  return !rule.IsRestricted(_audioPlayBackDatas, audioPlayBackInfo);
}
))
{
  AudioClip clip = null;
  // The clip loads synchronously; a failure is logged and, like a missing clip, ends the play
  // without sound.
  try
  {
    clip = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<AudioClip>(audioPlayBackInfo.AudioData.AudioAsset);
  }
  catch (Exception e)
  {
    Debug.LogException(e);
  }

  if (clip == null)
  {
    return;
  }


    var playBackData = new AudioPlayBackData
    {
      AudioClip = clip,
      AudioPlayBackInfo = audioPlayBackInfo
    };
    // If this actor is already fading out, the new clip replaces the one waiting for the fade to
    // end, so only the latest request plays.
    var lastFadeItem = _fadeAudioPlayBacks.FirstOrDefault(back => back.AudioPlayBackData.AudioPlayBackInfo.Actor == playBackData.AudioPlayBackInfo.Actor);
    if (lastFadeItem != null)
    {
      lastFadeItem.LastAudioPlayBackData = playBackData;
    }
    // The previous entry for this actor is kept aside, then replaced by the new one.
    var item = _audioPlayBackDatas.FirstOrDefault(data => data.AudioPlayBackInfo.Actor == playBackData.AudioPlayBackInfo.Actor);
    _audioPlayBackDatas.RemoveAll(data => data.AudioPlayBackInfo.Actor == playBackData.AudioPlayBackInfo.Actor);
    _audioPlayBackDatas.Add(playBackData);
    if (item != null)
    {
      // While the old sound still plays, a fade starts from its current volume unless one already
      // runs for this actor, and the new clip waits for Update to end the fade.
      if (item.AudioPlayBackInfo.Actor.AudioSource.isPlaying)
      {
        if (_fadeAudioPlayBacks.All(back => back.AudioPlayBackData.AudioPlayBackInfo.Actor != playBackData.AudioPlayBackInfo.Actor))
        {
          _fadeAudioPlayBacks.Add(new FadeAudioPlayBack
          {
            AudioPlayBackData = item,
            MainVolume = item.AudioPlayBackInfo.Actor.AudioSource.volume,
            LastAudioPlayBackData = playBackData
          });
        }
        return;
      }
    }

    // Otherwise the source is stopped and the clip plays at once.
    audioPlayBackInfo.Actor.AudioSource.Stop();
    PlayClip(audioPlayBackInfo, clip);
    audioPlayBackInfo.Actor.IsDialogPlaying = audioPlayBackInfo.AudioData.IsDialog;
    
  
}
  


}

    public void OnActorDestroyed(Actor actor)
    {
      // Forgetting the actor keeps UpdateVolume from touching its source after destruction.
      if (_audioSourceMap.ContainsKey(actor))
      {
        _audioSourceMap.Remove(actor);
      }
    }

    /// <summary>
    /// A one-shot ignores the source's loop flag, so a looping sound plays as the source clip.
    /// </summary>
    private static void PlayClip(AudioPlayBackInfo audioPlayBackInfo, AudioClip clip)
    {
      if (audioPlayBackInfo.Loop)
      {
        audioPlayBackInfo.Actor.AudioSource.clip = clip;
        audioPlayBackInfo.Actor.AudioSource.Play();
      }
      else
      {
        audioPlayBackInfo.Actor.AudioSource.PlayOneShot(clip);
      }
    }

    private void UpdateSourceVolume(AudioPlayBackInfo audioPlayBackInfo)
    {
      // Throws if the category has no entry in _volumeMap yet.
      audioPlayBackInfo.Actor.AudioSource.volume = _volumeMap[audioPlayBackInfo.Category];
    }

    void OnApplicationFocus(bool pauseStatus)
    {
    }
  }
}
