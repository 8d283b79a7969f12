/*
 * Shows how many coins were doubled by formatting the amount into a localized message; Init sets
 * the text, and the button handlers open or close the popup through GameController.
 */
using I2.Loc;
using UnityEngine.UI;

namespace UI
{
	public class DoubledPopup : Popup {
		public Text contentText;

		public void Init (decimal amount) {
			contentText.text = string.Format (LocalizationManager.GetTranslation ("Sheet1/Doubled_description"), Manager.GameController.GetCoinsText (amount));
		}

		public void CloseButtonOn() {
			Manager.GameController.instance.ClosePopup (this);
		}

		public void OpenButtonOn() {
			Manager.GameController.instance.OpenPopup (this);
		}
	}
}
