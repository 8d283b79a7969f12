/*
 * Applies and revokes the perks bundled with a premium subscription on the stored user data. It
 * records each perk it grants by enum name in premiumItems, so unsubscribing removes only perks
 * that premium added and not ones bought separately. Both methods finish by saving progress to
 * Firebase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Manager
{
  public class PremiumMembershipController : MonoBehaviour
  {
    /// <summary>
    /// Public static multipliers, readable without an instance.
    /// </summary>
    public static float PremiumCoinXer = 1.5f;
    public static float PremiumOfflineCoinXer = 1.3f;

    public static PremiumMembershipController Instance;

    private void Start()
    {
      // Set in Start, not Awake, so Instance is null before the first Start, and the last instance
      // started wins.
      Instance = this;
    }

    private void Update()
    {
    }

    public void SubscribeToPremium()
    {
      var userData = DataManager.instance.userData;
      userData.IsPremiumMember = true;
      var shop = GameController.instance.Shop;
      
      // Grants at most one of ad removal or more mystery; more mystery is considered only when ads
      // are already blocked.
      if (!userData.blockAds)
      {
        shop.RemoveADSSuccess();
        userData.premiumItems.Add(PremiumItems.RemoveAds.ToString());
      }
      else if (!userData.HasMoreMystery)
      {
        shop.MoreChestsSuccess();
        userData.premiumItems.Add(PremiumItems.MoreMistery.ToString());
      }
      if (!userData.HasUnlimitedEnergy)
      {
        shop.UnlimitedEnergySuccess();
        userData.premiumItems.Add(PremiumItems.UnlimitedEnergy.ToString());
      }
      // Grants at most one barrel perk, the first missing in the order faster, then better barrel
      // 1 through 4, with the level passed as 2 to 5.
      if (!userData.HasFasterBarrel)
      {
        shop.TwoXBarrelSuccess();
        userData.premiumItems.Add(PremiumItems.FasterBarrel.ToString());
      }
      else if (!userData.HasBetterBarrel)
      {
        shop.BetterBarrelsSuccess(2);
        userData.premiumItems.Add(PremiumItems.BetterBarrel1.ToString());
      }
      else if (!userData.HasBetterBarrel_2)
      {
        shop.BetterBarrelsSuccess(3);
        userData.premiumItems.Add(PremiumItems.BetterBarrel2.ToString());
      }
      else if (!userData.HasBetterBarrel_3)
      {
        shop.BetterBarrelsSuccess(4);
        userData.premiumItems.Add(PremiumItems.BetterBarrel3.ToString());
      }
      else if (!userData.HasBetterBarrel_4)
      {
        shop.BetterBarrelsSuccess(5);
        userData.premiumItems.Add(PremiumItems.BetterBarrel4.ToString());
      }
      else if (!userData.HasMoreMystery)
      {
        // Example: with ads blocked and all barrels owned but no more mystery, the first chain
        // already added MoreMistery. If the flag is still unset, this check stops a second grant
        // and a duplicate entry.
        if (!userData.premiumItems.Contains(PremiumItems.MoreMistery.ToString()))
        {
          shop.MoreChestsSuccess();
          userData.premiumItems.Add(PremiumItems.MoreMistery.ToString());
        }
      }

      DataManager.instance.SaveProgressToFirebase();
    }

    public void UnsubscribeFromPremium()
    {
      var userData = DataManager.instance.userData;
      userData.IsPremiumMember = false;

      // Ads and unlimited energy are revoked independently whenever premium recorded them.
      if (userData.premiumItems.Contains(PremiumItems.RemoveAds.ToString()))
      {
        userData.blockAds = false;
        userData.premiumItems.Remove(PremiumItems.RemoveAds.ToString());
      }
      if (userData.premiumItems.Contains(PremiumItems.UnlimitedEnergy.ToString()))
      {
        userData.HasUnlimitedEnergy = false;
        userData.premiumItems.Remove(PremiumItems.UnlimitedEnergy.ToString());
      }
      // Only the first recorded barrel or mystery entry is revoked per call, following the same
      // order as the grant chain.
      if (userData.premiumItems.Contains(PremiumItems.FasterBarrel.ToString()))
      {
        // Resets the generator's static count to 10 and mirrors it into userData.
        PackageGenerator.progressCount = 10;

        userData.HasFasterBarrel = false;
        userData.progressCount = PackageGenerator.progressCount;
        userData.premiumItems.Remove(PremiumItems.FasterBarrel.ToString());
      }
      else if (userData.premiumItems.Contains(PremiumItems.BetterBarrel1.ToString()))
      {
        userData.HasBetterBarrel = false;
        GameController.instance.packageGenerator.DowngradeBarrel();
        userData.premiumItems.Remove(PremiumItems.BetterBarrel1.ToString());
      }
      else if (userData.premiumItems.Contains(PremiumItems.BetterBarrel2.ToString()))
      {
        userData.HasBetterBarrel_2 = false;
        GameController.instance.packageGenerator.DowngradeBarrel();
        userData.premiumItems.Remove(PremiumItems.BetterBarrel2.ToString());
      }
      else if (userData.premiumItems.Contains(PremiumItems.BetterBarrel3.ToString()))
      {
        userData.HasBetterBarrel_3 = false;
        GameController.instance.packageGenerator.DowngradeBarrel();
        userData.premiumItems.Remove(PremiumItems.BetterBarrel3.ToString());
      }
      else if (userData.premiumItems.Contains(PremiumItems.BetterBarrel4.ToString()))
      {
        userData.HasBetterBarrel_4 = false;
        GameController.instance.packageGenerator.DowngradeBarrel();
        userData.premiumItems.Remove(PremiumItems.BetterBarrel4.ToString());
      }
      else if (userData.premiumItems.Contains(PremiumItems.MoreMistery.ToString()))
      {
        userData.HasMoreMystery = false;
        DataManager.instance.userData.giftXer = 1;
        userData.premiumItems.Remove(PremiumItems.MoreMistery.ToString());
      }

      DataManager.instance.SaveProgressToFirebase();
    }

    /// <summary>
    /// Names are stored as strings through ToString, so renaming a member changes the values
    /// matched in saved premiumItems.
    /// </summary>
    private enum PremiumItems
    {
      RemoveAds,
      UnlimitedEnergy,
      FasterBarrel,
      BetterBarrel1,
      BetterBarrel2,
      BetterBarrel3,
      BetterBarrel4,
      MoreMistery
    }
  }
}
