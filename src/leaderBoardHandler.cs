/*
 * Builds the leaderboard screen from three server requests: player rankings, top regions by score,
 * and regions by user count. Each request fills its own NGUI table with rows instantiated from
 * asset bundle prefabs. The player ranking request is chained after reclaiming achievements and is
 * wrapped in a loading indicator, with an error box on failure. The two region requests run
 * alongside it, and their failure handlers do nothing. Update keeps the username label in sync
 * every frame, and two public methods switch scenes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LeaderBoardHandler : MonoBehaviour
{
    private IUiHelperService _uiHelperService;
    private UILabel _usernameLabel;
    private UserManagement.IUserManagementService _userManagementService;

    private void Start()
    {
        ServiceInitializer.Initialize();

        _usernameLabel = GameObject.Find("UsernameLabel").GetComponent<UILabel>();
        ILeaderBoardService leaderBoardService = ServiceLocator.Resolve<ILeaderBoardService>();
        _userManagementService = ServiceLocator.Resolve<UserManagement.IUserManagementService>();
        _uiHelperService = ServiceLocator.Resolve<IUiHelperService>();



        // Loading is shown before the chain and hidden again in every success and failure branch.
        _uiHelperService.ShowLoading();
        // Achievements are reclaimed first, and the rank request starts only after that succeeds;
        // a failure of either step shows the same connection error box.
        ServiceLocator.Resolve<UserProfile.IUserProfileService>().ReclaimAllAchievements().Then(
            () => leaderBoardService.ResolveAllRankInfo().Then(
                info =>
                {
                    _uiHelperService.HideLoading();
                    // The stored authentication username identifies the current player's row.
                    string currentUserName = ServiceLocator.Resolve<IStorageService>().ResolveData<AuthenticationData>().Username;
                    UITable panelOfPlayerRankPrefab = Helper.FindGameObject(GameObject.Find("UI Root"), "PanelOfPlayerRankPrefabTable").GetComponent<UITable>();
                    List<PlayerData> playerDatas = new List<PlayerData>();
                    // Top players come first, in list order. Ranking entries are added afterwards
                    // only when their username does not already appear (exact comparison), so a
                    // player present in both lists gets one row, taken from topPlayers.
                    foreach (var playerInfo in info.topPlayers)
                    {
                        // Avatar is parsed from the XML character config only when one is present;
                        // otherwise it is left null.
                        playerDatas.Add(new PlayerData
                        {
                            Name = playerInfo.username,
                            Rank = playerInfo.rank,
                            Region = playerInfo.regionName,
                            Score = playerInfo.score,
                            IsCurrentUser = currentUserName == playerInfo.username,
                            Avatar = string.IsNullOrEmpty(playerInfo.characterConfig) ? null : UserProfile.AvatarInfo.LoadFromXmlString(playerInfo.characterConfig),
                        });
                    }

                    // Here the current-user flag compares names ignoring case, whereas the
                    // top-player entries above compare them exactly.
                    foreach (UserRankInfo userRankInfo in info.ranking)
                    {
                        if (playerDatas.All(data => data.Name != userRankInfo.username))
                        {
                            playerDatas.Add(new PlayerData
                            {
                                Name = userRankInfo.username,
                                Rank = userRankInfo.rank,
                                Region = userRankInfo.regionName,
                                Score = userRankInfo.score,
                                IsCurrentUser = string.Equals(currentUserName , userRankInfo.username, StringComparison.OrdinalIgnoreCase),
                                Avatar = string.IsNullOrEmpty(userRankInfo.characterConfig) ? null : UserProfile.AvatarInfo.LoadFromXmlString(userRankInfo.characterConfig),
                            });
                        }
                    }

                    foreach (PlayerData data in playerDatas)
                    {
                        // The prefab is resolved for each row, and NGUITools.AddChild creates a
                        // copy under the table. The resolved object is then destroyed, so only the
                        // copy remains.
                        GameObject asset = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", "PanelOfPlayerRankPrefab");
                        GameObject item = NGUITools.AddChild(panelOfPlayerRankPrefab.gameObject, asset);
                        DestroyObject(asset);
                        UILabel userNameLabel = item.transform.FindChildRecursive("UserName").gameObject.GetComponent<UILabel>();

                        // Matched by exact name, the current player's row is tinted light green
                        // (0.5, 1, 0.5). It is scrolled into view after a 100 ms timeout rather
                        // than at once, so the scroll runs after this loop ends and the table has
                        // been marked for repositioning.
                        if (data.Name == currentUserName)
                        {
                            item.GetComponent<UISprite>().color = new Color(0.5f, 1f, 0.5f);
                            ServiceLocator.Resolve<ITimeOutService>().TimeOut(TimeSpan.FromMilliseconds(100)).Then(
                                () => UITableHelper.EnsureVisible(panelOfPlayerRankPrefab, item.transform));
                        }

                        UILabel cityLabel = item.transform.FindChildRecursive("LocationTitle").gameObject.GetComponent<UILabel>();
                        UILabel scoreLabel = item.transform.FindChildRecursive("ScoreNumberLabal").gameObject.GetComponent<UILabel>();
                        UILabel orderNumberLabel = item.transform.FindChildRecursive("OrderNumberLabel").gameObject.GetComponent<UILabel>();
                        // Names are flattened to one line and, like region names, passed through
                        // Persian() before display.
                        userNameLabel.text = data.Name.SingleLine().Persian();
                        scoreLabel.text = data.Score.ToString();
                        orderNumberLabel.text = data.Rank.ToString();
                        cityLabel.text = data.Region.Persian();
                    }
                    // Asks the table to lay out all the rows added above.
                    panelOfPlayerRankPrefab.repositionNow = true;
                },
                () =>
                {
                    _uiHelperService.HideLoading();
                    _uiHelperService.ShowMessage("خطا در ارتباط با سرور".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error);
                }),
            () =>
            {
                _uiHelperService.HideLoading();
                _uiHelperService.ShowMessage("خطا در ارتباط با سرور".Persian(), "خطا".Persian(), MessageBoxButtonType.Ok, MessageBoxIcon.Error);
            });
        



        // Top regions are numbered by their position in the returned sequence, starting at 1,
        // rather than by a rank from the server. The failure handler is empty, so an error leaves
        // the table unfilled.
        leaderBoardService.RsolveTopRegions().Then(regions =>
        {
            UITable panelOfRegionScorePrefab = Helper.FindGameObject(GameObject.Find("UI Root"), "PanelOfRegionScorePrefabTable").GetComponent<UITable>();
            int i = 1;
            foreach (TopRegion topRegion in regions)
            {
                GameObject asset = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", "PanelOfRegionScorePrefab");
                GameObject item = NGUITools.AddChild(panelOfRegionScorePrefab.gameObject, asset);
                DestroyObject(asset);

                UILabel regionScoreLabel = item.transform.FindChildRecursive("RegionScoreLabel").gameObject.GetComponent<UILabel>();
                regionScoreLabel.text = topRegion.score.ToString();
                UILabel regionTitleLabel = item.transform.FindChildRecursive("RegionTitle").gameObject.GetComponent<UILabel>();
                regionTitleLabel.text = topRegion.name.Persian();
                UILabel regionRankLabel = item.transform.FindChildRecursive("OrderNumberLabel").gameObject.GetComponent<UILabel>();
                regionRankLabel.text = i.ToString();
                i++;
            }
            panelOfRegionScorePrefab.repositionNow = true;
        }, () =>
        {
        });


        // Popular regions show user counts and are numbered the same way; this table is looked up
        // before the request is sent.
        UITable panelPopularRegion = Helper.FindGameObject(GameObject.Find("UI Root"), "PanelOfRegionUserCountPrefabTable").GetComponent<UITable>();

        leaderBoardService.ResolvePopularRegion().Then(regions =>
        {
            int i = 1;
            foreach (PopularRegion popularRegion in regions)
            {
                GameObject asset = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", "PanelOfRegionUserCountPrefab");
                GameObject item = NGUITools.AddChild(panelPopularRegion.gameObject, asset);
                DestroyObject(asset);

                UILabel regionTitleLabel = item.transform.FindChildRecursive("RegionTitle").gameObject.GetComponent<UILabel>();
                regionTitleLabel.text = popularRegion.name.Persian();
                UILabel userCountLabel = item.transform.FindChildRecursive("UserCount").gameObject.GetComponent<UILabel>();
                userCountLabel.text = popularRegion.population.ToString();

                UILabel orderNumberLabel = item.transform.FindChildRecursive("OrderNumberLabel").gameObject.GetComponent<UILabel>();
                orderNumberLabel.text = i.ToString();
                i++;
            }
            panelPopularRegion.repositionNow = true;
        }, () =>
        {
        }
        );
    }

    /// <summary>
    /// The username label is rewritten every frame from the user management service, so it reflects
    /// changes made while the screen is open.
    /// </summary>
    private void Update()
    {
        _usernameLabel.text = _userManagementService.Username.SingleLine().Persian();
    }


    /// <summary>
    /// Holds the row data collected from both rank lists before any rank rows are created.
    /// </summary>
    private class PlayerData
    {
        public string Name { get; set; }

        public int Rank { get; set; }

        public string Region { get; set; }

        public int Score { get; set; }

        public bool IsCurrentUser { get; set; }

        public UserProfile.AvatarInfo Avatar { get; set; }
    }

    public void OnReturnToMainMenuClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }

    public void OnProfileNavigationRequested()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("ProfileScene");
    }
}
