using I2.Loc;
using Manager;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Shows the coins earned while away; taking them adds them to the coins.
    /// </summary>
    public class WelcomeBackPopup : Popup
    {
        public Text amountText;

        private decimal _amount;

        public void Init(decimal amount)
        {
            _amount = amount;
            amountText.text = GameController.GetCoinsText(amount);
        }

        public override void CloseButtonOn()
        {
            DataManager.instance.userData.coinsCount += _amount;
            _amount = 0;
            GameController.instance.UpdateCoinsText();
            DataManager.instance.SynchLocalProgress();
            base.CloseButtonOn();
        }
    }
}
