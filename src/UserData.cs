/*
 * Holds one player's saved game state as public fields: coins, levels, tutorial flags, per-frame
 * maps, mini-game progress and purchased-pack flags. The parameterless constructor sets starting
 * defaults and empty collections. The snapshot constructor chains to it, then overwrites each
 * field from a Firebase database snapshot, reading scalars from raw JSON text and maps or lists by
 * deserializing the child's value. The pack methods turn the purchase flags into a product-id map,
 * a payer check, and a price total that asks the game controller's purchaser for each product not
 * yet owned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing.MiniJSON;
 
[System.Serializable]
public class UserData 
{
    /// <summary>
    /// Loaded as raw JSON text, so a saved string value keeps its surrounding quotes here.
    /// </summary>
    public string saveTime;
    /// <summary>
    /// Read back by stripping quote characters before parsing, so the stored value can be a quoted
    /// number string.
    /// </summary>
    public decimal coinsCount;
    public int unlockLevel;
    public int XP;
    public int level = 1;
    public string giftTime;
    public int giftXer;
    public int giftLeftTime;
    public int platformIndex;
    public int initialLevel;
    public int progressCount;
    public int tutorialIndex;

    public int coinXer;
    public int doubleCoinTime;
 
    public bool shopTutorialShown;
    public bool gnomeUpgradeTutorialShown;

    public int starterPackTime;
    public int limitedOfferPackTime;

    public decimal starterPackCoinsCount;
    public bool starterPackShown;
    public bool limitedOfferPackShown;

    public List<string> premiumItems;
    /// <summary>
    /// Keys are strings because these maps are rebuilt from JSON objects, whose keys are always
    /// strings.
    /// </summary>
    public Dictionary<string, int> gnomesInFrames;
    public Dictionary<string, int> chestsInFrames;
    public Dictionary<string, bool> isGiftsInFrames;
    public List<GiftData> giftsInFrames;
    /// <summary>
    /// Costs stay as text exactly as read; nothing here parses them into numbers.
    /// </summary>
    public Dictionary<string, string> shopGnomeCosts;
    public Dictionary<string, int> gnomeUpgradeByLevel;
    public Dictionary<string, bool> gnomeUpgradedByFreeButton;
    public Dictionary<string, decimal> gnomeGainAmountByLevel;
    #region Mini Game
    public int MiniGameLivesCount;
    public int MiniGameLivesTimeCounter;
    public long MiniGameLivesSaveTime;
    public int MiniGameLevel;
    public Dictionary<string, int> MiniGameStarsByLevel;
    #endregion

    public int freeTapToMergeCount;
    public int freeFastForwardCount;
    public int sessionCount;
    public int sessionCountAfterShopActivation;
    public bool isFreeTapToMergeUnlocked;
    public bool isFreeFastForwardUnlocked;

    // IAP
    [Header("IAP")]
    public bool blockAds;
    public bool HasGetAllItem;
    public bool HasPermanent2x;
    public bool HasBetterBarrel;
    public bool HasBetterBarrel_2;
    public bool HasBetterBarrel_3;
    public bool HasBetterBarrel_4;
    public bool HasFasterBarrel;
    public bool HasMoreMystery;
    public bool HasUnlimitedEnergy;
    public bool HasTapToMerge;
    public bool HasAutoFastForward;
    public bool IsPremiumMember;
 
    /// <summary>
    /// Starting values for a new player. Every collection is created here, so each one is non-null
    /// even when the snapshot constructor finds no child for it.
    /// </summary>
    public UserData()
    {
        gnomesInFrames = new Dictionary<string , int>();
        chestsInFrames = new Dictionary<string , int>();
        isGiftsInFrames = new Dictionary<string, bool>();
        giftsInFrames = new List<GiftData>();

        premiumItems = new List<string>();

        shopGnomeCosts = new Dictionary<string, string>();

        gnomeUpgradeByLevel = new Dictionary<string, int>();

        gnomeUpgradedByFreeButton = new Dictionary<string, bool>();

        gnomeGainAmountByLevel = new Dictionary<string, decimal>();


        starterPackTime = 0;
        limitedOfferPackTime = 0;

        initialLevel = 1;
        coinXer = 1;
        giftXer = 1;
        progressCount = 10;

        MiniGameLivesCount = 3;
        MiniGameLevel = 1;
        MiniGameStarsByLevel = new Dictionary<string, int>();

        sessionCount = 1;
        sessionCountAfterShopActivation = 1;
    }

    /// <summary>
    /// Chains to the default constructor, then overwrites fields from the snapshot. Every TryParse
    /// writes its out field even when it fails, so a value that doesn't parse sets the field to 0
    /// or false, not to the default above. For example, a record whose coinXer doesn't parse loads
    /// coinXer as 0, not 1.
    /// </summary>
    public UserData(Firebase.Database.DataSnapshot data):this()
    {
        saveTime = data.Child("saveTime").GetRawJsonValue();
        // Decimal parsing rejects quote characters, so they are trimmed first. Example: raw text
        // "1500" with its quotes becomes 1500 after the trim.
        decimal.TryParse(data.Child("coinsCount").GetRawJsonValue().Trim(new char[] { '"' }), out coinsCount);
        int.TryParse(data.Child("unlockLevel").GetRawJsonValue(), out unlockLevel);
        int.TryParse(data.Child("XP").GetRawJsonValue(), out XP);
        int.TryParse(data.Child("level").GetRawJsonValue(), out level);

        giftTime = data.Child("giftTime").GetRawJsonValue();
        int.TryParse(data.Child("giftXer").GetRawJsonValue(), out giftXer);
        int.TryParse(data.Child("giftLeftTime").GetRawJsonValue(), out giftLeftTime);
        int.TryParse(data.Child("platformIndex").GetRawJsonValue(), out platformIndex);
        int.TryParse(data.Child("initialLevel").GetRawJsonValue(), out initialLevel);
        int.TryParse(data.Child("coinXer").GetRawJsonValue(), out coinXer);
        int.TryParse(data.Child("progressCount").GetRawJsonValue(), out progressCount);
        int.TryParse(data.Child("tutorialIndex").GetRawJsonValue(), out tutorialIndex);

        int.TryParse(data.Child("doubleCoinTime").GetRawJsonValue(), out doubleCoinTime);
        
        int.TryParse(data.Child("starterPackTime").GetRawJsonValue(), out starterPackTime);
        int.TryParse(data.Child("limitedOfferPackTime").GetRawJsonValue(), out limitedOfferPackTime);

        int.TryParse(data.Child("freeTapToMergeCount").GetRawJsonValue(), out freeTapToMergeCount);
        int.TryParse(data.Child("freeFastForwardCount").GetRawJsonValue(), out freeFastForwardCount);
        int.TryParse(data.Child("sessionCount").GetRawJsonValue(), out sessionCount);
        // bool.TryParse accepts true or false in any letter case, which covers JSON's lowercase
        // literals; any other text reads as false.
        bool.TryParse(data.Child("IsPremiumMember").GetRawJsonValue(), out IsPremiumMember);
        int.TryParse(data.Child("sessionCountAfterShopActivation").GetRawJsonValue(), out sessionCountAfterShopActivation);
        bool.TryParse(data.Child("isFreeTapToMergeUnlocked").GetRawJsonValue(), out isFreeTapToMergeUnlocked);
        bool.TryParse(data.Child("isFreeFastForwardUnlocked").GetRawJsonValue(), out isFreeFastForwardUnlocked);

        // Same quote stripping as coinsCount. A record older than this field has none and reads 0.
        decimal.TryParse(data.Child("starterPackCoinsCount").GetRawJsonValue()?.Trim(new char[] { '"' }), out starterPackCoinsCount);

        bool.TryParse(data.Child("HasGetAllItem").GetRawJsonValue(), out HasGetAllItem);
        bool.TryParse(data.Child("HasBetterBarrel").GetRawJsonValue(), out HasBetterBarrel);
        bool.TryParse(data.Child("HasBetterBarrel_2").GetRawJsonValue(), out HasBetterBarrel_2);
        bool.TryParse(data.Child("HasBetterBarrel_3").GetRawJsonValue(), out HasBetterBarrel_3);
        bool.TryParse(data.Child("HasBetterBarrel_4").GetRawJsonValue(), out HasBetterBarrel_4);
        bool.TryParse(data.Child("HasFasterBarrel").GetRawJsonValue(), out HasFasterBarrel);
        bool.TryParse(data.Child("HasMoreMystery").GetRawJsonValue(), out HasMoreMystery);
        bool.TryParse(data.Child("HasUnlimitedEnergy").GetRawJsonValue(), out HasUnlimitedEnergy);
        bool.TryParse(data.Child("HasPermanent2x").GetRawJsonValue(), out HasPermanent2x);
        bool.TryParse(data.Child("HasTapToMerge").GetRawJsonValue(), out HasTapToMerge);
        bool.TryParse(data.Child("HasAutoFastForward").GetRawJsonValue(), out HasAutoFastForward);

        bool.TryParse(data.Child("shopTutorialShown").GetRawJsonValue(), out shopTutorialShown);
        bool.TryParse(data.Child("gnomeUpgradeTutorialShown").GetRawJsonValue(), out gnomeUpgradeTutorialShown);

        bool.TryParse(data.Child("starterPackShown").GetRawJsonValue(), out starterPackShown);
        bool.TryParse(data.Child("limitedOfferPackShown").GetRawJsonValue(), out limitedOfferPackShown);

        bool.TryParse(data.Child("blockAds").GetRawJsonValue(), out blockAds);

        // Each map block runs only when the child exists; otherwise the empty map from the default
        // constructor stays. The child's value text goes through MiniJSON, and if the result isn't
        // a JSON object, the freshly created map is left empty.
        if (data.Child("gnomesInFrames").Exists)
        {
            var jsonData = data.Child("gnomesInFrames").Value.ToString();
            Dictionary<string, object> dict = Json.Deserialize(jsonData) as Dictionary<string, object>;
            gnomesInFrames = new Dictionary<string, int>();
            if (dict != null)
            {
                foreach (var pair in dict)
                {
                    // int.Parse throws on a value that isn't an integer, and nothing here catches
                    // it, so the exception leaves the constructor.
                    gnomesInFrames.Add(pair.Key, int.Parse(pair.Value.ToString()));
                }
            }
        }

        //gnomeUpgradeByLevel
        if (data.Child("gnomeUpgradeByLevel").Exists)
        {
            var jsonData = data.Child("gnomeUpgradeByLevel").Value.ToString();
            Dictionary<string, object> dict = Json.Deserialize(jsonData) as Dictionary<string, object>;
            gnomeUpgradeByLevel = new Dictionary<string, int>();
            if (dict != null)
            {
                foreach (var pair in dict)
                {
                    gnomeUpgradeByLevel.Add(pair.Key, int.Parse(pair.Value.ToString()));
                }
            }
        }

        //gnomeUpgradedByFreeButton
        if (data.Child("gnomeUpgradedByFreeButton").Exists)
        {
            var jsonData = data.Child("gnomeUpgradedByFreeButton").Value.ToString();
            Dictionary<string, object> dict = Json.Deserialize(jsonData) as Dictionary<string, object>;
            gnomeUpgradedByFreeButton = new Dictionary<string, bool>();
            if (dict != null)
            {
                foreach (var pair in dict)
                {
                    // MiniJSON turns a JSON true into a boxed bool, whose ToString gives True,
                    // which bool.Parse reads back as true.
                    gnomeUpgradedByFreeButton.Add(pair.Key, bool.Parse(pair.Value.ToString()));
                }
            }
        }

        //gnomeGainAmountByLevel
        if (data.Child("gnomeGainAmountByLevel").Exists)
        {
            var jsonData = data.Child("gnomeGainAmountByLevel").Value.ToString();
            Dictionary<string, object> dict = Json.Deserialize(jsonData) as Dictionary<string, object>;
            gnomeGainAmountByLevel = new Dictionary<string, decimal>();
            if (dict != null)
            {
                foreach (var pair in dict)
                {
                    // Quotes are trimmed before decimal.Parse, so a value stored as a quoted
                    // string such as "12.5" parses the same as the bare number 12.5.
                    gnomeGainAmountByLevel.Add(pair.Key, decimal.Parse(pair.Value.ToString().Trim(new char[] { '"'})));
                }
            }
        }

        if (data.Child("chestsInFrames").Exists)
        {
            var jsonData = data.Child("chestsInFrames").Value.ToString();
            Dictionary<string, object> dict = Json.Deserialize(jsonData) as Dictionary<string, object>;
            chestsInFrames = new Dictionary<string, int>();
            if (dict != null)
            {
                foreach (var pair in dict)
                {
                    chestsInFrames.Add(pair.Key, int.Parse(pair.Value.ToString()));
                }
            }
        }

        if (data.Child("isGiftsInFrames").Exists)
        {
            var jsonData = data.Child("isGiftsInFrames").Value.ToString();
            Dictionary<string, object> dict = Json.Deserialize(jsonData) as Dictionary<string, object>;
            isGiftsInFrames = new Dictionary<string, bool>();
            if (dict != null)
            {
                foreach (var pair in dict)
                {
                    isGiftsInFrames.Add(pair.Key, bool.Parse(pair.Value.ToString()));
                }
            }
        }

        // Each gift is saved as its own JSON object text in a list. Unlike the maps above, a failure
        // while reading this list is logged and the gifts read so far are kept.
        if (data.Child("giftsInFrames").Exists)
        {
            giftsInFrames = new List<GiftData>();
            try
            {
                var itemList = Json.Deserialize(data.Child("giftsInFrames").Value.ToString()) as List<object>;
                if (itemList != null)
                {
                    foreach (var item in itemList)
                    {
                        // Each list element is passed to JsonUtility as text, which fills GiftData
                        // fields by matching their names.
                        giftsInFrames.Add(JsonUtility.FromJson<GiftData>(item.ToString()));
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            Debug.Log("gifts in frames = " + giftsInFrames);
        }

        if (data.Child("premiumItems").Exists)
        {

            premiumItems = new List<string>();
            // Any exception here is dropped without logging, leaving premiumItems empty or holding
            // whatever items were added before the failure.
            try
            {
                var itemList = JsonUtility.FromJson<List<object>>(data.Child("premiumItems").Value.ToString());
                if (itemList != null)
                {
                    foreach (var item in itemList)
                    {
                        premiumItems.Add(item.ToString());
                    }
                }
            }
            catch
            {

            }
            Debug.Log("premium items = " + premiumItems);
        }



        if (data.Child("shopGnomeCosts").Exists)
        {
            var jsonData = data.Child("shopGnomeCosts").Value.ToString();
            Dictionary<string, object> dict = Json.Deserialize(jsonData) as Dictionary<string, object>;
            shopGnomeCosts = new Dictionary<string, string>();
            if (dict != null)
            {
                foreach (var pair in dict)
                {
                    // Values are kept through ToString, so a JSON number is stored as its text:
                    // 250 becomes "250".
                    shopGnomeCosts.Add(pair.Key, pair.Value.ToString());
                }
            }
        }

        // Mini-game values follow the same TryParse rule, so a record whose MiniGameLivesCount
        // doesn't parse loads 0 lives, not the default 3.
        int.TryParse(data.Child("MiniGameLivesCount").GetRawJsonValue(), out MiniGameLivesCount);
        int.TryParse(data.Child("MiniGameLivesTimeCounter").GetRawJsonValue(), out MiniGameLivesTimeCounter);
        // Read as a long, so values beyond the int range still parse.
        long.TryParse(data.Child("MiniGameLivesSaveTime").GetRawJsonValue(), out MiniGameLivesSaveTime);
        int.TryParse(data.Child("MiniGameLevel").GetRawJsonValue(), out MiniGameLevel);
        if (data.Child("MiniGameStarsByLevel").Exists)
        {
            var jsonData = data.Child("MiniGameStarsByLevel").Value.ToString();
            Dictionary<string, object> dict = Json.Deserialize(jsonData) as Dictionary<string, object>;
            MiniGameStarsByLevel = new Dictionary<string, int>();
            if (dict != null)
            {
                foreach (var pair in dict)
                {
                    MiniGameStarsByLevel.Add(pair.Key, int.Parse(pair.Value.ToString()));
                }
            }
        }

        bool.TryParse(data.Child("HasUnlimitedEnergy").GetRawJsonValue(), out HasUnlimitedEnergy);
    }

    /// <summary>
    /// True when any flag in GetAvailablePacks is set; for example, blockAds alone makes it true.
    /// HasGetAllItem and IsPremiumMember are not in that map, so either one alone leaves this
    /// false.
    /// </summary>
    public bool IsUserPayer()
    {
        return GetAvailablePacks().Values.Any(pack => {

            bool t = true;

            return pack == t;
        });
    }

    /// <summary>
    /// Maps each of eleven product ids from Manager.Purchaser to its owned flag, with REMOVE_ADS
    /// mapped to blockAds. A new dictionary is built on each call, so editing it doesn't change
    /// these fields.
    /// </summary>
    public Dictionary<string, bool> GetAvailablePacks()
    {
        return new Dictionary<string, bool>()
        {
            {Manager.Purchaser.BETTER_BARREL, HasBetterBarrel},
            {Manager.Purchaser.BETTER_BARREL_2,  HasBetterBarrel_2},
            {Manager.Purchaser.BETTER_BARREL_3,  HasBetterBarrel_3},
            {Manager.Purchaser.BETTER_BARREL_4,  HasBetterBarrel_4},
            {Manager.Purchaser.FASTER_BARREL,  HasFasterBarrel},
            {Manager.Purchaser.MORE_MYSTERY,  HasMoreMystery},
            {Manager.Purchaser.UNLIMITED_ENERGY,  HasUnlimitedEnergy},
            {Manager.Purchaser.PERMANENT_2X,  HasPermanent2x},
            {Manager.Purchaser.REMOVE_ADS,  blockAds},
            {Manager.Purchaser.TAP_TO_MERGE,  HasTapToMerge},
            {Manager.Purchaser.AUTO_FAST_FORWARD,  HasAutoFastForward}
        };
    }

    /// <summary>
    /// Adds up the values from GetAvailablePacksPrice, where owned packs count as 0. With only two
    /// unowned packs priced 1.99 and 4.99, the result is 6.98; with every pack owned, it is 0.
    /// </summary>
    public decimal AvailablePacksPrice()
    {
        decimal price = 0;

        var packs = GetAvailablePacksPrice().Values.ToList();

        foreach (var pack in packs)
        {
            price += pack;
        }

        return price;
    }

    /// <summary>
    /// Uses the same keys as GetAvailablePacks. The conditional calls the purchaser only for
    /// unowned packs, so Manager.GameController.instance and its purchaser must exist whenever any
    /// pack is unowned, but are never touched when all are owned.
    /// </summary>
    public Dictionary<string, decimal> GetAvailablePacksPrice()
    {
        return new Dictionary<string, decimal>()
        {
            {Manager.Purchaser.BETTER_BARREL, HasBetterBarrel ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.BETTER_BARREL)},
            {Manager.Purchaser.BETTER_BARREL_2,  HasBetterBarrel_2 ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.BETTER_BARREL_2)},
            {Manager.Purchaser.BETTER_BARREL_3,  HasBetterBarrel_3 ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.BETTER_BARREL_3)},
            {Manager.Purchaser.BETTER_BARREL_4,  HasBetterBarrel_4 ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.BETTER_BARREL_4)},
            {Manager.Purchaser.FASTER_BARREL,  HasFasterBarrel ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.FASTER_BARREL)},
            {Manager.Purchaser.MORE_MYSTERY,  HasMoreMystery ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.MORE_MYSTERY)},
            {Manager.Purchaser.UNLIMITED_ENERGY,  HasUnlimitedEnergy ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.UNLIMITED_ENERGY)},
            {Manager.Purchaser.PERMANENT_2X,  HasPermanent2x ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.PERMANENT_2X)},
            {Manager.Purchaser.REMOVE_ADS,  blockAds ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.REMOVE_ADS)},
            {Manager.Purchaser.TAP_TO_MERGE,  HasTapToMerge ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.TAP_TO_MERGE)},
            {Manager.Purchaser.AUTO_FAST_FORWARD,  HasAutoFastForward ? 0: Manager.GameController.instance.purchaser.GetProductPriceById(Manager.Purchaser.AUTO_FAST_FORWARD)}
        };
    }
}
