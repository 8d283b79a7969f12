/*
 * Failure popup whose handlers only open or close it through GameController, hiding the inherited
 * ones.
 */
using Manager;

namespace UI
{
    public class PurchaseFaildPopup : Popup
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
