/*
 * A popup with no content logic that opens and closes itself through GameController.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ErrorPopup : Popup
    {
        public void CloseButtonOn()
        {
            Manager.GameController.instance.ClosePopup(this);
        }

        public void OpenButtonOn()
        {
            Manager.GameController.instance.OpenPopup(this);
        }
    }
}
