/*
 * Touching the coin turns on the lucky-coin popup's button and hides the coin.
 */
using DG.Tweening;
using Manager;
using UnityEngine;

public class LockyCoin : MonoBehaviour
{
    public GameObject CoinGameobject;
    
    void TouchDown()
    {

        GameController.instance.LuckyCoinPopup.OpenButtonOn();
        CoinGameobject.SetActive(false);
    }
}
