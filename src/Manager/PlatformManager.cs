/*
 * Lays out the current and next platform sprites, the background and the frame container around
 * the camera according to the stored level, and keeps a UI progress element pinned above the
 * current platform. Init must run first: it caches the camera and frame manager and switches on
 * the per-frame progress update. A level-up runs as a chain. LevelUp stores the next platform
 * index and blocks input, and InvokeLevelUp computes deltaY and prepares frames. HidePlatform then
 * fades and swaps the two platforms, and MoveCameraToNextPlatform tweens everything up by deltaY
 * before releasing input and firing the finish event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Manager
{
  public class PlatformManager : MonoBehaviour
  {
    private float transitionTime = 1f;
    public GameObject bg;
    public GameObject bgTop;
    public SpriteRenderer bgBottomOne;
    private float bgDeltaY = 8.08f;
    public SpriteRenderer currentPlatform;
    /// <summary>
    /// Base vertical gap between the current and next platform; wherever it is used it is scaled by
    /// camera zoom.
    /// </summary>
    private float deltaPlatform = 19.5f;
    /// <summary>
    /// Relative Y distance for the second rise tween, recomputed on every level-up in
    /// InvokeLevelUp.
    /// </summary>
    public float deltaY;
    private Camera mainCamera;
    public SpriteRenderer nextPlatform;
    public List<Sprite> platformSprites;
    /// <summary>
    /// Index into platformSprites for the current platform, mirrored into userData.platformIndex.
    /// </summary>
    private int platformIndex;
    private bool _isInited;
    private FrameManager frameManager;
    /// <summary>
    /// Last platform Y used to place the progress element; it starts at 0, and every level's
    /// platform Y is at most -0.5525, so the first placement after Init always runs.
    /// </summary>
    private float platformOldY;
    public RectTransform progress;

    public float TransitionTime
    {
      get { return transitionTime; }
      set { transitionTime = value; }
    }

    public void Init()
    {
      _isInited = true;
      mainCamera = GameController.instance.mainCamera;
      frameManager = GameController.instance.frameManager;
      platformIndex = DataManager.instance.userData.platformIndex;
      SetPlatform();

      // Level 2 places the background relative to the next platform; from level 3 on, the top
      // background is hidden.
      if (DataManager.instance.userData.level > 1)
      {
        if (DataManager.instance.userData.level == 2)
          bg.transform.position = new Vector3(0,
            -nextPlatform.transform.position.y / bg.transform.localScale.y, 0);
        else
          bgTop.SetActive(false);

        // The gap follows camera zoom: with orthographicSize 6 and cameraStartSize 5, 19.5 * 6 / 5
        // = 23.4 units below the current platform.
        var nextPlatformDistanceFromCurrent = deltaPlatform * mainCamera.orthographicSize /
                                              GameController.instance.cameraStartSize;

        nextPlatform.transform.position = new Vector2(nextPlatform.transform.position.x,
          currentPlatform.transform.position.y - nextPlatformDistanceFromCurrent);
      }
      else
      {
        // Level 1 shows no next platform; InvokeLevelUp reactivates it when the stored level is 2.
        nextPlatform.gameObject.SetActive(false);
      }

      SetPlatformPosition();
      TopBackgroundPositionByLevel(DataManager.instance.userData.level);
      SetProgressPositoion();
      // This scaled position persists, because Update only recomputes it once the platform moves
      // more than 0.1 units.
      progress.anchoredPosition *= GameController.instance.GetHighModeCameraSizeDifference();
    }

    private void Update()
    {
      if (_isInited)
        SetProgressPositoion();
    }

    public void SetProgressPositoion()
    {
      var platformHeight = currentPlatform.sprite.bounds.size.y;
      var platformPos = currentPlatform.transform.position;
      // Recalculates only after the platform moves more than 0.1 units, so during tweens it
      // follows the platform, and a still platform keeps its last position.
      if (Math.Abs(platformOldY - platformPos.y) > 0.1f)
      {
        platformOldY = platformPos.y;
        float offsetY = 1.3f;
        // Example: 8 frames gives 8 - 6 = 2 < 4, so the offset is 1.7; at level 3 it becomes
        // 1.825.
        if ((GameController.instance.frameManager.frames.Count - 6) < 4)
        {
          offsetY = 1.7f;
        }
        if (DataManager.instance.userData.level == 1)
        {
          offsetY += 0.1f;
        }
        else if (DataManager.instance.userData.level < 5)
        {
          offsetY += 0.125f;
        }
        else
        {
          offsetY += 0.015f;
        }
        // The sprite's bottom edge (half its scaled height below the centre) plus the scaled
        // offset gives the point the progress element tracks.
        var platformTopPos = new Vector2(platformPos.x,
           platformPos.y - platformHeight / 2 * currentPlatform.transform.localScale.y + offsetY* currentPlatform.transform.localScale.y);
        var screenPos = mainCamera.WorldToViewportPoint(platformTopPos);
        var canvasSize = ((RectTransform)GameController.instance.uiCanvas.transform).sizeDelta;
        var canvasSizeHalf = new Vector2(canvasSize.x / 2, canvasSize.y / 2);
        // Viewport coordinates run 0..1 from bottom-left; scaling by canvas size and subtracting
        // half turns them into an offset from the canvas centre, so viewport (0.5, 0.5) yields (0,
        // 0).
        progress.anchoredPosition = new Vector2(screenPos.x * canvasSize.x, screenPos.y * canvasSize.y) - canvasSizeHalf;
      }
    }

    public void SetRatio(Vector2 scale)
    {
      bg.transform.localScale = scale;
      // Vector2 is a value type, so widening x after bg is assigned affects only the two
      // platforms; on non-iPhone devices a scale of (1, 1) gives the platforms 1.3366337 by 1.
      if (!GameController.isIphone)
        scale.x *= 1.3366337f;
      currentPlatform.transform.localScale = scale;
      nextPlatform.transform.localScale = scale;
    }

    public void SetPlatform()
    {
      currentPlatform.sprite = platformSprites[platformIndex];
      var nextIndex = platformIndex + 1;
      // Past the end, the next sprite falls back to Count - 3: with 10 sprites and index 9,
      // nextIndex becomes 7. UpdatePlatformIndex uses the same rule, so play cycles through the
      // last three sprites.
      if (nextIndex >= platformSprites.Count)
        nextIndex = platformSprites.Count - 3;
      nextPlatform.sprite = platformSprites[nextIndex];
    }

    public void UpdatePlatformIndex()
    {
      platformIndex++;
      if (platformIndex >= platformSprites.Count)
        platformIndex = platformSprites.Count - 3;
      DataManager.instance.userData.platformIndex = platformIndex;
    }

    private void TopBackgroundPositionByLevel(int level)
    {
      // Hidden when the stored level is above 2; when the given level is 2 it is lowered by one
      // unit each time this runs.
      if (DataManager.instance.userData.level > 2)
        bgTop.SetActive(false);
      if (level == 2)
        bgTop.transform.localPosition -= Vector3.up;
    }

    public void SetPlatformPosition()
    {
      var cameraX = GameController.instance.mainCamera.transform.position.x;
      var cameraY = GameController.instance.mainCamera.transform.position.y;
      // The background and both platforms are recentred on the camera's X; only the current
      // platform gets a new Y.
      bg.transform.position = new Vector3(cameraX, bg.transform.position.y, 0);

      var currentPlatformY = CalcPlatformPosition();
      currentPlatform.transform.position = new Vector3(cameraX, currentPlatformY, 0);
      nextPlatform.transform.position = new Vector3(cameraX, nextPlatform.transform.position.y, 0);

      // frameManager is null until Init. The frame container's height relative to the camera
      // depends on the frame count, and with 41 or more frames it stays where it is.
      if (frameManager != null)
      {
        if (frameManager.frames.Count < 7)
        {
          frameManager.transform.position = new Vector3(0, cameraY - 1, 0);
        }
        else if (frameManager.frames.Count < 10)
        {
          frameManager.transform.position = new Vector3(0, cameraY - 0.1f, 0);
        }
        else if (frameManager.frames.Count < 13)
        {
          frameManager.transform.position = new Vector3(0, cameraY + 1.5f , 0);
        }
        else if (frameManager.frames.Count < 16)
        {
          frameManager.transform.position = new Vector3(0, cameraY + 2.6f , 0);
        }
        else if (frameManager.frames.Count < 19)
        {
          frameManager.transform.position = new Vector3(0, cameraY + 2.77f , 0);
        }
        else if (frameManager.frames.Count < 26)
        {
          frameManager.transform.position = new Vector3(0, cameraY + 3 , 0);
        }
        else if (frameManager.frames.Count < 31)
        {
          frameManager.transform.position = new Vector3(0, cameraY + 4 , 0);
        }
        else if (frameManager.frames.Count < 36)
        {
          frameManager.transform.position = new Vector3(0, cameraY + 5 , 0);
        }
        else if (frameManager.frames.Count < 41)
        {
          frameManager.transform.position = new Vector3(0, cameraY + 6.325f , 0);
        }
      }
    }

    private float CalcPlatformPosition()
    {
      // The initial -1.1 is always replaced by one of the level bands below.
      var currentPlatformY = -1.1f;
      var level = DataManager.instance.userData.level;
      if (level == 1)
        currentPlatformY = -1.26f;
      else if (level < 5)
        currentPlatformY = -0.975f;
      else if (level < 11)
        currentPlatformY = -0.5525f;
      else if (level < 16)
        currentPlatformY = -0.66f;
      else
        currentPlatformY = -0.85f;

      return currentPlatformY;
    }

    private void InvokeLevelUp()
    {
      TopBackgroundPositionByLevel(DataManager.instance.userData.level);
      if (DataManager.instance.userData.level == 2)
        nextPlatform.gameObject.SetActive(true);

      var currentPlatformY = CalcPlatformPosition();
      // The rise tweens move 0.5 and then deltaY, so the old next platform ends at the level's
      // height: from Y -20.6 at level 3, deltaY = 20.6 - 0.975 - 0.5 = 19.125 and it lands at
      // -0.975. It is computed before HidePlatform because each frame receives it in Prepare.
      deltaY = -nextPlatform.transform.position.y + currentPlatformY - 0.5f;
      GameController.instance.FxController.PlayExploreAnimation();
      StartCoroutine(HidePlatform());
    }

    private IEnumerator HidePlatform()
    {
      // Frames are prepared and the current platform repositioned before the 0.3 s wait and the
      // fade-and-swap.
      PrepareCellsOnNextPlatform();
      SetPlatformPosition();
      yield return new WaitForSeconds(0.3f);
      HideFristPlatform(OnFirstPlatformHideFinished);
    }

    public void LevelUp()
    {
      // The index advances and is stored at once; the game stays frozen and touches blocked until
      // the background's second tween completes in MoveCameraToNextPlatform.
      UpdatePlatformIndex();
      GameController.instance.freezeGame = true;
      PopupManager.Instance.BlockTouches();
      Invoke(nameof(InvokeLevelUp), 0.23f);
    }

    private void PrepareNextPlatform()
    {
      // Restores full alpha instantly, since after the swap this is the platform that was faded to
      // 0.
      nextPlatform.DOFade(1, 0).Play();
      var nextPlatformDistanceFromCurrent = deltaPlatform * mainCamera.orthographicSize /
                                            GameController.instance.cameraStartSize;
      nextPlatform.transform.position = new Vector2(mainCamera.transform.position.x,
        currentPlatform.transform.position.y - nextPlatformDistanceFromCurrent);
    }

    private void PrepareNextBgPart()
    {
      bgBottomOne.transform.position = nextPlatform.transform.position;
      // Places the extra bottom background piece 15 units above the new next platform.
      bgBottomOne.transform.position += Vector3.up * 15;
    }

    private void OnFirstPlatformHideFinished()
    {
      PrepareNextPlatform();
      MoveCameraToNextPlatform();
    }

    private void MoveCameraToNextPlatform()
    {
      // Assigns sprites for the advanced index to the swapped references.
      SetPlatform();

      // The background's rise carries the completion step: land animations, touch unblock,
      // unfreeze, then the finish event after 0.5 s. The platform tweens use the same timing
      // without callbacks.
      bg.transform.DOMoveY(0.5f, transitionTime / 4, false).SetRelative(true).SetDelay(0.2f)
        .OnComplete(() => { bg.transform.DOMoveY(deltaY, transitionTime).SetEase(Ease.InExpo).SetRelative(true).OnComplete(() => {
          foreach (var frame in frameManager.frames)
          {
            if (frame.Package != null)
              frame.Package.PlayLandAnimation();
          }
          
          PrepareNextBgPart();
          PopupManager.Instance.UnblockTouches();
          GameController.instance.freezeGame = false;
          Invoke(nameof(InvokeLevelUpEvent), 0.5f);
        }); });

      currentPlatform.transform.DOMoveY(0.5f, transitionTime / 4, false).SetRelative(true).SetDelay(0.2f).OnComplete(() =>
        currentPlatform.transform.DOMoveY(deltaY, transitionTime).SetEase(Ease.InExpo).SetRelative(true));

      nextPlatform.transform.DOMoveY(0.5f, transitionTime / 4, false).SetRelative(true).SetDelay(0.2f).OnComplete(() =>
        nextPlatform.transform.DOMoveY(deltaY, transitionTime).SetEase(Ease.InExpo).SetRelative(true));

      foreach (var frame in frameManager.frames) frame.Move(this);
    }

    private void InvokeLevelUpEvent()
    {
      EventManager.FireEvent("level_up_animation_finish", false);
    }

    private void PrepareCellsOnNextPlatform()
    {
      GameController.instance.ExpandSpace(false);
      GameController.instance.AdjustCamera();

      foreach (var frame in frameManager.frames)
        frame.Prepare(deltaY);
    }

    private void HideFristPlatform(Action onComplete)
    {
      // The fade is bound to the old current platform before the references swap, so the fading
      // sprite becomes nextPlatform and is drawn behind at sortingOrder -1; onComplete runs after
      // 0.3 s.
      currentPlatform.DOFade(0, 0.3f).OnComplete(() => { onComplete(); });
      var tmpPlatform = currentPlatform;

      currentPlatform = nextPlatform;
      nextPlatform = tmpPlatform;
      nextPlatform.sortingOrder = -1;
      currentPlatform.sortingOrder = 0;
    }
  }
}
