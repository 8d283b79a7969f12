/*
 * Opens and closes the no-ads popup through GameController's popup handling.
 */
namespace UI
{
    using Manager;
    using UnityEngine;

    public class NoAdsPopup : Popup
    {
        public void CloseButtonOn()
        {
            GameController.instance.ClosePopup(this);
        }

        public void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this);
        }
    }
}
