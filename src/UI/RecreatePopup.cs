/*
 * Popup whose own open and close handlers route through GameController, hiding the inherited
 * virtual ones.
 */
using Manager;
using UnityEngine;

namespace UI
{
    public class RecreatePopup : Popup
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
