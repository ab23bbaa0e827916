/*
 * Keeps a player's saved profile (levels, characters, equipment, purchases, rentals, tutorial
 * flags), their claimed achievements and their pending score and coin totals, all read from and
 * written through the storage service. Each config is loaded lazily into a field once, then
 * changed in memory and written back after every setter, so repeated calls work on one shared
 * instance. Claiming an achievement records it, adds its reward to the pending totals and updates
 * a per-type lookup of the highest claimed level. Reclaiming posts pending score to the server,
 * and first login rebuilds the achievement list from the server's id list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Info;
using Newtonsoft.Json;
using UserManagement;
using Random = System.Random;

namespace UserProfile
{
	/// <summary>
	/// Public methods usually call LoadUserProfileConfig first, because the profile and achievement
	/// fields stay null until that call fills them.
	/// </summary>
	public class UserProfileService : MonoBehaviour, IUserProfileService
	{
		/// <summary>
		/// Serialized profile record; the constructor's empty collections apply only to new
		/// profiles, so later code still null-checks the rent and tutorial dictionaries read back
		/// from storage.
		/// </summary>
		[Serializable]
		public class UserProfileConfig
		{
			public UserProfileConfig()
			{
				Levels = new Level[0];
				CharacterConfigs = new CharacterConfig[0];
				LastEquippedWeapons = new string[0];
				LastEquippedPowerModes = new string[0];
				IsFirstStart = true;
				PurchaseSets = new Dictionary<long, long>();
				PurchaseItems = new Dictionary<long, long>();
				TutorialStates = new Dictionary<TutorialState, bool>();
				PurchaseItemsRent = new Dictionary<long, RentInfo>();
				PurchaseSetsRent = new Dictionary<long, RentInfo>();
				IsEidiTaken = false;
			}


			public Level LastLevel { get; set; }

			public Level[] Levels { get; set; }

			public CharacterConfig[] CharacterConfigs { get; set; }

			public string LastCharacter { get; set; }

			public string[] LastEquippedWeapons { get; set; }


			public string[] LastEquippedPowerModes { get; set; }

			public bool IsFirstStart { get; set; }

			/// <summary>
			/// Owned sets and items are keyed by id, with the id also stored as the value, so only
			/// ContainsKey is used to test ownership.
			/// </summary>
			public Dictionary<long, long> PurchaseSets { get; set; }

			/// <summary>
			/// Rent entries count as owned only while their RentInfo reports IsRentAvailabale; the
			/// key alone is not enough.
			/// </summary>
			public Dictionary<long, RentInfo> PurchaseSetsRent { get; set; }

			public Dictionary<long, long> PurchaseItems { get; set; }

			public Dictionary<long, RentInfo> PurchaseItemsRent { get; set; }

			public long? PostProcessId { get; set; }

			public int? LastAlneNixAdvertisemntVideoId { get; set; }

			public Dictionary<TutorialState, bool> TutorialStates { get; set; }

			public bool IsEidiTaken { get; set; }
		}

		/// <summary>
		/// The three dependencies are injected through the Dependent attribute and are never
		/// assigned in this class.
		/// </summary>
		[Dependent]
		private IStorageService _storageService;

		[Dependent]
		private IConnectionService _connectionService;

		[Dependent]
		private IUserManagementService _userManagementService;

		/// <summary>
		/// Cached profile, filled by the first LoadUserProfileConfig call and kept for the life of
		/// this component.
		/// </summary>
		private UserProfileConfig _userProfileConfig;

		/// <summary>
		/// Set while a ReclaimAllAchievements call is running so that a second call resolves at
		/// once without posting again.
		/// </summary>
		private bool _reclamingAchievements;

		/// <summary>
		/// Claimed achievement records, loaded together with the profile in LoadUserProfileConfig,
		/// not on their own.
		/// </summary>
		private UserAchivementConfig _userAchivementConfig;
		/// <summary>
		/// Set once the first-start flag has been consumed in this session, so
		/// IsFirstApplicationStart keeps returning true until the app restarts.
		/// </summary>
		private bool _isFirstApplicationStart;

		/// <summary>
		/// Achievement type to its highest claimed level, built by CalculateClaimedAchivements and
		/// updated on each new claim.
		/// </summary>
		private Dictionary<Type, ClaimedAchievment> _claimedAchievments;

		private Dictionary<Type, PurchasedItem> _purchasedItems;

		private bool _isPurchaseItemCalulated = false;

		private SceneSavedData _sceneSavedData;

		private UserCoinScoreConfig _userCoinScoreConfig;

		/// <summary>
		/// Cleared after first-login sync to force the claimed-achievement lookup to be rebuilt.
		/// </summary>
		private bool _isClaimAchievementsCalculated;



		/// <summary>
		/// With resetStatus true, the first call saves IsFirstStart as false, but the session flag
		/// keeps every later call in this run returning true; with resetStatus false nothing is
		/// saved and the stored flag stays set.
		/// </summary>
		public bool IsFirstApplicationStart(bool resetStatus)
		{
			if (_isFirstApplicationStart)
			{
				return true;
			}
			LoadUserProfileConfig();

			if (_userProfileConfig.IsFirstStart)
			{
				if (resetStatus)
				{
					_isFirstApplicationStart = true;
					_userProfileConfig.IsFirstStart = false;
					SaveUserProfileConfig();
				}
				return true;
			}

			return false;
		}

		public void SetLastLevel(Level level)
		{
			LoadUserProfileConfig();
			_userProfileConfig.LastLevel = level;
			SaveUserProfileConfig();
		}

		public Level ResolveLastLevel()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.LastLevel;
		}

		public Level[] ResolveLevelsSavedData()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.Levels;
		}

		/// <summary>
		/// Matches an existing level by Name, removes it and appends the new one, so an updated
		/// level always moves to the end of the array.
		/// </summary>
		public void UpdateLevel(Level level)
		{
			LoadUserProfileConfig();
			var levels = _userProfileConfig.Levels.ToList();
			var loaded = levels.FirstOrDefault(lvl => lvl.Name == level.Name);
			if (loaded == null)
			{
				levels.Add(level);
			}
			else
			{
				levels.Remove(loaded);
				levels.Add(level);
			}
			_userProfileConfig.Levels = levels.ToArray();
			SaveUserProfileConfig();
			
		}



		public CharacterConfig[] ResolveCharactersConfig()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.CharacterConfigs;
		}

		/// <summary>
		/// Replaces by CharacterCode the same way UpdateLevel does by name, saves, and then pushes
		/// the avatar to the server through UpdateAvatarInfo.
		/// </summary>
		public void UpdateCharacter(CharacterConfig characterConfig)
		{
			LoadUserProfileConfig();
			var characterConfigs = _userProfileConfig.CharacterConfigs.ToList();
			var loaded = characterConfigs.FirstOrDefault(config => config.CharacterCode == characterConfig.CharacterCode);
			if (loaded == null)
			{
				characterConfigs.Add(characterConfig);
			}
			else
			{
				characterConfigs.Remove(loaded);
				characterConfigs.Add(characterConfig);
			}
			_userProfileConfig.CharacterConfigs = characterConfigs.ToArray();
			SaveUserProfileConfig();
			UpdateAvatarInfo();
		}

		/// <summary>
		/// The cast truncates toward zero, so a score of 250 with a ratio of 0.5 gives 125.
		/// </summary>
		public int GetUserLevelRank()
		{
			return (int)(ServiceLocator.Resolve<IUserManagementService>().Score * InfoResolver.ThugInfo.UserRankLevelScoreRatio);
		}

		/// <summary>
		/// Counts the ranks whose Level is at most the rank level and returns the Id at index count
		/// minus one; with a rank level of 350 the level is 3, and ranks at levels 0, 2 and 5 give
		/// two matches, so Ranks[1].Id is returned.
		/// </summary>
		public int GetUserRankId()
		{
			var level = GetUserLevelRank() / 100;
			var index = -1;
			foreach (var rank in InfoResolver.ThugInfo.UserRankInfo.Ranks)
			{
				if (rank.Level <= level)
				{
					index++;
				}
			}
			return InfoResolver.ThugInfo.UserRankInfo.Ranks[index].Id;
		}

		public string ResolveLastCharactar()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.LastCharacter;
		}

		public void SetLastCharacter(string character)
		{
			LoadUserProfileConfig();
			_userProfileConfig.LastCharacter = character;
			SaveUserProfileConfig();
			UpdateAvatarInfo();
		}

		public string[] ResolveLastEquippedWeapons()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.LastEquippedWeapons;
		}

		public void UpdateLastEquippedWeapons(string[] weapons)
		{
			LoadUserProfileConfig();
			_userProfileConfig.LastEquippedWeapons = weapons;
			SaveUserProfileConfig();
		}

		public string[] ResolveLastEquippedPowerModes()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.LastEquippedPowerModes;
		}

		public void UpdateLastEquippedPowerModes(string[] powerModes)
		{
			LoadUserProfileConfig();
			_userProfileConfig.LastEquippedPowerModes = powerModes;
			SaveUserProfileConfig();
		}

		public void ClaimAchievement<T>()
			where T : NoneLevelBaseAchievementInfo
		{
			ClaimAchievement(typeof(T));
		}

		public void ClaimAchievement<T>(int achivementLevelIndex)
			where T : LevelBaseAchievementInfo
		{
			ClaimAchievement(typeof(T), achivementLevelIndex);
		}

		/// <summary>
		/// Uses the first achievement info whose runtime type equals the given type exactly; First
		/// throws if none matches, and the cast throws if that info is leveled.
		/// </summary>
		public void ClaimAchievement(Type noneLevelBaseType)
		{
			ClaimAchievement(
				(NoneLevelBaseAchievementInfo)
				InfoResolver.ThugInfo.Achievements.First(info => info.GetType() == noneLevelBaseType));
		}

		public void ClaimAchievement(Type levelBaseType, int achivementLevelIndex)
		{
			ClaimAchievement(
				(LevelBaseAchievementInfo)
				InfoResolver.ThugInfo.Achievements.First(info => info.GetType() == levelBaseType), achivementLevelIndex);
		}

		public void ClaimAchievement(NoneLevelBaseAchievementInfo achievement)
		{
			ClaimAchievementInternal(achievement, 0);
		}

		public void ClaimAchievement(LevelBaseAchievementInfo achievement, int achivementLevelIndex)
		{
			ClaimAchievementInternal(achievement, achivementLevelIndex);
		}

		/// <summary>
		/// Shared path for both achievement kinds; non-leveled achievements are always stored under
		/// level index 0.
		/// </summary>
		private void ClaimAchievementInternal(AchievementInfo achievement, int achivementLevelIndex)
		{
			LoadUserProfileConfig();

			// A claim is a duplicate only when both the name and the level index match, so each
			// level of a leveled achievement can be claimed once.
			if (
				_userAchivementConfig.Achievements.Any(
					data => data.Name == achievement.Name && data.AchievementLevelIndex == achivementLevelIndex))
			{
				return;
			}

			// The UI is notified before the claim is stored, so it sees the claim even if a later
			// step throws.
			ServiceLocator.Resolve<IAchievementUiService>().AchievementClaimed(achievement, achivementLevelIndex);

			_userAchivementConfig.Achievements.Add(new AchievementData { Name = achievement.Name, AchievementLevelIndex = achivementLevelIndex, IsUploaded = false });

			SaveUserAchievementConfig();

			// The reward comes from the level info at the claimed index for leveled achievements,
			// or from the achievement itself otherwise; any other AchievementInfo subtype throws
			// after the claim has already been saved.
			var leveled = achievement as LevelBaseAchievementInfo;
			if (leveled != null)
			{
				AddAchievementScoreAndCoin(leveled.GetAchivementLevelInfos()[achivementLevelIndex].Score,
				                           leveled.GetAchivementLevelInfos()[achivementLevelIndex].Coin);
			}
			else
			{
				var noneLeveled = achievement as NoneLevelBaseAchievementInfo;
				if (noneLeveled != null)
				{
					AddAchievementScoreAndCoin(noneLeveled.Score, noneLeveled.Coin);
				}
				else
				{
					throw new Exception("Invalid Achievement.");
				}
			}

			// Overwrites the lookup entry for this type with the index just claimed.
			_claimedAchievments[achievement.GetType()] = new ClaimedAchievment { AchievementInfo = achievement, AchievmentIndex = achivementLevelIndex };
		}

		/// <summary>
		/// Resolves immediately when a reclaim is already running or the user is not registered;
		/// otherwise it posts pending score only when AddedScore is above zero, and clears the
		/// running flag on both success and failure.
		/// </summary>
		public Task.Promise ReclaimAllAchievements()
		{
			Task.Deferred deferred = new Task.Deferred();
			if (_reclamingAchievements || !ServiceLocator.Resolve<IUserManagementService>().IsRegistered)
			{
				deferred.Resolve();
				return deferred.Promise();
			}

			_reclamingAchievements = true;

			LoadUserProfileConfig();
			LoadUserCoinScoreConfig();


			if (_userCoinScoreConfig.AddedScore > 0)
			{
				ReclaimAddedScoreCoin().Then(data =>
				{
					_reclamingAchievements = false;
					deferred.Resolve();
				}, () =>
				{
					_reclamingAchievements = false;
					deferred.Reject();
				});
			}
			else
			{
				_reclamingAchievements = false;
				deferred.Resolve();
			}

			return deferred.Promise();
		}

		public bool IsNoneLevelBasePurchaseItemPurchased(long purchaseId)
		{
			LoadUserProfileConfig();

			return _userProfileConfig.PurchaseItems.ContainsKey(purchaseId);
		}

		/// <summary>
		/// Counts an item as owned if it was bought outright, or if it has a rent entry that is
		/// still available.
		/// </summary>
		public bool IsGearNoneLevelBasePurchaseItemPurchased(long purchaseId)
		{
			LoadUserProfileConfig();

			return _userProfileConfig.PurchaseItems.ContainsKey(purchaseId) || _userProfileConfig.PurchaseItemsRent != null && _userProfileConfig.PurchaseItemsRent.ContainsKey(purchaseId) && _userProfileConfig.PurchaseItemsRent[purchaseId].IsRentAvailabale;
		}

		/// <summary>
		/// Fetches the achievement ids the server holds for the stored user id; on error the
		/// promise is rejected without a value.
		/// </summary>
		public Task.ComplitionPromise<long[]> GetUserAchivements()
		{
			Task.ComplitionDeferred<long[]> deferred = new Task.ComplitionDeferred<long[]>();
			_connectionService.Get<UserAchievements>(new MethodData { ContainLoginInfo = true, PersistType = PersistType.None, ServiceAddress = "achievements/user-achievements" }, new Dictionary<string, object> { { "userId", _storageService.ResolveData<UserManagement.UserData>().userId } }).Then(userAchievements =>
			{
				deferred.Resolve(userAchievements.achievements);
			}, error =>
			{
				deferred.Reject();
			});
			return deferred.Promise();
		}

		/// <summary>
		/// Waits for the store's purchase item infos to resolve, then replaces the local
		/// achievement list with one built from the server's ids and saves it; failure of either
		/// request rejects.
		/// </summary>
		public Task.Promise UpdateUserDataForFirstLogin()
		{
			Task.Deferred deferred = new Task.Deferred();
			ServiceLocator.Resolve<IThugStoreService>().ResolvePurchaseItemInfoes().Then(collection =>
			{
				GetUserAchivements().Then(achievementIds =>
					{
						_userAchivementConfig = new UserAchivementConfig();
						var achievementInfos = InfoResolver.ThugInfo.Achievements;
						// Non-leveled infos match when their AchievementId equals the server id;
						// leveled infos use AchievementId plus the level index, so with
						// AchievementId 100 and three levels, server id 101 maps to level index 1.
						_userAchivementConfig.Achievements = achievementIds.Select(achievementId =>
							{
								var data = new AchievementData { IsUploaded = true };
								var found = false;
								foreach (var achievementInfo in achievementInfos)
								{
									var noneLeveled = achievementInfo as NoneLevelBaseAchievementInfo;
									if (noneLeveled != null)
									{
										if (noneLeveled.AchievementId == achievementId)
										{
											data.Name = noneLeveled.Name;
											found = true;
											break;
										}
									}
									else
									{
										var leveled = achievementInfo as LevelBaseAchievementInfo;
										if (leveled != null)
										{
											var achivementLevelInfos = leveled.GetAchivementLevelInfos();
											for (int i = 0; i < achivementLevelInfos.Length; i++)
											{
												// The break here leaves only the level loop, so the
												// scan goes on through the remaining infos after a
												// leveled match.
												if (achievementInfo.AchievementId + i == achievementId)
												{
													data.Name = achievementInfo.Name;
													data.AchievementLevelIndex = i;
													found = true;
													break;
												}
											}
										}
									}
								}
								// Server ids that match no known achievement become null and are
								// dropped by the following Where.
								return found ? data : null;
							}).Where(data => data != null).ToList();
						_storageService.UpdateData(_userAchivementConfig);

						// Clearing the flag makes the next call rebuild the claimed lookup from
						// the new list instead of returning early.
						_isClaimAchievementsCalculated = false;
						CalculateClaimedAchivements();

						deferred.Resolve();
					}, () =>
					{
						deferred.Reject();
					});
			}, () =>
			{
				deferred.Reject();
			});
			return deferred.Promise();
		}

		/// <summary>
		/// Scene data is stored per level; when none exists, a fresh instance marked Reseted is
		/// returned and cached, but not saved.
		/// </summary>
		public SceneSavedData ResolveSceneSavedData(LevelData levelData)
		{
			_sceneSavedData = _storageService.ResolveTokenData<SceneSavedData>(levelData);
			if (_sceneSavedData == null)
			{
				_sceneSavedData = new SceneSavedData { Reseted = true };
			}
			return _sceneSavedData;
		}

		/// <summary>
		/// Passes both the live object and a clone taken at this moment to the latent update.
		/// </summary>
		public void SaveSceneSavedData(LevelData levelData, SceneSavedData sceneSavedData)
		{
			_sceneSavedData = sceneSavedData;
			var clone = (SceneSavedData)_sceneSavedData.Clone();
			_storageService.UpdateTokenDataLatent(_sceneSavedData, clone, levelData);
		}


		public void SetActivePostProcessId(long? postProcessId)
		{
			LoadUserProfileConfig();
			_userProfileConfig.PostProcessId = postProcessId;
			SaveUserProfileConfig();
		}

		public long? GetActivePostProcessId()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.PostProcessId;
		}

		public int? GetLastAlneNixAdvertisemntVideoId()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.LastAlneNixAdvertisemntVideoId;
		}

		public void SetLastAlneNixAdvertisementVideoId(int? id)
		{
			LoadUserProfileConfig();
			_userProfileConfig.LastAlneNixAdvertisemntVideoId = id;
			SaveUserProfileConfig();
		}

		/// <summary>
		/// A missing tutorial state reads as not played; a null dictionary is replaced with an
		/// empty one in memory but is not saved here.
		/// </summary>
		public bool IsTutorialPlayed(TutorialState state)
		{
			LoadUserProfileConfig();
			if (_userProfileConfig.TutorialStates == null)
			{
				_userProfileConfig.TutorialStates = new Dictionary<TutorialState, bool>();
			}

			bool isPlayed;

			return _userProfileConfig.TutorialStates.TryGetValue(state, out isPlayed) && isPlayed;
		}

		public void SetIsTutorialPlayed(TutorialState state, bool isPlayed)
		{
			LoadUserProfileConfig();
			if (_userProfileConfig.TutorialStates == null)
			{
				_userProfileConfig.TutorialStates = new Dictionary<TutorialState, bool>();
			}

			_userProfileConfig.TutorialStates[state] = isPlayed;
			SaveUserProfileConfig();
		}

		public long[] GetPurchasableItemIds()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.PurchaseItems.Keys.ToArray();
		}

		public long[] GetPurchasableSetIds()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.PurchaseSets.Keys.ToArray();
		}

		/// <summary>
		/// Removes from every character anything the player no longer owns or rents: purchasable
		/// ids, the selected weapon, the selected power mode and the active post-process id.
		/// ResolveCharactersConfig returns the stored array itself, so these edits change the
		/// cached configs directly.
		/// </summary>
		public void PurgeCharacterConfig()
		{
			LoadUserProfileConfig();
			var characterConfigs = ResolveCharactersConfig();
			foreach (var characterConfig in characterConfigs)
			{
				// An id is kept if it is bought, actively rented, or belongs to a set (SetId not
				// 0) that is bought or actively rented; First throws if the id is not among the
				// custom purchasable items.
				characterConfig.PurchasableIds = characterConfig.PurchasableIds.Where(purchasableId =>
				{
					var setId = InfoResolver.ThugInfo.PurchasableItemConfig.CustomPurchasableItems.First(item => item.Id == purchasableId).SetId;
					return _userProfileConfig.PurchaseItems.ContainsKey(purchasableId) || _userProfileConfig.PurchaseItemsRent != null && _userProfileConfig.PurchaseItemsRent.ContainsKey(purchasableId) && _userProfileConfig.PurchaseItemsRent[purchasableId].IsRentAvailabale || setId != 0 && (_userProfileConfig.PurchaseSets.ContainsKey(setId) || _userProfileConfig.PurchaseSetsRent != null && _userProfileConfig.PurchaseSetsRent.ContainsKey(setId) && _userProfileConfig.PurchaseSetsRent[setId].IsRentAvailabale);
				}).ToArray();

				if (!string.IsNullOrEmpty(characterConfig.PurchasableWeaponTypeName))
				{
					var info =
						InfoResolver.ThugInfo.GetPurchasableItemInfos().FirstOrDefault(
							i => i.GetType().Name == characterConfig.PurchasableWeaponTypeName) as WeaponPurchasableItem;

					if (info != null)
					{
						// A weapon's owned id is its base Id plus its level, so base Id 300 at
						// level 2 is checked as 302; if neither bought nor actively rented, the
						// weapon and its level are cleared.
						var id = info.Id + characterConfig.PurchasableWeaponLevel;
						if (!_userProfileConfig.PurchaseItems.ContainsKey(id) && (_userProfileConfig.PurchaseItemsRent == null || !_userProfileConfig.PurchaseItemsRent.ContainsKey(id) || !_userProfileConfig.PurchaseItemsRent[id].IsRentAvailabale))
						{
							characterConfig.PurchasableWeaponTypeName = string.Empty;
							characterConfig.PurchasableWeaponLevel = 0;
						}
					}
				}

				if (!string.IsNullOrEmpty(characterConfig.PurchasablePowerModeTypeName))
				{
					var info =
						InfoResolver.ThugInfo.GetPurchasableItemInfos().FirstOrDefault(
							i => i.GetType().Name == characterConfig.PurchasablePowerModeTypeName) as
						PowerModePurchasableItem;

					if (info != null)
					{
						// A power mode is kept if any of its levels is bought or actively rented;
						// a null level clears it.
						var level = ServiceLocator.Resolve<IUserProfileService>().GetGearLevelBasePurchasableItemLevel(info.GetType());

						if (level == null)
						{
							characterConfig.PurchasablePowerModeTypeName = string.Empty;
						}
					}
				}

				// The post-process id is cleared when it is neither bought nor actively rented;
				// this check sits inside the character loop, so it repeats for each character.
				if (_userProfileConfig.PostProcessId != null)
				{
					if (!_userProfileConfig.PurchaseItems.ContainsKey((long) _userProfileConfig.PostProcessId))
					{
						if (!(_userProfileConfig.PurchaseItemsRent != null && _userProfileConfig.PurchaseItemsRent.ContainsKey((long)_userProfileConfig.PostProcessId) && _userProfileConfig.PurchaseItemsRent[(long)_userProfileConfig.PostProcessId].IsRentAvailabale))
						{
							_userProfileConfig.PostProcessId = null;
						}
					}
				}
			}

			// Each config goes back through UpdateCharacter, which saves the profile and sends the
			// avatar info once per character.
			foreach (var characterConfig in characterConfigs)
			{
				UpdateCharacter(characterConfig);
			}
		}

		/// <summary>
		/// Grants 2000 coins once; the IsEidiTaken flag is stored in the profile, so later calls
		/// return without adding anything.
		/// </summary>
		public void GetEidi()
		{
			if (IsEidiTaken())
			{
				return;
			}

			AddScoreAndCoin(0, 2000);
			_userProfileConfig.IsEidiTaken = true;
			SaveUserProfileConfig();
		}

		public bool IsEidiTaken()
		{
			LoadUserProfileConfig();
			return _userProfileConfig.IsEidiTaken;
		}

		/// <summary>
		/// Posts AddedScore plus AddedAchievementScore with 0 coin; on success only AddedScore is
		/// reset to 0 and saved, and a web error rejects, leaving the pending totals as they were.
		/// </summary>
		private Task.ComplitionPromise<UserManagement.UserData> ReclaimAddedScoreCoin()
		{
			LoadUserCoinScoreConfig();
			var complitionDeferred = new Task.ComplitionDeferred<UserManagement.UserData>();
			_connectionService.Post<UserManagement.UserData>(new MethodData
			{
				PersistType = PersistType.SaveNotLoad,
				ContainLoginInfo = true,
				ServiceAddress = "achievements/add-score"
			}, new Dictionary<string, object>
			{
				{"userId", _storageService.ResolveData<UserManagement.UserData>().userId},
				{"score", _userCoinScoreConfig.AddedScore + _userCoinScoreConfig.AddedAchievementScore},
				{"coin", 0}
			}).Then(userData =>
			{
				LoadUserCoinScoreConfig();
				_userCoinScoreConfig.AddedScore = 0;
				SaveUserCoinScoreConfig();
				complitionDeferred.Resolve(userData);
			}, webError =>
			{
				complitionDeferred.Reject();
			});
			return complitionDeferred.Promise();
		}

		public int GetAddedScore()
		{
			LoadUserCoinScoreConfig();
			return _userCoinScoreConfig.AddedScore + _userCoinScoreConfig.AddedAchievementScore;
		}

		/// <summary>
		/// Pending coin is the sum of the plain and achievement coin counters.
		/// </summary>
		public int GetAddedCoin()
		{
			LoadUserCoinScoreConfig();
			return _userCoinScoreConfig.AddedCoin + _userCoinScoreConfig.AddedAchievmentCoin;
		}


		public void AddScoreAndCoin(int score, int coin)
		{
			LoadUserCoinScoreConfig();
			_userCoinScoreConfig.AddedCoin += coin;
			_userCoinScoreConfig.AddedScore += score;
			SaveUserCoinScoreConfig();
		}

		/// <summary>
		/// Adds to the same AddedScore and AddedCoin counters as AddScoreAndCoin, but updates
		/// memory at once and hands a snapshot clone to a latent save instead of calling
		/// UpdateData.
		/// </summary>
		private void AddAchievementScoreAndCoin(int score, int coin)
		{
			LoadUserCoinScoreConfig();
			_userCoinScoreConfig.AddedCoin += coin;
			_userCoinScoreConfig.AddedScore += score;

			var clone = (UserCoinScoreConfig) _userCoinScoreConfig.Clone();
			_storageService.UpdateOnMemory(_userCoinScoreConfig);
			_storageService.UpdateDataLatent(_userCoinScoreConfig, clone);
		}

		public bool IsAchievementClaimed<T>()
			where T : NoneLevelBaseAchievementInfo
		{
			return GetClaimedAchievement<T>() != null;
		}

		public ClaimedAchievment<T> GetClaimedAchievement<T>()
			where T : AchievementInfo
		{
			var achievment = GetClaimedAchievement(typeof(T));
			if (achievment == null)
			{
				return null;
			}

			return new ClaimedAchievment<T> { AchievmentIndex = achievment.AchievmentIndex, AchievementInfo = (T)achievment.AchievementInfo };
		}

		public ClaimedAchievment GetClaimedAchievement(Type achivementType)
		{
			CalculateClaimedAchivements();

			if (_claimedAchievments.ContainsKey(achivementType))
			{
				return _claimedAchievments[achivementType];
			}

			return null;
		}

		public ClaimedAchievment<T> GetNextClaimableAchievement<T>()
			where T : AchievementInfo
		{
			var achievment = GetNextClaimableAchievement(typeof(T));
			if (achievment == null)
			{
				return null;
			}
			return new ClaimedAchievment<T> { AchievmentIndex = achievment.AchievmentIndex, AchievementInfo = (T)achievment.AchievementInfo };
		}

		/// <summary>
		/// With nothing claimed, returns level 0 of the first info of that exact type; a claimed
		/// non-leveled achievement has no next step.
		/// </summary>
		public ClaimedAchievment GetNextClaimableAchievement(Type achivementType)
		{
			var claimedAchievement = GetClaimedAchievement(achivementType);

			if (claimedAchievement == null)
			{
				var achievementInfo = InfoResolver.ThugInfo.Achievements.First(info => info.GetType() == achivementType);

				return new ClaimedAchievment { AchievementInfo = achievementInfo, AchievmentIndex = 0 };
			}

			if (claimedAchievement.AchievementInfo is NoneLevelBaseAchievementInfo)
			{
				return null;
			}

			var leveled = (LevelBaseAchievementInfo)claimedAchievement.AchievementInfo;
			var achivementLevelInfos = leveled.GetAchivementLevelInfos();

			// At the last level there is nothing left to claim; with three levels, a claimed index
			// of 1 returns index 2, and a claimed index of 2 returns null.
			if (claimedAchievement.AchievmentIndex >= achivementLevelInfos.Length - 1)
			{
				return null;
			}
			return new ClaimedAchievment { AchievementInfo = claimedAchievement.AchievementInfo, AchievmentIndex = claimedAchievement.AchievmentIndex + 1 };
		}

		/// <summary>
		/// Buying the same item again overwrites its entry, so duplicates are harmless.
		/// </summary>
		public void ItemPurchased(long itemId)
		{
			LoadUserProfileConfig();
			_userProfileConfig.PurchaseItems[itemId] = itemId;
			SaveUserProfileConfig();
		}

		/// <summary>
		/// Rent start is the local DateTime.Now, and renting again replaces the old entry,
		/// restarting its duration.
		/// </summary>
		public void ItemRented(long itemId, TimeSpan rentDuration)
		{
			LoadUserProfileConfig();

			if (_userProfileConfig.PurchaseItemsRent == null)
			{
				_userProfileConfig.PurchaseItemsRent = new Dictionary<long, RentInfo>();
			}

			_userProfileConfig.PurchaseItemsRent[itemId] = new RentInfo { RentTime = DateTime.Now, RentDuration = rentDuration };
			SaveUserProfileConfig();
		}

		public void UpdateItemPurchased(long[] itemIds)
		{
			LoadUserProfileConfig();
			foreach (var itemId in itemIds)
			{
				_userProfileConfig.PurchaseItems[itemId] = itemId;
			}
			SaveUserProfileConfig();
		}

		public void SetPurchased(long setId)
		{
			LoadUserProfileConfig();
			_userProfileConfig.PurchaseSets[setId] = setId;
			SaveUserProfileConfig();
		}

		public void SetRented(long setId, TimeSpan rentDuration)
		{
			LoadUserProfileConfig();

			if (_userProfileConfig.PurchaseSetsRent == null)
			{
				_userProfileConfig.PurchaseSetsRent = new Dictionary<long, RentInfo>();
			}

			_userProfileConfig.PurchaseSetsRent[setId] = new RentInfo { RentTime = DateTime.Now, RentDuration = rentDuration };
			SaveUserProfileConfig();
		}

		public void UpdateSetPurchased(long[] setIds)
		{

			LoadUserProfileConfig();
			foreach (var setId in setIds)
			{
				_userProfileConfig.PurchaseSets[setId] = setId;
			}
			SaveUserProfileConfig();
		}

		public int? GetLevelBasePurchasableItemLevel<T>()
			where T : LevelBasePurchasableItem
		{
			return GetLevelBasePurchasableItemLevel(typeof(T));
		}

		/// <summary>
		/// Leveled items own one id per level, base Id plus the level index; the highest owned
		/// index wins, so with Id 500, four levels and 500 and 502 bought, the result is 2, and
		/// null when no level is bought.
		/// </summary>
		public int? GetLevelBasePurchasableItemLevel(Type type)
		{
			LoadUserProfileConfig();

			var purchasableItemInfo =
				(LevelBasePurchasableItem)InfoResolver.ThugInfo.GetPurchasableItemInfos().First(info => info.GetType() == type);

			var levelInfos = purchasableItemInfo.GetPurchasableLevelInfos();
			int? level = null;
			// The loop only checks indexes below the number of level infos, so ids past the last
			// level are ignored.
			for (int i = 0; i < levelInfos.Length; i++)
			{
				if (_userProfileConfig.PurchaseItems.ContainsKey(i + purchasableItemInfo.Id))
				{
					level = i;
				}
			}

			return level;
		}

		/// <summary>
		/// Same scan as GetLevelBasePurchasableItemLevel, but a level also counts when its rent is
		/// still available.
		/// </summary>
		public int? GetGearLevelBasePurchasableItemLevel(Type type)
		{
			LoadUserProfileConfig();

			var purchasableItemInfo =
				(LevelBasePurchasableItem)InfoResolver.ThugInfo.GetPurchasableItemInfos().First(info => info.GetType() == type);

			var levelInfos = purchasableItemInfo.GetPurchasableLevelInfos();
			int? level = null;
			for (int i = 0; i < levelInfos.Length; i++)
			{
                if (_userProfileConfig.PurchaseItems.ContainsKey(i + purchasableItemInfo.Id))
                {
                    level = i;
                }
                else if (_userProfileConfig.PurchaseItemsRent != null && _userProfileConfig.PurchaseItemsRent.ContainsKey(i + purchasableItemInfo.Id) && _userProfileConfig.PurchaseItemsRent[i + purchasableItemInfo.Id].IsRentAvailabale)
                {
                    level = i;
                }
			}

			return level;
		}

		public bool IsNoneLevelBasePurchaseItemPurchased<T>() where T : NoneLevelBasePurchasableItem
		{
			return IsNoneLevelBasePurchaseItemPurchased(typeof(T));
		}

		public bool IsNoneLevelBasePurchaseItemPurchased(Type type)
		{
			LoadUserProfileConfig();

			var purchasableItemInfo =
				(NoneLevelBasePurchasableItem)InfoResolver.ThugInfo.GetPurchasableItemInfos().First(info => info.GetType() == type);

			// SetId 0 means no set; any other SetId must match a set info, or First throws.
			if (_userProfileConfig.PurchaseItems.ContainsKey(purchasableItemInfo.Id) || purchasableItemInfo.SetId != 0 && _userProfileConfig.PurchaseSets.ContainsKey(InfoResolver.ThugInfo.PurchasableItemConfig.PurchasableSetInfos.First(info => info.Id == purchasableItemInfo.SetId).Id))
			{
				return true;
			}

			return false;
		}

		private void CalculatePurchaseItems()
		{
			if (_isPurchaseItemCalulated)
			{
				return;
			}
		}

		/// <summary>
		/// Loads the coin and score config once, using a new default instance when storage has
		/// none.
		/// </summary>
		private void LoadUserCoinScoreConfig()
		{
			if (_userCoinScoreConfig != null)
			{
				return;
			}
			_userCoinScoreConfig = _storageService.ResolveData<UserCoinScoreConfig>();
			if (_userCoinScoreConfig == null)
			{
				_userCoinScoreConfig = new UserCoinScoreConfig();
			}
		}

		private void SaveUserCoinScoreConfig()
		{
			_storageService.UpdateData(_userCoinScoreConfig);
		}

		/// <summary>
		/// Loads once; after the first call, later changes in storage are not read again. The
		/// achievement config is loaded here, which is why achievement code also calls this method.
		/// </summary>
		private void LoadUserProfileConfig()
		{
			if (_userProfileConfig != null)
			{
				return;
			}
			_userProfileConfig = _storageService.ResolveData<UserProfileConfig>();
			if (_userProfileConfig == null)
			{
				_userProfileConfig = new UserProfileConfig();
			}
			_userAchivementConfig = _storageService.ResolveData<UserAchivementConfig>();

			if (_userAchivementConfig == null)
			{
				_userAchivementConfig = new UserAchivementConfig();
			}
		}

		private void SaveUserProfileConfig()
		{
			_storageService.UpdateData(_userProfileConfig);
		}

		/// <summary>
		/// The latent save gets a deep copy of the achievement list, so records added later do not
		/// change the copy passed in.
		/// </summary>
		private void SaveUserAchievementConfig()
		{
			var clone = new UserAchivementConfig
			{
				Achievements = _userAchivementConfig.Achievements.Select(
					data => new AchievementData
					{
						AchievementLevelIndex = data.AchievementLevelIndex,
						IsUploaded = data.IsUploaded,
						Name = data.Name
					}).ToList()
			};
			_storageService.UpdateDataLatent(_userAchivementConfig, clone);
		}

		/// <summary>
		/// Sends the ids of every config whose code equals the last character, serialized as XML,
		/// and only for registered users.
		/// </summary>
		private void UpdateAvatarInfo()
		{
			LoadUserProfileConfig();
			var avatarInfo = new AvatarInfo
			{
				SelectedCharacterCode = _userProfileConfig.LastCharacter,
				PurchasableIds =
					_userProfileConfig.CharacterConfigs.Where(config => config.CharacterCode == _userProfileConfig.LastCharacter)
						.SelectMany(config => config.PurchasableIds).ToArray()
			};
			if (_userManagementService.IsRegistered)
			{
				_userManagementService.UpdateCharacterConfig(avatarInfo.ToXml());
			}
		}

		/// <summary>
		/// Runs every frame, so the claimed lookup is built on the first frame and later calls
		/// return early.
		/// </summary>
		void Update()
		{
			CalculateClaimedAchivements();
		}

		/// <summary>
		/// Built at most once until the flag is cleared; it groups records by name, keeps the
		/// highest level index, drops names with no matching info, and keys the result by the
		/// info's runtime type.
		/// </summary>
		private void CalculateClaimedAchivements()
		{
			if (_isClaimAchievementsCalculated)
			{
				return;
			}
			_isClaimAchievementsCalculated = true;
			LoadUserProfileConfig();

			var thugInfo = InfoResolver.ThugInfo;

			// Grouping twice keeps one entry per info; for records A level 0 and A level 2, the
			// entry for A's type has index 2.
			_claimedAchievments =
				_userAchivementConfig.Achievements.GroupBy(data => data.Name)
					.Select(
						datas =>
						new ClaimedAchievment
							{
								AchievementInfo = thugInfo.Achievements.FirstOrDefault(info => info.Name == datas.Key),
								AchievmentIndex = datas.Max(data => data.AchievementLevelIndex)
							})
					.Where(achievment => achievment.AchievementInfo != null).GroupBy(achievment => achievment.AchievementInfo).
					Select(grouping => grouping.Aggregate((i1, i2) => i1.AchievmentIndex > i2.AchievmentIndex ? i1 : i2)).
					ToDictionary(achievment => achievment.AchievementInfo.GetType());
		}
	}
}
