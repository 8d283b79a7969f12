/*
 * Runs the watch-an-ad coin doubler. VideoWatched adds 300 seconds to the stored double-coin time,
 * sets the multiplier to 2 and starts a repeating timer. TimerCallback lowers the stored time by
 * one on each call, updates the mm:ss label, and restores the multiplier and normal production at
 * zero. userData.doubleCoinTime is the shared count both methods read and write, and _allowWatchAd
 * blocks another ad while more than one second remains. A hint balloon pulses until the button is
 * tapped, and a banner slides across when doubling starts.
 */
using Timer;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace UI
{
    public class DoubleCoinProduction : MonoBehaviour
    {
        public Text progressTime;
        public RectTransform DoubledView;
        private bool _allowWatchAd;

        [SerializeField] private UnityTimer.Timer _doubledTimer;
        public int doubledSeconds;
        /// <summary>
        /// PlayerPrefs key; a value of 1 means the button has been tapped and the hint balloon
        /// stays hidden.
        /// </summary>
        private static string _balloonIsSelectedConfigName = "balloonIsSelected";
        [Space] public Image AdImage;
        public Sprite AdAndroidSprite;

        [Space] public RectTransform BalloonRectTransform;

        #region Animation
        [Space] public RectTransform AnimationBackground;
        public RectTransform AnimationFrontImage;
        public RectTransform AnimationBackgroundImage;
        public AnimationCurve AnimationFrontImageAnimationCurve;
        private Vector2 _frontImageVector2;
        #endregion

        #region MonoBehaviour

        private void Awake()
        {

                AdImage.sprite = AdAndroidSprite;
            
        }

        public void DoubleCoinVideo()
        {
            // The balloon is dismissed before the ad check, so a tap hides it even when the ad is
            // blocked.
            SetBalloonIsSelectedConfig();

            if (!_allowWatchAd)
            {
                return;
            }

            Manager.AnalyticsTracker.Instance.TrackSceneButtonClick("Double_coins_button");
            ShowVideo();
        }

        private void Start()
        {
            _allowWatchAd = true;
            // Splits the count into minutes and seconds: 365 gives 6 and 5, shown as 06:05.
            int minutes = doubledSeconds / 60;
            int seconds = doubledSeconds - minutes * 60;
            progressTime.text = string.Format("{0:00}:{1:00}", minutes, seconds);
            // The doubled view shows only with at least one second left, and more than one second
            // also blocks the ad.
            if (doubledSeconds < 1) DoubledView.gameObject.SetActive(false);
            else DoubledView.gameObject.SetActive(true);
            if (doubledSeconds > 1) _allowWatchAd = false;
            _frontImageVector2 = AnimationFrontImage.anchoredPosition;

            CheckBalloonVisibility();
        }

        #endregion




        public void SetBalloonIsSelectedConfig()
        {
            PlayerPrefs.SetInt(_balloonIsSelectedConfigName, 1);
            CheckBalloonVisibility();
        }


        private void CheckBalloonVisibility()
        {
            bool isActive = PlayerPrefs.GetInt(_balloonIsSelectedConfigName, 0) == 1;
            BalloonRectTransform.gameObject.SetActive(!isActive);

            if (!isActive)
            {
                // The balloon scales between 1 and 1.05 and moves between 155 and 165 below its
                // anchor, each over one second, yoyoing so it keeps pulsing.
                Sequence sequence = DOTween.Sequence();

                BalloonRectTransform.localScale = Vector3.one;
                sequence
                    .Insert(0, BalloonRectTransform.DOScale(Vector3.one * 1.05f, 1f))
                    .SetLoops(int.MaxValue, LoopType.Yoyo);

                BalloonRectTransform.anchoredPosition = Vector3.down * 155;
                sequence
                    .Insert(0, BalloonRectTransform.DOAnchorPos(Vector3.down * 165, 1f))
                    .SetLoops(int.MaxValue, LoopType.Yoyo);

                sequence.Play();
            }
        }

        public void ShowVideo()
        {
            Manager.AnalyticsTracker.Instance.TrackPopupButtonClick("Watch_button", GetType().Name);
            Manager.AdsManager.instance.ShowVideoAd("coin_production");
        }

        public void VideoWatched()
        {
            Manager.GameController.instance.CoinPerSecondGold(true);
            // Adds five minutes to the saved time; for example, 1 s left becomes 301 s.
            doubledSeconds = Manager.DataManager.instance.userData.doubleCoinTime;
            doubledSeconds += 300;            
            Manager.GameController.instance.coinXer = 2;

            // StartDoubledTimer creates and starts a timer only when none exists; an existing
            // stopped timer is restarted on the next line.
            if (_doubledTimer == null) StartDoubledTimer();
            if (!_doubledTimer.running) _doubledTimer.StartTimer();

            if (doubledSeconds > 1) _allowWatchAd = false;
            DoubledView.gameObject.SetActive(true);
            Manager.DataManager.instance.userData.doubleCoinTime = doubledSeconds;
            ShowAnimation();
        }

        /// <summary>
        /// The stored value, not the field, drives the countdown; for example, a stored 301 becomes
        /// 300 and shows 05:00.
        /// </summary>
        private void TimerCallback()
        {
            doubledSeconds = Manager.DataManager.instance.userData.doubleCoinTime;
            doubledSeconds--;
            int minutes = doubledSeconds / 60;
            int seconds = doubledSeconds - minutes * 60;
            if (progressTime != null)
            {
                progressTime.text = string.Format("{0:00}:{1:00}", minutes, seconds);
                // At zero or below, the count is clamped to 0, the timer stops and production
                // returns to the normal multiplier.
                if (doubledSeconds <= 0)
                {
                    doubledSeconds = 0;
                    _doubledTimer.StopTimer();
                    Manager.GameController.instance.coinXer = 1;
                    Manager.GameController.instance.CoinPerSecondGold(false);
                }

                if (doubledSeconds <= 1)
                {
                    if (!_allowWatchAd) _allowWatchAd = true;
                }
                else _allowWatchAd = false;
                if (doubledSeconds < 1) DoubledView.gameObject.SetActive(false);
                else DoubledView.gameObject.SetActive(true);
            }
            else if (doubledSeconds <= 0)
            {
                // With the view gone the countdown still ends at zero.
                doubledSeconds = 0;
                _doubledTimer.StopTimer();
                Manager.GameController.instance.coinXer = 1;
            }

            // Written back on every tick so the next call and VideoWatched continue from this
            // count.
            Manager.DataManager.instance.userData.doubleCoinTime = doubledSeconds;
        }

        public void StartDoubledTimer()
        {
            if (_doubledTimer == null)
            {
                _doubledTimer = UnityTimer.Instance.Init(1, int.MaxValue, TimerCallback);
            }

            _doubledTimer.StartTimer();
        }

        #region Animation

        public void ShowAnimation()
        {
            // The offscreen offset is at least 1080 wide. The background slides from (-width,
            // -300) to the centre over 0.3 s and back out at 1.2 s. Meanwhile, the front image
            // moves diagonally to (width, 300) over 0.05–2.55 s.
            float screenWidth = 1080;
            if (Screen.width > screenWidth) screenWidth = Screen.width;
            
            AnimationBackground.gameObject.SetActive(false);
            var sequence = DOTween.Sequence();
            AnimationBackgroundImage.anchoredPosition = new Vector2(-screenWidth, -300);
            AnimationFrontImage.anchoredPosition = new Vector2(-screenWidth, -300);
            AnimationBackground.gameObject.SetActive(true);

            sequence.Insert(0,
                AnimationBackgroundImage.DOLocalMove(Vector2.zero, 0.3f).SetEase(Ease.Linear));

            sequence.Insert(1.2f,
                    AnimationBackgroundImage.DOLocalMove(new Vector2(-screenWidth, -300), 0.5f)
                .SetEase(Ease.Linear));

            sequence.Insert(0.05f,
                    AnimationFrontImage.DOLocalMove(new Vector2(screenWidth, 300), 2.5f)
                .SetEase(AnimationFrontImageAnimationCurve));

            sequence.Play();
            sequence.onComplete = () => { AnimationBackground.gameObject.SetActive(false); };
        }

        #endregion
    }
}
