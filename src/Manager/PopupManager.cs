/*
 * Keeps one persistent instance across scene loads and toggles popup and touch blocker objects. It
 * takes them from the mini-game controller in the scene named "mini" and from the main game
 * controller elsewhere.
 */
using UnityEngine;
using MiniGame;

namespace Manager
{
  public class PopupManager : MonoBehaviour
  {
    public GameObject PopupBlocker;

    private bool _popupAnimation;

    public static PopupManager Instance;
    public BoxCollider2D TouchBlocker;

    public bool PopupAnimation
    {
      get => _popupAnimation;
      // The blocker is looked up again on every set, so switching scenes picks up the right
      // object.
      set
      {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "mini") { PopupBlocker = MiniGameController.Instance.PopupBlocker; }
        else { PopupBlocker = GameController.instance.PopupBlocker; }
        _popupAnimation = value;
        if (value) PopupBlocker.SetActive(true);
        else PopupBlocker.SetActive(false);
      }
    }

    public void BlockTouches()
    {
      // Resolved only on the first call and then cached; UnblockTouches does nothing until this
      // has run once.
      if (TouchBlocker == null)
      {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "mini") { TouchBlocker = MiniGameController.Instance.TouchBlocker; }
        else { TouchBlocker = GameController.instance.touchBlocker; }
      }
      TouchBlocker.gameObject.SetActive(true);
    }
    public void UnblockTouches()
    {
      if (TouchBlocker != null) { TouchBlocker.gameObject.SetActive(false); }
    }

    private void Awake()
    {
      // A later copy destroys itself, so Instance stays the first one created.
      if (Instance == null)
      {
        Instance = this;
        DontDestroyOnLoad(gameObject);
      }
      else
      {
        Destroy(gameObject);
      }
    }

    private void Update()
    {
    }
  }
}
