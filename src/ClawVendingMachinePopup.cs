/*
 * Runs a separate claw-machine scene on top of the current one as a popup. OpenButtonOn loads that
 * scene additively, switches to its music and registers the popup with GameController.
 * CloseButtonOn reverses each of these steps. It also destroys the temporary object and the
 * GameObject of every RectTransform added to ListOfRectTransforms.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClawVendingMachinePopup : Popup
{
    public bool IsOpen = false;

    public int Level { get; set; }
    public int FrameIndex { get; set; }

    public GameObject _tempGameObject;
    public List<RectTransform> ListOfRectTransforms;

    private void OnEnable()
    {
        // Subscribes on every enable; OnDisable removes the handler again.
        SceneManager.sceneLoaded += OnSceneLoaded;
        // The list starts empty on each enable, so a later close does not see objects registered
        // during an earlier opening.
        ListOfRectTransforms = new List<RectTransform>();
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void CloseButtonOn()
    {
        SceneManager.UnloadSceneAsync("ClawVendingMachine");
        Destroy(_tempGameObject);
        Manager.SoundManager.Instance.PlayGameMusic();
        Manager.GameController.instance.ClosePopup(this);
        IsOpen = false;

        foreach (var rectTransform in ListOfRectTransforms)
        {
            Destroy(rectTransform.gameObject);
        }
    }

    public void OpenButtonOn()
    {
        IsOpen = true;
        SceneManager.LoadSceneAsync("ClawVendingMachine", LoadSceneMode.Additive);
        Manager.SoundManager.Instance.PlayClawMusic();
        Manager.GameController.instance.OpenPopup(this);
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "ClawVendingMachine")
        {
        
        }
    }
}
