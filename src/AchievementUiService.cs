/*
 * Queues claimed achievements and shows them one at a time as a HUD tag for about three seconds.
 * AchievementClaimed only enqueues; Tick takes the next entry when no tag is active, plays a claim
 * sound, loads the tag prefab asynchronously, places it under "AchievementPlace", fills its labels
 * and starts a countdown. The current entry is held in _lastTag from dequeue until its tag is
 * destroyed, so later claims wait in the queue during both the load and the display.
 */
using System;
using System.Collections.Generic;
using Audio;
using Info;
using UnityEngine;

public class AchievementUiService : Actor, IAchievementUiService {
    private class AchievementData {
        public AchievementInfo AchievementInfo { get; set; }
        public int LevelIndex { get; set; }
        public TimeSpan Time { get; set; }
        public GameObject GameObject { get; set; }
        public Boolean Started { get; set; }
    }

    /// <summary>
    /// Entry currently loading or on screen; null means the slot is free for the next queued entry.
    /// </summary>
    private AchievementData _lastTag;
    private Queue<AchievementData> _achievementDatas = new Queue<AchievementData>();

    void Start() {
        BeginPlay();
    }

    // Update is called once per frame
    void Update() {
        InternalTick();
    }

    void OnDestroy() {
        EndPlay();
    }

    protected override void Tick() {

        // Requiring _lastTag to be null keeps tags on screen one at a time, in claim order.
        if (_achievementDatas.Count > 0 && _lastTag == null) {
            _lastTag = _achievementDatas.Dequeue();

            ServiceLocator.Resolve<IAudioService>().Play(
                new GameAudioPlayBackInfo
                {
                    Actor = this,
                    AudioData = this.Random(InfoResolver.ThugInfo.AchievementClaimed),
                    GameCategory = AudioGameCategory.AchievementClaimed
                });

            ServiceLocator.Resolve<IAssetBundleManager>().ResolveObjectAsync<GameObject>(new AssetPrefabInfo(){BundleName = "ui_items", AssetName = "AchivmentPrefab"}).Then(tagGameObject =>
            {
                // The loaded asset is a template, so a copy is instantiated rather than placing it
                // directly.
                tagGameObject = Instantiate(tagGameObject);


                // Started gates the countdown below, so an entry whose prefab is still loading
                // never expires or is destroyed early.
                _lastTag.Started = true;

                // Prefers the HUD root and falls back to the general UI root.
                var uiroot = GameObject.Find("HUD UI Root");
                if (uiroot == null)
                {
                    uiroot = GameObject.Find("UI Root");
                }

                tagGameObject.transform.parent = Helper.FindGameObject(uiroot, "AchievementPlace").transform;
                tagGameObject.transform.localPosition = Vector3.zero;
                _lastTag.GameObject = tagGameObject;

                FillAchievementTag(_lastTag);
                // The timer is set only after the tag exists. For example, at 60 frames per second
                // each frame removes about 0.0167 s, so the tag stays for roughly 180 frames.
                _lastTag.Time = TimeSpan.FromSeconds(3);
            });


        }

        if (_lastTag != null && _lastTag.Started) {
            _lastTag.Time -= TimeSpan.FromSeconds(Time.deltaTime);
            // Once time runs out, destroying the object and clearing _lastTag frees the slot for
            // the next queued claim on a later Tick.
            if (_lastTag.Time <= TimeSpan.Zero) {
                Destroy(_lastTag.GameObject);
                _lastTag = null;
            }
        }
    }

    public void AchievementClaimed(AchievementInfo achievement, int levelIndex) {
        _achievementDatas.Enqueue(new AchievementData { AchievementInfo = achievement, LevelIndex = levelIndex });
    }

    /// <summary>
    /// Sets the title, score and gold text on the tag. It uses NoneLevelBaseAchievementInfo's own
    /// values, or, for a LevelBaseAchievementInfo, the values for the claimed level.
    /// </summary>
    private static void FillAchievementTag(AchievementData achievementData) {
        var scoreLabel = achievementData.GameObject.transform.FindChildRecursive("AchivScoreLabel").GetComponent<UILabel>();
        var goldLabel = achievementData.GameObject.transform.FindChildRecursive("AchivGoldLabel").GetComponent<UILabel>();

        var noneLevelBaseAchievementInfo = achievementData.AchievementInfo as NoneLevelBaseAchievementInfo;
        if (noneLevelBaseAchievementInfo != null) {
            achievementData.GameObject.transform.FindChildRecursive("AchivLevelBack").gameObject.SetActive(false);
            achievementData.GameObject.transform.FindChildRecursive("AchivTitle").GetComponent<UILabel>().text = noneLevelBaseAchievementInfo.GetDisplayName();
            scoreLabel.text = noneLevelBaseAchievementInfo.Score.ToString();
            goldLabel.text = noneLevelBaseAchievementInfo.Coin.ToString();
        }

        var leveledAchievementInfo = achievementData.AchievementInfo as LevelBaseAchievementInfo;
        if (leveledAchievementInfo != null) {
            // LevelIndex is zero-based, so index 0 shows "1"; the same index selects the level
            // info, so it must lie within that array.
            achievementData.GameObject.transform.FindChildRecursive("AchivLevelLabel").GetComponent<UILabel>().text = (achievementData.LevelIndex + 1).ToString();
            var infoLevel = leveledAchievementInfo.GetAchivementLevelInfos()[achievementData.LevelIndex];
            achievementData.GameObject.transform.FindChildRecursive("AchivTitle").GetComponent<UILabel>().text = leveledAchievementInfo.GetDisplayName(achievementData.LevelIndex);
            scoreLabel.text = infoLevel.Score.ToString();
            goldLabel.text = infoLevel.Coin.ToString();

        }

    }
}
