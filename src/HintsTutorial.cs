using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Items;
using Manager;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a hand that points at a pair of equal-level gnomes to merge, else at an active chest, else
/// at the barrel.
/// </summary>
public class HintsTutorial : MonoBehaviour {
  public RectTransform HandRectTransform;
  public Gnome LevelUpGnome;
  
  [SerializeField]
  private Gnome[] _findGnomeList;
  [SerializeField]
  private List<Package> _chestList;

  [SerializeField]
  private List<Gnome> _mergeGnomeList;
  [SerializeField]
  private List<Gnome> _gnomesOnBoard;
  
  private Sequence _handAnimationSequance;

  private List<Package> _listOfAllChests;
  
  private void Awake() {
    // Created here so the first Kill in an animation method has a sequence to act on.
    _handAnimationSequance = DOTween.Sequence();
  }

  private void OnEnable() {
    CheckNextStep();
  }

  public void CheckNextStep() {
    // Only acts while active, so it cannot reactivate itself once hidden.
    if (gameObject.activeInHierarchy == false)
      return;
    
    // Hints are shown only while the tutorial index is below 6.
    if (GameController.instance.tutorialManager.index < 6) {
      gameObject.SetActive(true);
      FindTwoGnomes();
    }
    else {
      gameObject.SetActive(false);
    }
  }

  private void FindTwoGnomes() {
    //если запущено туториал добыть из бочки, не нужно включать подсказки
    if (GameController.instance.tutorialManager.gameObject.activeInHierarchy) {
      HandRectTransform.gameObject.SetActive(false);
      return;
    }
    
    HandRectTransform.gameObject.SetActive(true);

    //если мы только что открыли 6ю локацию, то туториал по добыче с бочки мог быть запущен
    //поэтому нам нужно его отключить если он был запущен, чтоб указывала всегда на пустую бочку
    if (GameController.instance.tutorialManager.tutorialHandBarel.gameObject.activeInHierarchy) {
      GameController.instance.tutorialManager.tutorialHandBarel.gameObject.SetActive(false);
    }
    
    if (_mergeGnomeList == null) {
      _mergeGnomeList = new List<Gnome>();
    }else {
      _mergeGnomeList.Clear();
    }
    
    MergeGnomesPairs();
    HandleSingleGnome();
  }

  private void HandleSingleGnome() {
    if (_mergeGnomeList.Count < 2) {
      GetAllActiveChests();
      if (_chestList.Count > 0) {
        // Points at the first active chest found in hierarchy order.
        HandRectTransform.anchoredPosition = GetPositionOnUI(_chestList[0].frame.transform);
        StaticAnimation(1f);
      }
      else {
        TapOnBottomBarel();
      }
    }
  }

  private void MergeGnomesPairs() {
    // Every ordered pair with matching levels is added, so each pair appears twice and groups of
    // three or more add many entries; only the first two are used.
    _findGnomeList = new Gnome[2];
    //берём все объекты гномов, если кол-во больше 1 - ищем по 2 объекта по уровню и добавляем в список
    _gnomesOnBoard = GameController.instance.GnomesOnBoard;
    
    if (_gnomesOnBoard.Count > 1) {
      //берём объекты гномов
      for (int i = 0; i < _gnomesOnBoard.Count; i++) {
        _findGnomeList[0] = _gnomesOnBoard[i];
        //берём каждый по oтделности объект гномов и сравниваем со всем обьектами гномов
        //если лвл 1 объекта == лвл 2 обьекта, добавляем их в список
        for (int j = 0; j < _gnomesOnBoard.Count; j++) {
          //если цикл дошёл до момента когда сравнивается первый и тот же объект, то просто игнорируем его
          _findGnomeList[1] = null;
          if (i != j) {
            if (_findGnomeList[0].level == _gnomesOnBoard[j].level) {
              _findGnomeList[1] = _gnomesOnBoard[j];
              
              _mergeGnomeList.Add(_findGnomeList[0]);
              _mergeGnomeList.Add(_findGnomeList[1]);
            }
          }
        }
      }
      
      if (_mergeGnomeList.Count > 0) {
        //определяем к какому объекту двигать руку
        if (_mergeGnomeList[0] == LevelUpGnome) {
          MergeGnomes(_mergeGnomeList[0].frame.transform, _mergeGnomeList[1].frame.transform);
        }
        else {
          MergeGnomes(_mergeGnomeList[1].frame.transform, _mergeGnomeList[0].frame.transform);
        }
      }
    }
  }

  private void GetAllActiveChests() {
    if (_listOfAllChests == null) {
      _listOfAllChests = new List<Package>();
    }
    else {
      _listOfAllChests.Clear();
    }
    
    // Replaces the list cleared above with a new one, and includes inactive children.
    _listOfAllChests = GameController.instance.frameManager.GetComponentsInChildren<Package>().ToList();
    
    if (_chestList == null) {
      _chestList = new List<Package>();
    }
    else {
      _chestList.Clear();
    }
    
    foreach (var chest in _listOfAllChests) {
      if (chest.gameObject.activeInHierarchy) {
        if (chest.type == Package.Types.Chest) {
          _chestList.Add(chest);
        }
      }
    }
  }

  private void TapOnBottomBarel() {
    // Positions relative to the barrel, then reparents; anchoredPosition is not preserved across
    // SetParent, so the result depends on the two parents' layouts.
    HandRectTransform.SetParent(GameController.instance.BarrelRectTransform);
    HandRectTransform.anchoredPosition = Vector2.zero;
    HandRectTransform.anchoredPosition += new Vector2(100f, 0f);   
    HandRectTransform.SetParent(gameObject.GetComponent<RectTransform>());
    StaticAnimation();
  }

  private void StaticAnimation(float startShowDelay = 0f) {
    // Kills the previous hand animation first so two looping tweens never drive the hand at once.
    _handAnimationSequance.Kill();
    _handAnimationSequance = DOTween.Sequence();
    
    HandRectTransform.localScale = Vector3.one;
    // Starts invisible and fades in, so a delayed start shows nothing until the delay passes.
    HandRectTransform.GetComponent<Image>().color = Color.clear;
    
    _handAnimationSequance.Insert(
      startShowDelay,
      HandRectTransform
        .DOScale(Vector3.one * 1.3f,  .5f)
        .SetEase(Ease.InOutQuad)
        .SetLoops(int.MaxValue, LoopType.Yoyo)
    );
    
    _handAnimationSequance.Insert(
      startShowDelay,
      HandRectTransform.GetComponent<Image>()
        .DOColor(Color.white, .5f)
        .SetEase(Ease.InOutQuad)
    );

    _handAnimationSequance.Play();
  }
  
  private void MergeGnomes(Transform fromTransform, Transform toTransform) {
    _handAnimationSequance.Kill();
    _handAnimationSequance = DOTween.Sequence();
    
    HandRectTransform.localScale = Vector3.one;
    HandRectTransform.GetComponent<Image>().color = Color.clear;

    HandRectTransform.anchoredPosition = GetPositionOnUI(fromTransform);
    
    // Waits 0.35 s so the fade-in is partly done before the hand starts sliding; each loop jumps
    // back to the first gnome.
    _handAnimationSequance.Insert(
      0.35f,
      HandRectTransform.DOAnchorPos(GetPositionOnUI(toTransform), 1f)
        .SetLoops(int.MaxValue)
    );
    
    _handAnimationSequance.Insert(
      0f,
      HandRectTransform.GetComponent<Image>()
        .DOColor(Color.white, .5f)
        .SetEase(Ease.InOutQuad)
    );
    
    _handAnimationSequance.Play();
  }

  private static Vector2 GetPositionOnUI(Transform targetTransform) {
    // Viewport coordinates run 0 to 1 and are scaled by canvas size, so this assumes the canvas
    // covers the whole camera view.
    Vector3 screenPos = GameController.instance.mainCamera.WorldToViewportPoint(targetTransform.position);
    Vector2 canvasSize = GameController.instance.uiCanvas.transform.GetComponent<RectTransform>().sizeDelta;
    
    var localCanvasPos = new Vector2(canvasSize.x/2, canvasSize.y/2);
    // Fixed pixel offsets place the fingertip rather than the image centre on the target.
    localCanvasPos += new Vector2(-75, 150);
    
    return new Vector2(
      (screenPos.x * canvasSize.x),
      (screenPos.y * canvasSize.y + 85f)
    ) - localCanvasPos;
  }
}
