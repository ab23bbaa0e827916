/*
 * Drives the end-of-level screen. On start it fills digit labels with the played time. It then
 * runs an animated chain that counts up the score, then the coins, then reveals one to three stars
 * with sounds, and finally plays a voice line for the star count. Each step starts the next only
 * when it completes, through EveryFrame callbacks and SetTimer delays. All steps read the same
 * LevelFinishStat taken from LevelStartupInfo. The public methods load the next level, retry, or
 * open other scenes, and LoadNextLevel and ChargeGaurd reuse the next-level id found at start.
 */
using System;
using System.Linq;
using UnityEngine;

public class LevelFinishedMenuHandler : Actor
{
    /// <summary>
    /// Digit labels hold one character each and are filled left to right by AssignStringToLabels.
    /// There are 7 score labels, 5 coin labels, 3 minute labels and 2 second labels, matching the
    /// zero-padded formats used for each.
    /// </summary>
    private UILabel[] _scores;
    private UILabel[] _coins;
    private UILabel[] _durationMinutes;
    private UILabel[] _durationSeconds;
    private UIButton _nextLevelButton;
    private GameObject _starOne;
    private GameObject _starTwo;
    private GameObject _starThree;

    /// <summary>
    /// Holds the id of the level that can be played next, or null when the level service returns
    /// none; in that case BeginPlay disables the next-level and shield buttons. LoadNextLevel and
    /// ChargeGaurd read its Value, so they rely on those buttons being disabled when it is null.
    /// </summary>
    private int? _nextClaimableGameLevel;

    /// <summary>
    /// Unity lifecycle calls are forwarded to the Actor hooks: Start to BeginPlay, Update to
    /// InternalTick and OnDestroy to EndPlay.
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

    protected override void BeginPlay()
    {
        // Services are initialized before any ServiceLocator.Resolve call below.
        ServiceInitializer.Initialize();
        ServiceLocator.Resolve<UserProfile.IUserProfileService>().PurgeCharacterConfig();

        // Finish music plays only when a clip name is configured; the clip is loaded through the
        // asset bundle manager and played once.
        if (!InfoResolver.ThugInfo.LevelFinishConfig.LevelFinishedMusic.IsEmpty())
        {
            ServiceLocator.Resolve<Audio.IAudioService>().PlayOneShotMusic(ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<AudioClip>(InfoResolver.ThugInfo.LevelFinishConfig.LevelFinishedMusic));
        }
        // Each label is the child named by its digit position under a shared parent. The seconds
        // labels are children 4 and 5 of the same DurationValue parent whose children 1 to 3 hold
        // minutes.
        _scores = Enumerable.Range(1, 7).Select(i => GameObject.Find("ScoreValue").transform.FindChild(i.ToString()).GetComponent<UILabel>()).ToArray();
        _coins = Enumerable.Range(1, 5).Select(i => GameObject.Find("CoinValue").transform.FindChild(i.ToString()).GetComponent<UILabel>()).ToArray();
        _durationMinutes = Enumerable.Range(1, 3).Select(i => GameObject.Find("DurationValue").transform.FindChild(i.ToString()).GetComponent<UILabel>()).ToArray();
        _durationSeconds = Enumerable.Range(4, 2).Select(i => GameObject.Find("DurationValue").transform.FindChild(i.ToString()).GetComponent<UILabel>()).ToArray();

        // The Achieved child of each star is the part that ShowStarOne, ShowStarTwo and
        // ShowStarThree switch on.
        _starOne = GameObject.Find("Star1").transform.FindChildRecursive("Achieved").gameObject;
        _starTwo = GameObject.Find("Star2").transform.FindChildRecursive("Achieved").gameObject;
        _starThree = GameObject.Find("Star3").transform.FindChildRecursive("Achieved").gameObject;
        _nextLevelButton = GameObject.Find("NextBtn").GetComponent<UIButton>();

        LevelFinishStat levelFinishStat = LevelStartupInfo.Instance.LevelFinishStat;

        // Example: PlayedTime 125 seconds gives TotalMinutes 2.08, truncated to 2 and written as
        // 002, and 125 % 60 = 5, written as 05.
        TimeSpan durationSpan = TimeSpan.FromSeconds(levelFinishStat.PlayedTime);
        string minutes = ((int)durationSpan.TotalMinutes).ToString("000");
        AssignStringToLabels(minutes, _durationMinutes);
        string seconds = ((int)durationSpan.TotalSeconds % 60).ToString("00");
        AssignStringToLabels(seconds, _durationSeconds);

        // Starts the animation chain: the score counter hands over to the coin counter, which
        // hands over to the stars.
        ShowScoreValue(levelFinishStat);
         
        // The next claimable level is looked up from the level that was just played.
        _nextClaimableGameLevel = ServiceLocator.Resolve<ILevelManagementService>().GetNextClaimableGameLevel(LevelStartupInfo.Instance.LevelData.GameLevelId);

        if (_nextClaimableGameLevel == null)
        {
            _nextLevelButton.isEnabled = false;
            GameObject.Find("ShieldFullBtn").GetComponent<UIButton>().isEnabled = false;
        }

        // base.BeginPlay runs last, after every field has been assigned.
        base.BeginPlay();
    }

    /// <summary>
    /// Starts the next level with fresh LevelData and GaurdRatio reset to 0, loaded through the
    /// TestLevel scene.
    /// </summary>
    public void LoadNextLevel()
    {
        LevelStartupInfo.Instance.LevelData = new LevelData
        {
            GameLevelId = _nextClaimableGameLevel.Value
        };
        LevelStartupInfo.Instance.GaurdRatio = 0;
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("TestLevel");
    }

    /// <summary>
    /// Reloads the level scene with LevelStartupInfo unchanged, so the same LevelData and
    /// GaurdRatio are used again.
    /// </summary>
    public void Retry()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("TestLevel");
    }

    public void LoadGearScene()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("GearScene");
    }

    public void LoadMainMenu()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }

    /// <summary>
    /// Plays the video for the ShieldInLevelFinish zone, and only when it succeeds sets GaurdRatio
    /// to 1 and loads the next level. If the video fails, an error message box with a single Ok
    /// button is shown and its result is ignored.
    /// </summary>
    public void ChargeGaurd()
    {
        ServiceLocator.Resolve<IAdvertisementService>().ShowVideo(VideoZone.ShieldInLevelFinish).Then(() =>
        {
            LevelStartupInfo.Instance.GaurdRatio = 1.0f;
            LevelStartupInfo.Instance.LevelData = new LevelData
            {
                GameLevelId = _nextClaimableGameLevel.Value
            };
            ServiceLocator.Resolve<ISceneLoader>().LoadScene("TestLevel");
        },
        () => ServiceLocator.Resolve<IUiHelperService>()
            .ShowMessage("ویدئو پخش نمی شود.".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error)
            .Then(type => { }));
    }

    /// <summary>
    /// With no score collected, the chain skips straight to the coin step so it still reaches the
    /// stars.
    /// </summary>
    private void ShowScoreValue(LevelFinishStat levelFinishStat)
    {
        if (levelFinishStat.ScoreCollected > 0)
        {
            ServiceLocator.Resolve<Audio.IAudioService>().Play(new Audio.GameAudioPlayBackInfo
            {
                Actor = this,
                AudioData = this.Random(InfoResolver.ThugInfo.LevelFinishConfig.ScorePickedSound),
                GameCategory = Audio.AudioGameCategory.LevelFinishScorePicked
            });
            // Each frame the callback receives the time since it started, and the counter shows
            // span / ItemCounterDuration of the final score. For example, with a duration of 2 s,
            // a score of 500 and a span of 0.5 s it shows 125, written as 0000125. Once span
            // reaches the duration, the exact total is written, the coin step begins and true is
            // returned instead of false.
            EveryFrame(span =>
            {
                if (span >= TimeSpan.FromSeconds(InfoResolver.ThugInfo.LevelFinishConfig.ItemCounterDuration))
                {
                    AssignStringToLabels(levelFinishStat.ScoreCollected.ToString("0000000"), _scores);
                    ShowCoinValue(levelFinishStat);
                    return true;
                }
                int shownValue = (int)(span.TotalSeconds / InfoResolver.ThugInfo.LevelFinishConfig.ItemCounterDuration * levelFinishStat.ScoreCollected);
                string value = shownValue.ToString("0000000");

                AssignStringToLabels(value, _scores);
                return false;
            });
        }
        else
        {
            ShowCoinValue(levelFinishStat);
        }
    }

    /// <summary>
    /// Uses the same counting pattern as the score, with 5-digit padding; when no coins were
    /// collected it goes straight to the first star.
    /// </summary>
    private void ShowCoinValue(LevelFinishStat levelFinishStat)
    {
        if (levelFinishStat.CoinCollected > 0)
        {
            ServiceLocator.Resolve<Audio.IAudioService>().Play(new Audio.GameAudioPlayBackInfo
            {
                Actor = this,
                AudioData = this.Random(InfoResolver.ThugInfo.LevelFinishConfig.CoinPickedSound),
                GameCategory = Audio.AudioGameCategory.LevelFinishCoinPicked
            });
            EveryFrame(span =>
            {
                if (span >= TimeSpan.FromSeconds(InfoResolver.ThugInfo.LevelFinishConfig.ItemCounterDuration))
                {
                    AssignStringToLabels(levelFinishStat.CoinCollected.ToString("00000"), _coins);
                    ShowStarOne(levelFinishStat);
                    return true;
                }
                int shownValue = (int)(span.TotalSeconds / InfoResolver.ThugInfo.LevelFinishConfig.ItemCounterDuration * levelFinishStat.CoinCollected);
                string value = shownValue.ToString("00000");

                AssignStringToLabels(value, _coins);
                return false;
            });
        }
        else
        {
            ShowStarOne(levelFinishStat);
        }
    }

    /// <summary>
    /// Star one is revealed whenever the chain reaches this point, whatever Stars is. Further stars
    /// follow after StarDelay only while Stars exceeds the number shown so far; otherwise the
    /// closing step runs.
    /// </summary>
    private void ShowStarOne( LevelFinishStat levelFinishStat)
    {
        ServiceLocator.Resolve<Audio.IAudioService>().Play(new Audio.GameAudioPlayBackInfo
        {
            Actor = this,
            AudioData = this.Random(InfoResolver.ThugInfo.LevelFinishConfig.Star1SoundPack),
            GameCategory = Audio.AudioGameCategory.LevelFinishedStar1Picked
        });
        _starOne.SetActive(true);
        _starOne.GetComponent<TweenScale>().Play(true);
        if (levelFinishStat.Stars > 1)
        {
            SetTimer(TimeSpan.FromSeconds(InfoResolver.ThugInfo.LevelFinishConfig.StarDelay), () => ShowStarTwo(levelFinishStat), true);
        }
        else
        {
            OnStarFinished(levelFinishStat);
        }
    }

    private void ShowStarTwo(LevelFinishStat levelFinishStat)
    {
        ServiceLocator.Resolve<Audio.IAudioService>().Play(new Audio.GameAudioPlayBackInfo
        {
            Actor = this,
            AudioData = this.Random(InfoResolver.ThugInfo.LevelFinishConfig.Star2SoundPack),
            GameCategory = Audio.AudioGameCategory.LevelFinishedStar2Picked
        });
        _starTwo.SetActive(true);
        _starTwo.GetComponent<TweenScale>().Play(true);
        if (levelFinishStat.Stars > 2)
        {
            SetTimer(TimeSpan.FromSeconds(InfoResolver.ThugInfo.LevelFinishConfig.StarDelay), () => ShowStarThree(levelFinishStat), true);
        }
        else
        {
            OnStarFinished(levelFinishStat);
        }
    }

    /// <summary>
    /// Shows the last star, which always closes the chain with OnStarFinished.
    /// </summary>
    private void ShowStarThree(LevelFinishStat levelFinishStat)
    {
        ServiceLocator.Resolve<Audio.IAudioService>().Play(new Audio.GameAudioPlayBackInfo
        {
            Actor = this,
            AudioData = this.Random(InfoResolver.ThugInfo.LevelFinishConfig.Star3SoundPack),
            GameCategory = Audio.AudioGameCategory.LevelFinishedStar3Picked
        });
        _starThree.SetActive(true);
        _starThree.GetComponent<TweenScale>().Play(true);

        OnStarFinished(levelFinishStat);
    }

    /// <summary>
    /// After StarsFinishedTimeout, plays the voice clip for 1, 2 or 3 stars; any other Stars value
    /// plays nothing.
    /// </summary>
    private void OnStarFinished(LevelFinishStat levelFinishStat)
    {
        SetTimer(TimeSpan.FromSeconds(InfoResolver.ThugInfo.LevelFinishConfig.StarsFinishedTimeout), () =>
        {
            switch (levelFinishStat.Stars)
            {
                case 1:
                    ServiceLocator.Resolve<Audio.IAudioService>().Play(new Audio.GameAudioPlayBackInfo
                    {
                        Actor = this,
                        AudioData = this.Random(InfoResolver.ThugInfo.LevelFinishConfig.OneStarFinishedKory),
                        GameCategory = Audio.AudioGameCategory.LevelFinishedStar1Kory
                    });
                    break;
                case 2:
                    ServiceLocator.Resolve<Audio.IAudioService>().Play(new Audio.GameAudioPlayBackInfo
                    {
                        Actor = this,
                        AudioData = this.Random(InfoResolver.ThugInfo.LevelFinishConfig.TwoStarFinishedKory),
                        GameCategory = Audio.AudioGameCategory.LevelFinishedStar2Kory
                    });
                    break;
                case 3:
                    ServiceLocator.Resolve<Audio.IAudioService>().Play(new Audio.GameAudioPlayBackInfo
                    {
                        Actor = this,
                        AudioData = this.Random(InfoResolver.ThugInfo.LevelFinishConfig.ThreeStarFinishedKory),
                        GameCategory = Audio.AudioGameCategory.LevelFinishedStar3Kory
                    });
                    break;
            }
        }, true);
    }

    /// <summary>
    /// Writes value[i] into label i, so value must have at least as many characters as there are
    /// labels, and characters beyond the label count are not shown. The zero-padded formats give
    /// exactly 7, 5, 3 and 2 characters for values within their digit range.
    /// </summary>
    private void AssignStringToLabels(string value, UILabel[] uiLabels)
    {
        for (int i = 0; i < uiLabels.Length; i++)
        {
            uiLabels[i].text = value[i].ToString();
        }
    }
}
