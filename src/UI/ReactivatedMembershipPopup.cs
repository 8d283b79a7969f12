/*
 * Popup whose open and close overrides just call the base; the reactivate button only closes it
 * through GameController.
 */
using Manager;
using UnityEngine;

namespace UI
{
    public class ReactivatedMembershipPopup : Popup
    {
        public override void OpenButtonOn()
        {
            base.OpenButtonOn();
        }

        public override void CloseButtonOn()
        {
            base.CloseButtonOn();
        }
        
        public void ReactivateButtonOn()
        {
            CloseButtonOn();
        }
    }
}
