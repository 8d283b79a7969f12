/*
 * Renders one achievement row from the saved star, claimed and progress arrays at its index. Init
 * picks the cup, the lit stars, the reward, the target and the progress bar. RewardButton marks
 * the tier claimed, passes the reward to Buy, advances the star, re-renders and saves. Both
 * methods read the shared DataManager achievement data, so index must match the position used
 * there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AchievementItem : MonoBehaviour
    {
        public Image cup;
        public List<Image> stars;
        public Text nameTxt;
        public Text description;
        public Text priceTxt;
        public Button priceButton;
        public Image coinImage;
        public Slider progressSlider;
        public Text progressTxt;
        public RectTransform fillArea;
        public List<Sprite> cupSprites;
        public Sprite onSprite;
        public Sprite disabledBtn;
        public Sprite enabledBtn;
        public Color disabledBtnColor;
        public Color enabledBtnColor;
        public Text buttonText;

        private int index;
        private decimal price;
        private Achievements.AchievmentType type;

        public void Init(Achievements.AchievmentType type, int index)
        {
            this.type = type;
            this.index = index;

            nameTxt.text = type.name;
            var star = Manager.DataManager.instance.achievementData.starByAchievment[index];
            var isClaimed = Manager.DataManager.instance.achievementData.isClaimedByAchievment[index];
            // The cup uses the raw star count, and the first star entries get the lit sprite.
            cup.sprite = cupSprites[star];
            for (var i = 0; i < star; i++) stars[i].sprite = onSprite;

            priceButton.interactable = !isClaimed;
            priceButton.image.sprite = isClaimed ? disabledBtn : enabledBtn;
            coinImage.color = isClaimed ? disabledBtnColor : enabledBtnColor;
            buttonText.text = isClaimed ? I2.Loc.LocalizationManager.GetTranslation("Sheet1/Reward") : I2.Loc.LocalizationManager.GetTranslation("Sheet1/Claim");

            // Tier arrays hold three entries, so a star of 3 or more falls back to index 2; the
            // cup above was already chosen with the raw value.
            if (star >= 3) star = 2;
            // The reward scales with current income: coefficient 200 at tier 1 gives 200 times the
            // coins per second.
            price = Manager.GameController.instance.GetCoinsPerSecond() * type.coeficent[star];
            priceTxt.text = Manager.GameController.GetCoinsText(price);
            description.text = string.Format(type.description, type.targetCount[star]);
            progressSlider.maxValue = type.targetCount[star];
            progressSlider.value = Manager.DataManager.instance.achievementData.progressByAchievement[index];
            progressTxt.text = $"{progressSlider.value}/{progressSlider.maxValue}";
            // The fill graphic is hidden below 5% progress; for example, 1 of 35 is about 2.9%.
            if (progressSlider.value / progressSlider.maxValue < 0.05f) fillArea.gameObject.SetActive(false);
            else fillArea.gameObject.SetActive(true);
        }

        public void RewardButton()
        {
           
            SettingsPopup.TapTicios();
            Manager.AnalyticsTracker.Instance.TrackPopupButtonClick("Reward_button", GetType().Name, index);
            Manager.DataManager.instance.achievementData.isClaimedByAchievment[index] = true;
            Manager.DataManager.instance.Buy(-price);
            priceButton.interactable = false;
            priceButton.image.sprite = disabledBtn;
            Manager.DataManager.instance.achievementData.starByAchievment[index]++;
            // Re-rendering after the star increment shows the next tier. The claimed flag is still
            // true, so the button stays disabled and shows the reward label.
            Init(type, index);
            Manager.DataManager.instance.SaveAchievementToFile();
        }
    }
}
