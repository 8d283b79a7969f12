/*
 * Opens and closes the payment success popup through GameController; closing also hides the
 * loading indicator, such as the one OutOfEnergyPopup shows before buying.
 */
namespace UI
{
    using Manager;
    using UnityEngine;

    public class PaymentSuccessPopup : Popup
    {
        public void CloseButtonOn()
        {
            GameController.instance.ClosePopup(this);
            GameController.instance.HideLoading();
        }

        public void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this);
        }
    }

}
