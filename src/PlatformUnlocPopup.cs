/*
 * Shows the player's progress toward the next platform milestones and pays rewards when the popup
 * closes. Init runs on every enable, turns the current level into milestone labels, and fills each
 * slider by how far the level has moved between two neighbouring labels. Show unlocks the close
 * button after 1.5 seconds. Closing disables the button again, captures the level and a coin rate,
 * and adds a hide handler that pays coins or doubles coin production when the level equals a
 * milestone. Coin rewards appear on a panel and are credited four seconds later.
 */
using DG.Tweening;
using Manager;
using MiniGame;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class PlatformUnlocPopup : Popup
{
    /// <summary>
    /// Slider i spans the gap from label i to label i + 1, so this array must be shorter than
    /// LevelsTextList.
    /// </summary>
    public Slider[] ProgressSliders;
    public Text[] LevelsTextList;
    [Space]
    public Text CurrentLevelText;
    public Button CloseButton;

    [Header("Reward panel")]
    public GameObject CoinRewardPanelGameObject;
    public Text RewartCoinText;
    public RectTransform WindZoneParentRectTransform;
    public RectTransform CoinImageRectTransform;
    public RectTransform WindZoneRectTransform;
    void OnEnable()
    {
        Init();
        
    }

    public void Init()
    {


        float currentLevel = DataManager.instance.userData.level;

        // The label shows the real level; currentLevel is then overwritten with the start of its
        // band.
        CurrentLevelText.text = currentLevel.ToString();

        // Levels below 8 use the fixed labels 1, 3, 5, 7. Later levels start bands at 8, 17, 26 or
        // 35, and from 44 on the level itself becomes the first label.
        if(currentLevel < 8)
        {
            LevelsTextList[0].text = "1";
            LevelsTextList[1].text = "3";
            LevelsTextList[2].text = "5";
            LevelsTextList[3].text = "7";
            currentLevel = 1;
        }
        else
        {
            if(currentLevel < 17)
            {
                currentLevel = 8;
            }
            else if(currentLevel < 26)
            {
                currentLevel = 17;
            }
            else if(currentLevel < 35)
            {
                currentLevel = 26;
            }
            else if(currentLevel < 44)
            {
                currentLevel = 35;
            }

            // The second label adds 2 to the first and each later one adds 3, so a band starting
            // at 8 reads 8, 10, 13, 16.
            LevelsTextList[0].text = currentLevel.ToString();
            for(int i = 0 ; i < LevelsTextList.Length; i ++)
            {
                if(i != 0)
                {
                    if(i == 1)
                    {
                        LevelsTextList[i].text = ((int.Parse(LevelsTextList[i-1].text)) + 2  ).ToString();
                    }
                    else
                    {
                        LevelsTextList[i].text = ((int.Parse(LevelsTextList[i-1].text)) + 3  ).ToString();
                    }
                }
               
            }
        }
      
        // The labels are parsed back so that the sliders and the close rewards use the same
        // milestones that are shown.
        int[] levelsArr = new int[LevelsTextList.Length];
        for (int i = 0; i < levelsArr.Length; i++)
        {
            levelsArr[i] = int.Parse(LevelsTextList[i].text);
        }


        int level = DataManager.instance.userData.level;

        for (int i = 0; i < ProgressSliders.Length; i++)
        {
            // Gives the fraction of the gap covered, clamped to 0..1. Level 12 with labels 8, 10,
            // 13, 16 gives 2 clamped to 1, then 2/3, then -1/3 clamped to 0.
            ProgressSliders[i].value = Mathf.Clamp((float)(level - levelsArr[i]) / (levelsArr[i + 1] - levelsArr[i]), 0, 1);
        }
    }

    public override void Show()
    {
        base.Show();
        // The close button becomes interactable only 1.5 seconds after the popup shows.
        Sequence seq = DOTween.Sequence();
        seq.InsertCallback(1.5f, () =>
        {
            CloseButton.interactable = true;
        });
        seq.Play();
    }

    public override void CloseButtonOn()
    {
        
        base.CloseButtonOn();
        CloseButton.interactable = false;
        // The level and coin rate are captured now, while the labels are read later in the hide
        // handler, after the popup has hidden.
        int unlockPlatformLevel = DataManager.instance.userData.level;
        // The base amount is coins per second times both multipliers; the rewards below scale it
        // by 30, 80 or 110.
        decimal rewardCoins = GameController.instance.GetCoinsPerSecond() * GameController.instance.coinXer * DataManager.instance.userData.coinXer;
        onHide += () =>
        {
            int secondMilestone = int.Parse(LevelsTextList[1].text);
            int thirdMilestone = int.Parse(LevelsTextList[2].text);
            int fourthMilestone = int.Parse(LevelsTextList[3].text);

            // Levels 3, 5 and 7 match the fixed first band; later bands compare against the labels
            // instead.
            switch (unlockPlatformLevel)
            {
                case 3:
                    RewardCoin(rewardCoins * 30);
                    break;
                case 5:
                    RewardCoin(rewardCoins * 80);
                    break;
                case 7:
                    RewardDoubleCoinProduction();
                    break;
                default:
                    break;
            }
          
            // A band's first label earns nothing here. With labels 8, 10, 13, 16, level 10 pays 80
            // times the base, 13 pays 110 times, and 16 doubles coin production.
            if(unlockPlatformLevel > 8)
            {
                if(unlockPlatformLevel == secondMilestone)
                {
                    RewardCoin(rewardCoins * 80);
                }
                else if(unlockPlatformLevel == thirdMilestone)
                {
                    RewardCoin(rewardCoins * 110);
                }
                else if(unlockPlatformLevel == fourthMilestone)
                {
                    RewardDoubleCoinProduction();
                }
            }

        };
    }

    public void RewardDoubleCoinProduction()
    {
        GameController.instance.doubleCoinProduction.VideoWatched();
    }

    public void RewardCoin(decimal count)
    {
        // The text shows only the whole part, so 1234.9 reads +1234, while the full decimal amount
        // is credited later.
        RewartCoinText.text = "+" + ((int)count).ToString();
        // SetParent keeps world position. Parenting to the coin image, zeroing the anchored
        // position and parenting back leaves the wind zone at the coin's position under its usual
        // parent.
        WindZoneRectTransform.transform.SetParent(CoinImageRectTransform.transform);
        WindZoneRectTransform.anchoredPosition = Vector2.zero;
        WindZoneRectTransform.transform.SetParent(WindZoneParentRectTransform.transform);
        // Placing the panel just after this popup makes it draw on top of the popup.
        CoinRewardPanelGameObject.transform.SetSiblingIndex(this.transform.GetSiblingIndex() + 1);
        CoinRewardPanelGameObject.SetActive(true);
        Sequence mySequence = DOTween.Sequence();
        // Coins are credited only when the panel hides four seconds later.
        mySequence.InsertCallback(4f, () =>
        {
            CoinRewardPanelGameObject.SetActive(false);
            DataManager.instance.userData.coinsCount += count;
        });
        mySequence.Play();
    }
}
