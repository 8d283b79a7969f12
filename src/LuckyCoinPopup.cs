/*
 * Lucky coin popup: GetX1 and GetX2 both just close it, and ActivateLuckyCoin reveals the coin
 * object.
 */
using Manager;
using UnityEngine;

public class LuckyCoinPopup : UI.Popup
{
    public GameObject CoinGameobject;

    public void GetX1()
    {
        CloseButtonOn();
    }

    public void GetX2()
    {
        CloseButtonOn();
    }

    public void ActivateLuckyCoin()
    {
        CoinGameobject.SetActive(true);
    }
}
