/*
 * Opens and closes the not-enough-land popup through GameController, calling
 * SettingsPopup.TapTicios on close.
 */
namespace UI
{
    using Manager;
    using UnityEngine;

    public class NotEnoughLandPopup : Popup
    {
        public void CloseButtonOn()
        { 
            SettingsPopup.TapTicios();
            GameController.instance.ClosePopup(this);
        }

        public void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this);
        }
    }
}
