/*
 * Holds one constant achievement ID string that other code can reference.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GPGSIds
{
	/// <summary>
	/// Being const, its value is compiled into each caller.
	/// </summary>
	public const string achievement_welcome = "ACHIEVEMENT_ID_PLACEHOLDER";
}
