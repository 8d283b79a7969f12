/*
 * Popup for the auto fast-forward feature with two modes: Init(true) shows the buy and close
 * buttons plus the store price, and Init(false) shows only the free button. Both action buttons
 * end by closing the popup.
 */
using Manager;
using UnityEngine;
using UnityEngine.UI;

public class HoldTheFastFeaturePopup : UI.Popup
{
    public Button BuyButton;
    public Button FreeButton;
    public Button CloseButton;
    [Space]
    public Text PriceText;

    public void Init(bool buyBool = false)
    {
        BuyButton.gameObject.SetActive(buyBool);
        FreeButton.gameObject.SetActive(!buyBool);
        CloseButton.gameObject.SetActive(buyBool);

        if (buyBool)
        {
            PriceText.text = string.Format("$ {0}", GameController.instance.purchaser.GetProductPriceById(Purchaser.AUTO_FAST_FORWARD));
        }
    }

    public void BuyButtonOn()
    {
        GameController.instance.Shop.BuyAutoFastForward();
        CloseButtonOn();
    }

    public void FreeButtonOn()
    {
        CloseButtonOn();
    }
}
