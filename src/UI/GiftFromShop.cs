/*
 * Confirms a shop gift by inserting the given name into a localized success message; opening and
 * closing go through GameController.
 */
using I2.Loc;
using UnityEngine.UI;

namespace UI {
	public class GiftFromShop : Popup {
		public Text contentTxt;

		public void Init (string name) {
			contentTxt.text = string.Format (LocalizationManager.GetTermTranslation ("Sheet1/Success_description_2"), name);
		}

		public void CloseButtonOn() {
			Manager.GameController.instance.ClosePopup (this);
		}

		public void OpenButtonOn() {
			Manager.GameController.instance.OpenPopup (this);
		}
	}
}
