/*
 * Base for animated popups. Show and Hide each build a DOTween sequence chosen by PopupAnimType: a
 * scale from 10%, a slide between two anchored positions, or a fade. While the sequence runs, they
 * set PopupManager's shared PopupAnimation flag and the popup's own isShowing or isHiding; the
 * completion callback clears them. onShow and onHide are one-shot callbacks, run and then cleared
 * when the animation finishes. Show blocks touches and starts popup analytics; Hide drops the
 * touch blocker, finishes analytics, deactivates the object and fires "popup_hide".
 */
using System;
using DG.Tweening;
using Manager;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class Popup : MonoBehaviour
    {   
        [Header("Animation Settings")]
        public PopupAnimType PopupAnimTypeEnum = PopupAnimType.Center;
        /// <summary>
        /// Not read by Show or Hide; Update adds frame time and Show resets it, so it holds seconds
        /// since the last Show.
        /// </summary>
        public float PopupOpenTime = 0f;
        public Ease OpenEaseSlider = Ease.OutQuad;
        public Ease CloseEaseSlider = Ease.OutQuad;

        [Space]
        public Action onShow;
        public Action onHide;

        [Space]
        public bool isShowing;
        public bool isHiding;
        public float lockerHideTime;
        [Space]
        public Vector2 OpenPositions;
        public Vector2 ClosePositions;

        DateTime _openTime;

        public virtual void Show()
        {
            AnalyticsTracker.Instance.StartPopupTracking(GetType().Name);
            
            PopupManager.Instance.BlockTouches();
            PopupManager.Instance.PopupAnimation = true;
            isShowing = true;

            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            Sequence sequence = DOTween.Sequence();
            
            switch (PopupAnimTypeEnum)
            {
                case PopupAnimType.Center:
                    // OutBack overshoots full size slightly before settling; the alpha fades to 1
                    // in 0.1 s from whatever it currently is.
                    canvasGroup.gameObject.transform.localScale = Vector3.one * 0.1f;
                    sequence.Insert(0, canvasGroup.gameObject.transform.DOScale(Vector3.one, 0.5f)
                        .SetEase(Ease.OutBack));
                    sequence.Insert(0, canvasGroup.DOFade(1, 0.1f));
                    break;
                case PopupAnimType.Slider:
                    canvasGroup.gameObject.GetComponent<RectTransform>().anchoredPosition = ClosePositions;
                    sequence.Insert(0,
                        canvasGroup.gameObject.GetComponent<RectTransform>().DOAnchorPos(OpenPositions, 0.5f, false)
                            .SetEase(OpenEaseSlider));
                    break;
                case PopupAnimType.Alpha:
                    canvasGroup.alpha = 0;
                    sequence.Insert(0, canvasGroup.DOFade(1, 0.5f));
                    break;
            }

            // The object is activated after its start pose is set, so it first appears in that
            // pose.
            canvasGroup.gameObject.SetActive(true);
            sequence.Play();
            sequence.onComplete = () =>
            {
                PopupManager.Instance.PopupAnimation = false;
                isShowing = false;
                // Cleared after running, so a caller must set onShow again before each Show.
                if (onShow != null)
                {
                    onShow();
                    onShow = null;
                }
            };
            
            PopupOpenTime = 0f;
        }

        public virtual void Update()
        {
            PopupOpenTime += Time.deltaTime;
        }

        public virtual void Hide()
        {
            AnalyticsTracker.Instance.FinishPopupTracking(GetType().Name);
            
            PopupManager.Instance.PopupAnimation = true;
            // The blocker is turned off at once, not after the animation, so input returns during
            // the close animation.
            PopupManager.Instance.TouchBlocker.gameObject.SetActive(false);
            
            isHiding = true;
            CanvasGroup popup = GetComponent<CanvasGroup>();
            Sequence sequence = DOTween.Sequence();
            switch (PopupAnimTypeEnum)
            {
                case PopupAnimType.Center:
                    popup.gameObject.transform.localScale = Vector3.one;
                    sequence.Insert(0, popup.gameObject.transform.DOScale(Vector3.one * 0.1f, 0.25f)
                        .SetEase(Ease.InBack));
                    sequence.Insert(0, popup.DOFade(0, 0.25f));
                    break;
                case PopupAnimType.Slider:
                    // Slider snaps to the open position first, so the close slide always starts
                    // from there.
                    popup.gameObject.GetComponent<RectTransform>().anchoredPosition = OpenPositions;
                    sequence.Insert(0,
                        popup.gameObject.GetComponent<RectTransform>().DOAnchorPos(ClosePositions, 0.5f, false)
                            .SetEase(CloseEaseSlider));
                    break;
                case PopupAnimType.Alpha:
                    sequence.Insert(0, popup.DOFade(0, 0.25f));
                    break;
            }

            sequence.Play();

            sequence.onComplete = () =>
            {
                PopupManager.Instance.PopupAnimation = false;
                isHiding = false;

                // Unity's null check also catches a popup destroyed before the tween finishes.
                if (popup != null)
                {
                    popup.gameObject.SetActive(false);
                }

                if (onHide != null)
                {
                    onHide();
                    onHide = null;
                }
                
                // Cleared again after onHide, so the flag ends false even if the callback set it.
                PopupManager.Instance.PopupAnimation = false;
                EventManager.FireEvent("popup_hide");
            };
        }

        public virtual void CloseButtonOn()
        {
            GameController.instance.ClosePopup(this);
        }

        public virtual void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this);
        }
    }
}
