/*
 * Plays a short banner animation. ShowBannerAnimnation picks the icon sprite for a BannerType and
 * adjusts the layout for the membership banner. ShowAnimation then slides a background panel in
 * and back out from the left while a front image sweeps across the screen. Each new call kills the
 * running sequence, so only one banner animates at a time.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FutureBanners : MonoBehaviour
{
	#region Animation
	public RectTransform AnimationBackground;
	public RectTransform AnimationFrontImage;
	public RectTransform AnimationBackgroundImage;
	public AnimationCurve AnimationFrontImageAnimationCurve;
	#endregion

	#region BannerView

	[Space]
	public Image BannerIconImage;
	public RectTransform BannerIconRectTransform;

	#endregion

	/// <summary>
	/// These numeric values index BannerIconSprites, so the sprite array order must match them.
	/// </summary>
	public enum BannerType
    {
        FasterBarrel = 0,
        MoreMystery = 1,
        BetterBarel2 = 2,
        BetterBarel3 = 3, 
        BetterBarel4 = 4,
        BetterBarel5 = 5,
        DoubleTap = 6,
        HoldTheBarrel = 7,
        MembershipIsActivated = 8
    }

    public Sprite[] BannerIconSprites;
    private Sequence _sequence;

    public void ShowBannerAnimnation(BannerType key)
    {
        // A type with no sprite in the array is ignored and nothing animates; for example,
        // MembershipIsActivated (8) needs at least nine sprites.
        if ((int)key >= BannerIconSprites.Length)
        {
            return;
        }

        BannerIconImage.sprite = BannerIconSprites[(int)key];
        BannerIconImage.SetNativeSize();
        BannerIconRectTransform.anchoredPosition = Vector2.zero;

        if (key == BannerType.MembershipIsActivated)
        {
            AnimationBackgroundImage.localScale = new Vector3(1f, 1.6125f, 1f);
            BannerIconRectTransform.anchoredPosition = Vector2.up * 80f;
        }
        else
        {
            AnimationBackgroundImage.localScale = Vector3.one;
        }

        ShowAnimation();
    }

    #region Animation

    private void ShowAnimation()
    {
        float screenWidth = Math.Max(1080, Screen.width);
        Vector2 downPos = Vector2.left * screenWidth;

        // A banner still showing stops, so its tweens and completion don't touch the new one.
        if (_sequence != null) _sequence.Kill();
        AnimationBackground.gameObject.SetActive(false);
        var sequence = _sequence = DOTween.Sequence();
        AnimationBackgroundImage.anchoredPosition = downPos;
        AnimationFrontImage.anchoredPosition = downPos;
        AnimationBackground.gameObject.SetActive(true);

        // The offset is at least 1080 wide, so even narrow screens start offscreen. The background
        // slides in over 0–0.3 s and out over 1.2–1.7 s, while the front image travels from the
        // left offset to the mirrored right offset over 0.05–2.55 s.
        sequence.Insert(0,
            AnimationBackgroundImage.DOLocalMove(Vector2.zero, 0.3f)).SetEase(Ease.Linear);

        sequence.Insert(1.2f,
                AnimationBackgroundImage.DOLocalMove(downPos, 0.5f))
            .SetEase(Ease.Linear);

        sequence.Insert(0.05f,
                AnimationFrontImage.DOLocalMove(-downPos, 2.5f))
            .SetEase(AnimationFrontImageAnimationCurve);

        sequence.Play();
        sequence.onComplete = () => { AnimationBackground.gameObject.SetActive(false); };
        
        // Moves the banner last among its siblings so it draws over them.
        transform.SetAsLastSibling();
    }

    #endregion
}
