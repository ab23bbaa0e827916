/*
 * Builds a list of achievement rows at startup and refreshes the username and coin balance labels
 * every frame. Start resolves the services, then for each configured achievement instantiates a
 * row prefab into the table. It fills each row from the profile's next claimable entry for that
 * achievement's type. For non-level rows it also wires a click handler that either loads a local
 * scene or opens an external link. Update reads the services cached by Start, so it depends on
 * Start having run first, and the three public handlers each load a fixed scene.
 */
using System.Text.RegularExpressions;
using Info;
using UnityEngine;
using UserProfile;

public class FreeCoinHandler : MonoBehaviour
{
    /// <summary>
    /// Header labels located by name in Start and rewritten on every Update.
    /// </summary>
    private UILabel _usernameLabel;
    private UILabel _coinLabel;
    private UserManagement.IUserManagementService _userManagementService;
    private IThugStoreService _thugStoreService;

    private void Start()
    {
        // Services have to be registered before any of the ServiceLocator.Resolve calls below can
        // succeed.
        ServiceInitializer.Initialize();
        _userManagementService = ServiceLocator.Resolve<UserManagement.IUserManagementService>();
        _thugStoreService = ServiceLocator.Resolve<IThugStoreService>();
        _usernameLabel = GameObject.Find("UsernameLabel").GetComponent<UILabel>();
        _coinLabel = GameObject.Find("CoinLabel").GetComponent<UILabel>();
        UITable table = Helper.FindGameObject(GameObject.Find("UI Root"), "AchivmentTable")
            .GetComponent<UITable>();
        foreach (AchievementInfo achivement in InfoResolver.ThugInfo.Achievements)
        {
            // The prefab is resolved once per row; AddChild places an instance under the table,
            // and the resolved object is destroyed afterwards.
            GameObject achivmentsRowPrefab = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(
                "ui_items", "AchivmentsRow_Prefab");
            GameObject achivmentRow = NGUITools.AddChild(table.gameObject, achivmentsRowPrefab);
            Object.DestroyObject(achivmentsRowPrefab);
            // Looked up by the achievement's runtime type; null means nothing is left to claim,
            // which both branches below treat as fully claimed.
            ClaimedAchievment claimableAchievement = ServiceLocator.Resolve<IUserProfileService>().GetNextClaimableAchievement(achivement.GetType());
            LevelBaseAchievementInfo levelBaseAchievement = achivement as LevelBaseAchievementInfo;
            GameObject claimedIconBackGameObject = achivmentRow.transform.FindChildRecursive("ClaimedIconBack").gameObject;
            GameObject claimedIconGameObject = achivmentRow.transform.FindChildRecursive("ClaimedIcon").gameObject;
            GameObject slashGameObject = achivmentRow.transform.FindChildRecursive("AchivmentSlash").gameObject;
            UIProgressBar progressBar = achivmentRow.transform.FindChildRecursive("AchivmentScrollerBackGround")
                .gameObject
                .GetComponent<UIProgressBar>();
            UILabel coinLabel = achivmentRow.transform.FindChildRecursive("CostLabel").gameObject.GetComponent<UILabel>();
            UILabel scoreLabel = achivmentRow.transform.FindChildRecursive("ScoreLabel").gameObject.GetComponent<UILabel>();
            UILabel currentLevelLabel = achivmentRow.transform.FindChildRecursive("AchivmentCurrentLevel")
                .gameObject.GetComponent<UILabel>();
            UILabel maxLevelLabel = achivmentRow.transform.FindChildRecursive("AchivmentMaxLevel")
                .gameObject.GetComponent<UILabel>();
            UILabel title = achivmentRow.transform.FindChildRecursive("AchivmentTitle")
                .gameObject.GetComponent<UILabel>();
            UIButton button = achivmentRow.GetComponent<UIButton>();
            var icon = achivmentRow.transform.FindChildRecursive("AchivmentIcon").gameObject.GetComponent<UITexture>();
            // Rows with an empty image bundle keep the prefab's default texture.
            if (!achivement.ImageBundle.IsEmpty())
            {
                icon.mainTexture = ServiceLocator.Resolve<IAssetBundleManager>()
                    .ResolveObject(achivement.ImageBundle);
            }
            if (levelBaseAchievement != null)
            {
                AchivementLevelInfo[] levels = levelBaseAchievement.GetAchivementLevelInfos();
                // No claimable level remains, so the claimed icons show and every level reads as
                // done. With 5 levels both labels read 5 and the title comes from index 4; the
                // progress bar keeps the prefab's value.
                if (claimableAchievement == null)
                {
                    claimedIconBackGameObject.SetActive(true);
                    claimedIconGameObject.SetActive(true);
                    int maxIndex = levels.Length;
                    currentLevelLabel.text = maxIndex.ToString();
                    maxLevelLabel.text = maxIndex.ToString();
                    title.text = levelBaseAchievement.GetDisplayName(maxIndex - 1);
                    coinLabel.text = "--";
                    scoreLabel.text = "--";
                }
                else
                {
                    claimedIconBackGameObject.SetActive(false);
                    claimedIconGameObject.SetActive(false);
                    // The stored index is zero-based, so index 1 of 4 levels shows 2/4, sets
                    // progress to 0.5 and prices the row from levels[1]; the zero check avoids
                    // dividing by an empty level list.
                    int current = claimableAchievement.AchievmentIndex + 1;
                    int max = levels.Length;
                    currentLevelLabel.text = current.ToString();
                    maxLevelLabel.text = max.ToString();
                    progressBar.value = max == 0 ? 0 : (float)current / max;
                    coinLabel.text = levels[claimableAchievement.AchievmentIndex].Coin.ToString();
                    scoreLabel.text = levels[claimableAchievement.AchievmentIndex].Score.ToString();
                    title.text = levelBaseAchievement.GetDisplayName(claimableAchievement.AchievmentIndex);
                }
            }
            else
            {
                // Any achievement that is not level-based must be a NoneLevelBaseAchievementInfo,
                // otherwise this cast throws.
                NoneLevelBaseAchievementInfo noneLevelBaseAchievement = (NoneLevelBaseAchievementInfo)achivement;
                progressBar.gameObject.SetActive(false);
                slashGameObject.SetActive(false);
                // A pending claim hides the claimed icons; with no pending claim the achievement
                // counts as claimed and they show.
                if (claimableAchievement != null)
                {
                    claimedIconBackGameObject.SetActive(false);
                    claimedIconGameObject.SetActive(false);
                }
                else
                {
                    claimedIconBackGameObject.SetActive(true);
                    claimedIconGameObject.SetActive(true);
                }

                coinLabel.text = noneLevelBaseAchievement.Coin.ToString();
                scoreLabel.text = noneLevelBaseAchievement.Score.ToString();
                title.text = noneLevelBaseAchievement.GetDisplayName();

                Regex pattern = new Regex(@"^localgame\:\/\/(?<Address>\w+)$", RegexOptions.IgnoreCase);
                button.onClick.Add(new EventDelegate(() =>
                {
                    if (string.IsNullOrEmpty(noneLevelBaseAchievement.Link))
                    {
                        return;
                    }
                    Match match = pattern.Match(noneLevelBaseAchievement.Link);
                    if (match.Success)
                    {
                        var address = match.Groups["Address"].Value;
                        ServiceLocator.Resolve<ISceneLoader>().LoadScene(address);
                    }
                    else
                    {
                        Application.OpenURL(noneLevelBaseAchievement.Link);
                        if (noneLevelBaseAchievement.ClaimAchievementOnClick)
                        {
                            ServiceLocator.Resolve<IUserProfileService>().ClaimAchievement(noneLevelBaseAchievement);
                        }
                    }
                }));
            }
        }
        // Lays out the table once every row has been added.
        table.repositionNow = true;
    }

    private void Update()
    {
        // Runs every frame, so name and balance changes appear without any event wiring.
        _usernameLabel.text = _userManagementService.Username.SingleLine().Persian();
        _coinLabel.text = _thugStoreService.Balance.ToString();
    }

    public void OnReturnToMainMenuClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
    }
    public void OnProfileNavigationRequested()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("ProfileScene");
    }
    public void OnCoinClicked()
    {
        ServiceLocator.Resolve<ISceneLoader>().LoadScene("CoinPurchaseScene");
    }
}
