/*
 * Popup whose two button handlers ask GameController to open or close this same popup.
 */
using Manager;
using UnityEngine;

namespace UI
{
    public class Loading : Popup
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
