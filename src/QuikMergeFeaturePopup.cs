/*
 * Shows the tap-to-merge offer in one of two modes. Init picks the mode by toggling the buy, free
 * and close buttons and, in buy mode, fills in the store price. Both action buttons end by closing
 * the popup.
 */
using Manager;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class QuikMergeFeaturePopup : Popup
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
        
        if (buyBool) PriceText.text = $"$ {GameController.instance.purchaser.GetProductPriceById(Purchaser.TAP_TO_MERGE)}";
    }

    public void BuyButtonOn()
    {
        GameController.instance.Shop.BuyTapToMerge();
        
        CloseButtonOn();
    }

    public void FreeButtonOn()
    {
        CloseButtonOn();
    }
}
