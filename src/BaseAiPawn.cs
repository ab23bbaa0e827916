/*
 * Base for enemy pawns that react with voice clips. Each of the five handlers plays a random clip
 * of one category through the IAudioService resolved from ServiceLocator. Clips come from
 * GetAiPawnAudioData, which uses another character's clip set when CharacterInfo names an override
 * code and the pawn's own AiPawnAudioData otherwise.
 */
using Audio;
using System;
using System.Linq;
using UnityEngine;

public abstract class BaseAiPawn : BasePawn
{
    public AiPawnAudioData AiPawnAudioData;

    protected BaseAiPawn()
	{
    }

    private AiPawnAudioData _capturedAiPawnAudioData;

    /// <summary>
    /// Unity lifecycle messages mapped to BeginPlay, InternalTick and EndPlay.
    /// </summary>
    private void Start()
    {
        BeginPlay();
    }

    private void Update()
    {
        InternalTick();
    }

    private void OnDestroy()
    {
      EndPlay();
    }

    public void OnFear()
    {
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = Random(GetAiPawnAudioData().Fear),
            GameCategory = AudioGameCategory.Fear
        });
    }

    public void OnPlayerDying()
    {
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = Random(GetAiPawnAudioData().PlayerDying),
            GameCategory = AudioGameCategory.PlayerDying
        });
    }

    public void OnPlayerDown()
    {
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = Random(GetAiPawnAudioData().PlayerDown),
            GameCategory = AudioGameCategory.PlayerDown
        });
    }

    public void OnGameOver()
    {
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = Random(GetAiPawnAudioData().GameOver),
            GameCategory = AudioGameCategory.GameOver
        });
    }

    public void RunAwayStarted()
    {
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo()
        {
            Actor = this,
            AudioData = Random(GetAiPawnAudioData().RunAway),
            GameCategory = AudioGameCategory.RunAway
        });
    }

    /// <summary>
    /// An override set is looked up in ThugInfo.AiCharacterInfo once and then cached; First throws
    /// if no entry has that code. Without an override, the own field is returned and the check
    /// repeats on each call.
    /// </summary>
    private AiPawnAudioData GetAiPawnAudioData()
    {
        if (_capturedAiPawnAudioData != null)
        {
            return _capturedAiPawnAudioData;
        }

        if (!string.IsNullOrEmpty(CharacterInfo.OverrideAudioCharacterCode))
        {
            _capturedAiPawnAudioData = InfoResolver.ThugInfo.AiCharacterInfo.First(info => info.Code == CharacterInfo.OverrideAudioCharacterCode).AiPawnAudio;
            return _capturedAiPawnAudioData;
        }

        return AiPawnAudioData;
    }
}

/// <summary>
/// Clip lists per category, filled through Unity serialization.
/// </summary>
[Serializable]
public class AiPawnAudioData
{
    public AudioData[] PlayerDying;
    public AudioData[] PlayerDown;
    public AudioData[] Fear;
    public AudioData[] GameOver;
    public AudioData[] RunAway;
}
