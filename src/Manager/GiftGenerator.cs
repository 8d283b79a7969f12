/*
 * Keeps a gift budget, amount, and spends it on gift levels, each level L costing 2^L. The base
 * budget is saved in PlayerPrefs under "giftAmount". The value in memory is that base times the
 * static multiplier giftXer, and Init loads both. GenerateGift either marks a pending gift on the
 * package generator or creates one right away.
 */
using DG.Tweening.Core.Easing;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Manager {
  public class GiftGenerator : MonoBehaviour {
    public int amount;
    private int level;

    private Dictionary<int, int> giftAmountByLevel = new Dictionary<int, int>() {
      {5, 10 },
      {6, 10 },
      {7, 10 },
      {8, 39 },
      {9, 103 },
      {10, 256 },
      {11, 717 },
      {12, 1639 },
      {13, 3482},
      {14, 7373 },
      {15, 15565},
      {16, 15565},
      {17, 15565},
      {18, 15565},
      {19, 15565},
      {20, 15565},
      {21, 15565},
      {22, 15565},
      {23, 15565},
      {24, 15565},
      {25, 15565},
      {26, 15565},
      {27, 15565},
      {28, 15565},
      {29, 15565},
      {30, 15565},
      {31, 15565},
      {32, 15565},
      {33, 15565},
      {34, 15565},
      {35, 15565},
      {36, 15565},
      {37, 15565},
      {38, 15565},
      {39, 15565},
    };

    public static int giftXer = 1;

    public void Init() {
      giftXer = DataManager.instance.userData.giftXer;
      amount = PlayerPrefs.GetInt("giftAmount", 10) * giftXer;
    }

    public void UpdateGiftAmount(int level) {
      // level must be a key of the table (5 to 39), or the indexer throws KeyNotFoundException.
      // The base is saved before the multiplier is applied.
      amount = giftAmountByLevel[level];
      PlayerPrefs.SetInt("giftAmount", amount);
      amount *= giftXer;
    }

    public void UpgradeChance() {
      giftXer = 2;
      DataManager.instance.userData.giftXer = giftXer;
      DataManager.instance.SynchLocalProgress();
      amount *= giftXer;
    }

    /// <summary>
    /// CalculateGiftLevel runs on both paths, so the budget is charged even when the board turns
    /// out full. Without a delay, unlock levels 4 to 10 replace the level with unlockLevel - 3; for
    /// example, 6 gives 3.
    /// </summary>
    public void GenerateGift(bool withDelay = false) {
      if (withDelay && amount <= 0)
        return;
      level = CalculateGiftLevel();
      if (level > 0 || !withDelay) //if no delay, generate new gift everyTime
      {
        if (withDelay) {
          GameController.instance.packageGenerator.IsGiftReady = true;
          GameController.instance.packageGenerator.GiftLevel = level;
        }
        else {
          if (!GameController.instance.frameManager.IsFramesFull) {
            int levelForGift = DataManager.instance.userData.unlockLevel;
            if (levelForGift >= 4 && levelForGift <= 10)
              level = levelForGift - 3;
            GameController.instance.Market.StartGiftTimer();
            GameController.instance.ClosePopup(GameController.instance.Market);
            GameController.instance.packageGenerator.GenerateGift(true, level);
          }
          else {
            GameController.instance.ShowNotEnoughLand();
          }
        }
      }
    }

    /// <summary>
    /// It removes itself first, so each subscription produces one gift.
    /// </summary>
    private void GenerateGiftEvent() {
      EventManager.RemoveEvent("space_freed", GenerateGiftEvent);
      GameController.instance.packageGenerator.GenerateGift(false, level);
    }

    /// <summary>
    /// Example: if initialLevel is 1, currentLevel is 2. With amount 40, Range(7, 40) never returns
    /// 40; a roll of 35 gives floor(log2 35) = 5. That value is clamped up to currentLevel and then
    /// down to unlockLevelInShop, so the upper clamp wins. SaveAmount then charges 32. With amount
    /// 7 or less, the result is max(currentLevel, 2).
    /// </summary>
    private int CalculateGiftLevel() {
      var currentLevel = PackageGenerator.initialLevel + 1;

      var levelChance = Math.Max(currentLevel, 2);

      if (amount > 7) {
        var giftCalculationValue = UnityEngine.Random.Range(7, amount);
        levelChance = currentLevel;

        if (giftCalculationValue > 7) {
          levelChance = (int)Math.Log(giftCalculationValue, 2);
        }

        if (levelChance < currentLevel)
          levelChance = currentLevel;

        if (levelChance > DataManager.instance.unlockLevelInShop)
          levelChance = DataManager.instance.unlockLevelInShop;
      }

      SaveAmount(levelChance);

      return levelChance;
    }

    public void SaveAmount(int level) {
      // Level 5 costs 32; amount may drop below zero. Stored before the multiplier, as Init reads it.
      amount -= (int)Math.Pow(2, level);
      PlayerPrefs.SetInt("giftAmount", amount / giftXer);
    }
  }
}
