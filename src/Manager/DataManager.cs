/*
 * Holds the player's UserData and AchievementData, reads them from PlayerPrefs as Base64 text of
 * BinaryFormatter output, and saves them back there and to Firebase through FirebaseManager. The
 * first instance becomes the static singleton in Awake and creates a FirebaseManager if none is
 * assigned; any later instance destroys its own GameObject. ReadDataLocal has to run before
 * anything reads userData. It either builds a new profile or tops up a loaded one so that every
 * per-gnome-level dictionary has an entry for each row of gnomeCoinProductionByLevel, keyed "1",
 * "2" and so on. The coin, gift and achievement methods change the loaded data in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Facebook.Unity;
using Firebase.Auth;
using UnityEngine;
using UnityEngine.UI;

namespace Manager
{
	public class DataManager : MonoBehaviour
	{
		public static DataManager instance;

		/// <summary>
		/// Static, so it survives scene loads. ReadDataLocal sets it to false when a save is found,
		/// and Reset does not set it back.
		/// </summary>
		public static bool IsFirstSession = true;

		public const float EXPERIENCE_MULTIPLYER = 1.4f;
		public const int STARTING_EXPERIENCE = 40;
		public const int SECOND_EXPERIENCE = 46;
		public const int FIRST_GNOME_EXP = 1;

		public UserData userData;
		public AchievementData achievementData;
		private BinaryFormatter binaryFormatter;
		public FirebaseManager FirebaseManager;

		/// <summary>
		/// Index i holds the value for gnome level i + 1. Its 39 entries set how many keys each
		/// per-level dictionary in UserData receives.
		/// </summary>
		public List<decimal> gnomeCoinProductionByLevel = new List<decimal>()
		{
			1.2M, 4, 12, 30, 64, 130, 270, 550, 1120, 2400, 5000, 10200, 20500, 41500, 84000, 170000, 340000,
			700000, 1400000, 3000000, 5000000, 10100000, 24000000, 47000000, 101000000, 2070000000, 4100000000, 8400000000M, 17000000000M, 34000000000M,
			69000000000M,
			140000000000M, 280000000000M, 570000000000M, 1160000000000M, 1620000000000M, 2270000000000M, 3180000000000M, 4450000000000M
		};

		/// <summary>
		/// Keys start at 2, so looking up level 1 or a level above 39 with the indexer throws
		/// KeyNotFoundException.
		/// </summary>
		public Dictionary<int, decimal> gnomePriceInShopByLevel = new Dictionary<int, decimal>()
		{
			{2, 1700},
			{3, 4500},
			{4, 12000},
			{5, 35000},
			{6, 95000},
			{7, 260000},
			{8, 750000},
			{9, 2200000},
			{10, 6000000},
			{11, 17000000},
			{12, 50000000},
			{13, 145000000},
			{14, 420000000},
			{15, 1200000000},
			{16, 3500000000},
			{17, 9660000000},
			{18, 27400000000},
			{19, 75800000000},
			{20, 214800000000},
			{21, 631700000000},
			{22, 1720000000000},
			{23, 4980000000000},
			{24, 13280000000000},
			{25, 39110000000000},
			{26, 1100000000000000},
			{27, 3000000000000000},
			{28, 8000000000000000},
			{29, 24000000000000000},
			{30, 67000000000000000},
			{31, 189000000000000000},
			{32, 530000000000000000},
			{33, 1400000000000000000},
			{34, 4000000000000000000},
			{35, 11100000000000000000M},
			{36, 15000000000000000000M},
			{37, 20000000000000000000M},
			{38, 30000000000000000000M},
			{39, 42000000000000000000M},
		};

		public int unlockLevelInShop
		{
			// The shop level is three below the unlock level. For example, unlockLevel 7 gives 4,
			// and values below 3 give zero or less.
			get { return userData.unlockLevel - 3; }
		}

		public static readonly decimal SHOP_ITEM_COST_MULTIPLYER = 1.15M;
		public static readonly decimal SHOP_FIRST_COST = 1000;
		public static readonly decimal SHOP_START_COST = 3000;
		public static readonly decimal SHOP_COST_MULTIPLYER = 3;

		public UserData RestoreUserData { get; set; }

		void Awake()
		{
			if (instance == null)
			{
				instance = this;
				// Only the first instance creates the formatter. The save and read methods need
				// it, so they must be called on the singleton.
				binaryFormatter = new BinaryFormatter();
				EventManager.FireEvent("data_manager_started", true);
				if (FirebaseManager == null)
				{
					// The prefab is created as a child of this object, so it shares this object's
					// lifetime. Init then runs whether the manager was assigned or created.
					FirebaseManager.instance = Instantiate(GameController.instance.firebasePrefab, transform);
					FirebaseManager = FirebaseManager.instance;
				}

				FirebaseManager.Init();
			}
			else
			{
				// A duplicate destroys itself, but the PlayerPrefs line below still runs for it.
				Destroy(gameObject);
			}

			// This runs on every Awake, so the counter is reset to zero each time a DataManager
			// starts.
			PlayerPrefs.SetInt("MiniGameResultsPopupOpenCount", 0);
		}

		public bool ReadDataLocal()
		{
			if (!ReadProgressDataFromFile())
			{
				// A new profile gives each level from 1 to 39 an upgrade of 1, no free-button
				// upgrade and a gain equal to that level's base production.
				userData = new UserData();
				for (int i = 0; i < gnomeCoinProductionByLevel.Count; i++)
					userData.gnomeUpgradeByLevel.Add((i + 1).ToString(), 1);
				for (int i = 0; i < gnomeCoinProductionByLevel.Count; i++)
					userData.gnomeUpgradedByFreeButton.Add((i + 1).ToString(), false);
				for (int i = 0; i < gnomeCoinProductionByLevel.Count; i++)
					userData.gnomeGainAmountByLevel.Add((i + 1).ToString(), gnomeCoinProductionByLevel[i]);

				achievementData = new AchievementData();
				// Returns false when no readable save was found. IsFirstSession stays true in that
				// case.
				return false;
			}

			// A save made with fewer gnome levels gets the missing keys added: 35 stored entries
			// gain "36" to "39". This relies on the stored keys being exactly "1" to Count,
			// because Add throws on a key that is already present.
			if (userData.gnomeUpgradeByLevel.Count < gnomeCoinProductionByLevel.Count)
			{
				for (int i = userData.gnomeUpgradeByLevel.Count; i < gnomeCoinProductionByLevel.Count; i++)
					userData.gnomeUpgradeByLevel.Add((i + 1).ToString(), 1);
			}

			if (userData.gnomeUpgradedByFreeButton.Count < gnomeCoinProductionByLevel.Count)
			{
				for (int i = userData.gnomeUpgradedByFreeButton.Count; i < gnomeCoinProductionByLevel.Count; i++)
					userData.gnomeUpgradedByFreeButton.Add((i + 1).ToString(), false);
			}

			if (userData.gnomeGainAmountByLevel.Count < gnomeCoinProductionByLevel.Count)
			{
				for (int i = userData.gnomeGainAmountByLevel.Count; i < gnomeCoinProductionByLevel.Count; i++)
					userData.gnomeGainAmountByLevel.Add((i + 1).ToString(), gnomeCoinProductionByLevel[i]);
			}

			IsFirstSession = false;
			// Achievements are read only when a progress save loaded. If that read fails, the
			// error is not caught here and goes to ReadDataLocal's caller.
			ReadAchievementData();
			return true;
		}

		public void SynchLocalProgress()
		{
			SaveProgressDataToFile();
		}

		public void SaveProgressToFirebase()
		{
			FirebaseManager.SaveData(userData);
			SynchLocalProgress();
		}

		private void SaveProgressDataToFile()
		{
			// Stored as the text of DateTime.ToBinary. ReadProgressDataFromFile parses it back
			// into GameController.saveTime.
			userData.saveTime = DateTime.Now.ToBinary().ToString();
			MemoryStream stream = new MemoryStream();
			binaryFormatter.Serialize(stream, userData);
			string data = Convert.ToBase64String(stream.ToArray());
			PlayerPrefs.SetString("UserData", data);
		}

		public void UpdateAchievementProgress(int type, int progress)
		{
			// Progress counts only while the star tier is below 3 and the flag is true. Reaching a
			// target sets the flag to false, which blocks further progress for that type until the
			// flag is set true again.
			if (achievementData.starByAchievment[type] >= 3 || !achievementData.isClaimedByAchievment[type])
			{
				return;
			}

			achievementData.progressByAchievement[type] += progress;

			// The target is chosen by the current star tier. For example, with tier 1 and targets
			// [10, 50, 200], 50 is needed.
			if (achievementData.progressByAchievement[type] >=
			    GameController.instance.achievements.achievments[type].targetCount[achievementData.starByAchievment[type]])
			{
				achievementData.isClaimedByAchievment[type] = false;
				GameController.instance.ShowAchievementNotification();
			}

			// Saved after every counted update, even when no target is reached.
			SaveAchievementToFile();
		}

		public void SaveAchievementToFile()
		{
			MemoryStream stream = new MemoryStream();
			binaryFormatter.Serialize(stream, achievementData);
			string data = Convert.ToBase64String(stream.ToArray());
			PlayerPrefs.SetString("AchievementData", data);
		}

		void ReadAchievementData()
		{
			if (PlayerPrefs.HasKey("AchievementData"))
			{
				string data = PlayerPrefs.GetString("AchievementData");
				MemoryStream stream = new MemoryStream(Convert.FromBase64String(data));
				// If the stored data decodes to nothing, the achievement data already in memory is
				// kept.
				if (stream.Length != 0)
				{
					achievementData = binaryFormatter.Deserialize(stream) as AchievementData;
				}
			}
		}

		bool ReadProgressDataFromFile()
		{
			if (PlayerPrefs.HasKey("UserData"))
			{
				string data = PlayerPrefs.GetString("UserData");
				MemoryStream stream = new MemoryStream(Convert.FromBase64String(data));
				if (stream.Length != 0)
				{
					try
					{
						// "as" gives null when the stored object is not a UserData. The repairs
						// below are then skipped.
						userData = binaryFormatter.Deserialize(stream) as UserData;
						if (userData != null)
						{
							// Members missing from older saves deserialize as null or empty. They
							// are filled here so later code can use them without null checks.
							if (userData.isGiftsInFrames == null)
							{
								userData.isGiftsInFrames = new Dictionary<string, bool>();
							}

							if (userData.gnomeUpgradeByLevel == null || userData.gnomeUpgradeByLevel.Count == 0)
							{
								userData.gnomeUpgradeByLevel = new Dictionary<string, int>();
								for (int i = 0; i < gnomeCoinProductionByLevel.Count; i++)
									userData.gnomeUpgradeByLevel.Add((i + 1).ToString(), 1);
							}

							if (userData.gnomeUpgradedByFreeButton == null || userData.gnomeUpgradedByFreeButton.Count == 0)
							{
								userData.gnomeUpgradedByFreeButton = new Dictionary<string, bool>();
								for (int i = 0; i < gnomeCoinProductionByLevel.Count; i++)
									userData.gnomeUpgradedByFreeButton.Add((i + 1).ToString(), false);
							}

							if (userData.gnomeGainAmountByLevel == null || userData.gnomeGainAmountByLevel.Count == 0)
							{
								userData.gnomeGainAmountByLevel = new Dictionary<string, decimal>();
								for (int i = 0; i < gnomeCoinProductionByLevel.Count; i++)
									userData.gnomeGainAmountByLevel.Add((i + 1).ToString(), gnomeCoinProductionByLevel[i]);
							}

							if (userData.premiumItems == null)
							{
								userData.premiumItems = new List<string>();
							}

							// Counts each successful load. The new count is stored only at the
							// next save.
							userData.sessionCount++;
						}
					}
					catch (Exception e)
					{
						// A save that no longer reads counts as none: the game starts as new and the
						// cloud copy, if any, is offered.
						Debug.Log("binary formatter " + e.Message);
						GameController.saveTime = DateTime.Now;
						return false;
					}

					// If saveTime is missing or not a number, the current time is used instead.
					if (long.TryParse(userData.saveTime, out long result))
					{
						GameController.saveTime = DateTime.FromBinary(result);
					}
					else
					{
						GameController.saveTime = DateTime.Now;
					}
				}

				return true;
			}
			else
			{
				GameController.saveTime = DateTime.Now;
				return false;
			}
		}

		public bool HasEnoughCoins(decimal cost)
		{
			// Equal amounts pass: a cost of 100 with 100 coins is allowed.
			return (cost <= userData.coinsCount);
		}

		public void Buy(decimal cost)
		{
			if (HasEnoughCoins(cost))
			{
				userData.coinsCount -= cost;
				GameController.instance.UpdateCoinsText();
				SynchLocalProgress();
				// When coins fall short, nothing changes and nothing is saved.
				SaveProgressToFirebase();
			}
		}

		public void RemoveGiftData(int index)
		{
			GiftData remove = null;
			// Removes only the first gift whose frameIndex matches; if none matches, nothing
			// happens.
			foreach (var data in instance.userData.giftsInFrames)
			{
				if (data.frameIndex == index)
				{
					remove = data;
					break;
				}
			}

			if (remove != null)
			{
				instance.userData.giftsInFrames.Remove(remove);
			}
		}

		public void AddGiftData(int index, int level, bool isWooden, bool isJoystick, bool isCamera)
		{
			bool contains = false;
			// Only one gift is kept per frame index. An existing entry keeps its values, so call
			// RemoveGiftData first to replace it.
			foreach (var data in userData.giftsInFrames)
			{
				if (data.frameIndex == index)
				{
					contains = true;
					break;
				}
			}

			if (contains)
			{
				return;
			}

			userData.giftsInFrames.Add(new GiftData()
				{frameIndex = index, level = level, isWooden = isWooden, isJoystick = isJoystick, isCamera = isCamera});
		}


		public void Reset()
		{
			// Clears the singleton so the next DataManager's Awake can take its place. This object
			// is neither saved nor destroyed, and CancelInvoke stops any Invoke calls scheduled on
			// this component.
			RestoreUserData = null;
			userData = null;
			CancelInvoke();
			instance = null;
		}
	}
}
