/*
 * Builds the level-selection screen in Start from the configured level categories. Each category
 * gets a pack prefab under the grid, and each of its levels gets a level prefab showing stars, an
 * icon, a lock and a running number. A pack unlocks once the saved total stars reach its
 * StarsNeeded. A level is clickable only if its pack is unlocked and the level management service
 * does not report it locked. Clicking stores the level id in LevelStartupInfo and loads GearScene.
 * After building, the grid is centred on the last opened pack, and Update toggles the
 * next/previous arrows from the pack positions.
 */
using System.Linq;
using Info;
using UnityEngine;

public class LevelSelectionMenuHandler : MonoBehaviour 
{
	/// <summary>
	/// The next and previous arrow objects are switched on and off every frame by Update.
	/// </summary>
	private GameObject _nextLevelPack;
	private UIScrollView _levelSelectPanel;
	private int _levelPackCount;
	private UIGrid _levelPackGrid;
	private GameObject _previousLevelPack;


	void Start()
	{

		_nextLevelPack = GameObject.Find("NextLevelPack");
		_previousLevelPack = GameObject.Find("PreviousLevelPack");
		_levelSelectPanel = GameObject.Find("LevelSelectPanel").GetComponent<UIScrollView>();
		_levelPackGrid = GameObject.Find("LevelPackGrid").GetComponent<UIGrid>();

		GameSavedData gameSavedData = ServiceLocator.Resolve<ILevelManagementService> ().ResolveGameSavedData ();

		// The counter is shared across all categories, so numbering continues from pack to pack.
		// For example, normal, endless, normal levels are numbered 1, none, 2.
		int gameLevelCounter = 1;
		foreach(var levelCategory in InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories)
		{
			GameObject gameLevelPackGo = ServiceLocator.Resolve<IAssetBundleManager> ().ResolveObject<GameObject> ("ui_items", "LevelPackPrefab"); 
			var gameLevelPack = NGUITools.AddChild (_levelPackGrid.gameObject, gameLevelPackGo);
			// Only the child added by NGUITools.AddChild is kept; the template object resolved
			// from the asset bundle is destroyed.
			DestroyObject (gameLevelPackGo);
					
			UILabel levelNameLabel = gameLevelPack.transform.FindChildRecursive ("LevelPaclLabel").GetComponent<UILabel> ();
			levelNameLabel.text = levelCategory.Name;
					
			UITable levelPackTable = gameLevelPack.transform.FindChildRecursive ("LevelPackTable").GetComponent<UITable> ();


			// With TotalStars 10 and StarsNeeded 12 the pack stays locked, and its star icon
			// remains visible showing 2.
			bool isLevelPackUnlocked = gameSavedData.TotalStars >= levelCategory.StarsNeeded;

			GameObject starsIcon = gameLevelPack.transform.FindChildRecursive ("StarIcon").gameObject;
			if(isLevelPackUnlocked)
			{
				starsIcon.SetActive(false);
			}

			// The label is written even for unlocked packs, where the difference can be zero or
			// negative, but the star icon holding it is hidden then.
			starsIcon.transform.FindChildRecursive ("StarNeedCount").GetComponent<UILabel> ().text = (levelCategory.StarsNeeded - gameSavedData.TotalStars).ToString();
			

			foreach (var levelInfo in levelCategory.GameLevelInfos)
			{
				GameObject gameLevelGo = ServiceLocator.Resolve<IAssetBundleManager> ().ResolveObject<GameObject> ("ui_items", "LevelPrefab"); ; 
				var gameLevel = NGUITools.AddChild (levelPackTable.gameObject, gameLevelGo);
				DestroyObject(gameLevelGo);
				
				UILabel levelLabel = gameLevel.transform.FindChildRecursive ("LevelName").GetComponent<UILabel> ();
				levelLabel.text = levelInfo.Name;

				var starsCategory = gameLevel.transform.FindChildRecursive ("StarsCat").gameObject;

				var endlessLabelGo = gameLevel.transform.FindChildRecursive ("EndLessLabel").gameObject;

				var levelNumberLabel = gameLevel.transform.FindChildRecursive ("LevelNumber").GetComponent<UILabel> ();

				var starIconsGoCollection = Enumerable.Range (1, 3).Select (i => string.Format ("Star{0}", i)).Select (s=>gameLevel.transform.FindChildRecursive (s).gameObject).ToArray();

				int starCount = 0;
				GameLevelSavedData gameLevelData;
				// Levels with no saved entry keep starCount 0, so all three stars are hidden.
				if(gameSavedData.GameLevelSavedDatas.TryGetValue(levelInfo.Id, out gameLevelData))
				{
					starCount = gameLevelData.LevelFinishStat.Stars;
				}

				for(int i=0;i<3;i++)
				{
					// Star i+1 is shown while i < starCount; with 2 stars, Star1 and Star2 are
					// active and Star3 is inactive.
					starIconsGoCollection[i].SetActive(i<starCount);
				}

				UITexture levelIconSprite = gameLevel.transform.FindChildRecursive ("LevelIcon").GetComponent<UITexture>();
				// The level's own icon wins over the category icon; if both are empty the texture
				// is left as the prefab had it.
				if(!levelInfo.Icon.IsEmpty())
				{
					levelIconSprite.mainTexture = ServiceLocator.Resolve<IAssetBundleManager> ().ResolveObject<Texture> (levelInfo.Icon);
				}
				else if(!levelCategory.LevelIcon.IsEmpty())
				{
					levelIconSprite.mainTexture = ServiceLocator.Resolve<IAssetBundleManager> ().ResolveObject<Texture> (levelCategory.LevelIcon);
				}
				
				var isLevelUnlocked = isLevelPackUnlocked && !ServiceLocator.Resolve<ILevelManagementService> ().IsLevelLocked (levelInfo.Id);
				
				if(!isLevelUnlocked)
				{
					gameLevel.transform.FindChildRecursive ("LockIcon").gameObject.SetActive(true);
				}
				else
				{
					// Copying the loop variable gives each click handler its own level, because
					// older C# compilers share one foreach variable across all iterations captured
					// by a lambda.
					var levelInfoCache = levelInfo;
					gameLevel.GetComponent<UIButton> ().onClick.Add (new EventDelegate (() => {
						
						LevelStartupInfo.Instance.LevelData.GameLevelId = levelInfoCache.Id;
						
						ServiceLocator.Resolve<ISceneLoader>().LoadScene("GearScene");
					})); 
				}
				
				
				// Endless levels hide the star group and number and show the endless label
				// instead; they also do not consume a number from the counter.
				if (levelInfo.LevelOverideType == LevelOverideType.Endless) 
				{
					starsCategory.SetActive (false);
					endlessLabelGo.SetActive (true);
					levelNumberLabel.gameObject.SetActive (false);
				}
				
				if (levelInfo.LevelOverideType != LevelOverideType.Endless) 
				{
					levelNumberLabel.text = (gameLevelCounter++).ToString ();
				}
			}
		}

		// Saved data is resolved again here just to show the overall star total.
		GameObject.Find ("StarsCount").GetComponent<UILabel> ().text = ServiceLocator.Resolve<ILevelManagementService> ().ResolveGameSavedData ().TotalStars.ToString();

		FocusOnLastLevelOpened ();
		GetLastOpenedCategoryIndex ();
	}



	/// <summary>
	/// Walks the categories in order and counts packs that are unlocked by stars and whose first
	/// level is not locked, stopping at the first pack that fails. It returns the zero-based index
	/// of the last passing pack, or -1 if the first pack fails. Categories with no levels are
	/// skipped without counting. For example, with packs A and B passing and C lacking stars, it
	/// returns 1.
	/// </summary>
	private int GetLastOpenedCategoryIndex()
	{
			GameSavedData gameSavedData = ServiceLocator.Resolve<ILevelManagementService> ().ResolveGameSavedData ();

			int lastOpenedPackIndex = -1;

			foreach(var levelCategory in InfoResolver.ThugInfo.GameLevelConfig.GameLevelCategories)
			{
				bool isLevelPackUnlocked = gameSavedData.TotalStars >= levelCategory.StarsNeeded;

				if(!isLevelPackUnlocked)
				{
					return lastOpenedPackIndex;
				}

				GameLevelInfo firstLevelInPack = levelCategory.GameLevelInfos.FirstOrDefault();

				if(firstLevelInPack == null)
				{
					continue;
				}

				if(ServiceLocator.Resolve<ILevelManagementService>().IsLevelLocked(firstLevelInPack.Id)) 
				{
					return lastOpenedPackIndex;
				}
				else
				{
					lastOpenedPackIndex++;
				}
			}

			return lastOpenedPackIndex;
	}

	/// <summary>
	/// UICenterOnChild is added to the pack at the computed index so the scroll view centres on it.
	/// After a 10 ms timeout the component is removed again, leaving the scroll view without it.
	/// The index is recomputed in the callback and matches the first one as long as the saved data
	/// is unchanged.
	/// </summary>
	void FocusOnLastLevelOpened()
	{
		_levelPackGrid.transform.GetChild (GetLastOpenedCategoryIndex ()).gameObject.AddComponent<UICenterOnChild> ().enabled = true;

		ServiceLocator.Resolve<ITimeOutService> ().TimeOut (System.TimeSpan.FromMilliseconds (10))
		.Then (() => {
			UICenterOnChild cc = _levelPackGrid.transform.GetChild (GetLastOpenedCategoryIndex ()).gameObject.GetComponent<UICenterOnChild> ();
			Destroy (cc);
		});
	}

	/// <summary>
	/// The positions are world-space x values. The last-pack check comes first, so a single pack
	/// near x 0 shows only the previous arrow. When neither end is near the centre, both arrows are
	/// shown.
	/// </summary>
	void Update () 
	{
		int packCount = _levelPackGrid.transform.childCount;
		
		if (_levelPackGrid.GetChild (packCount - 1).transform.position.x < 0.1)
		{

			_nextLevelPack.gameObject.SetActive (false);
			_previousLevelPack.gameObject.SetActive (true);
		}
		else if (_levelPackGrid.GetChild (0).transform.position.x > -0.1)
		{
			_nextLevelPack.gameObject.SetActive (true);
			_previousLevelPack.gameObject.SetActive (false);
		}
		else
		{
			_nextLevelPack.gameObject.SetActive (true);
			_previousLevelPack.gameObject.SetActive (true);
		}
	}

	public void OnReturnToMainMenuClicked()
	{
		ServiceLocator.Resolve<ISceneLoader>().LoadScene("MainMenuScene");
	}
}
