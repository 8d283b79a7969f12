/*
 * An empty Popup subclass whose behaviour comes entirely from Popup.
 */
using UnityEngine;
using UI;

public class CommingSoonMiniGamePopup : Popup
{
	
}
