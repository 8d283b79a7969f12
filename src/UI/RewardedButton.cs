/*
 * Keeps a rewarded-video button in step with ad availability. While enabled, it listens to
 * GameController's RewardedVideoIsLoaded event and refreshes once on enable and again on each
 * notification. When ads are loaded, the button is interactable and the optional double-it image
 * shows; otherwise the loading image shows.
 */
using JetBrains.Annotations;
using Manager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    public class RewardedButton : MonoBehaviour
    {
        public Button WatchRewardedVideoButton;
        public GameObject LoadingImageGameObject;
        [CanBeNull] public GameObject DoubleItImageGameObject;

        private void OnEnable()
        {
            GameController.instance.RewardedVideoIsLoaded.AddListener(OnRewardedVideoLoaded);
            CheckIsRewardedVideoLoaded();
        }

        private void OnRewardedVideoLoaded()
        {
            CheckIsRewardedVideoLoaded();
        }

        /// <summary>
        /// Passing true skips the ad check and forces the ready state; when false and
        /// AdsManager.instance is null, nothing changes.
        /// </summary>
        public void CheckIsRewardedVideoLoaded(bool isUpgraded = false)
        {
            if (AdsManager.instance != null && !isUpgraded)
            {
                bool isLoaded = AdsManager.instance.isAdsLoaded;
                if (WatchRewardedVideoButton != null)
                {
                    WatchRewardedVideoButton.interactable = isLoaded;
                }
                else
                {
                    Debug.Log("RewardedButton: WatchRewardedVideoButton == null");
                }

                if (LoadingImageGameObject != null)
                {
                    LoadingImageGameObject.SetActive(!isLoaded);
                }
                else
                {
                    Debug.Log("RewardedButton: LoadingImageGameObject == null");
                }

                // The double-it image is optional, so a missing one is skipped silently rather
                // than logged.
                if (DoubleItImageGameObject != null)
                {
                    DoubleItImageGameObject.SetActive(isLoaded);
                }
            }

            if (isUpgraded)
            {
                WatchRewardedVideoButton.interactable = true;
                LoadingImageGameObject.SetActive(false);

                if (DoubleItImageGameObject != null)
                {
                    DoubleItImageGameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Pairs with OnEnable so repeated enable cycles do not stack duplicate listeners.
        /// </summary>
        private void OnDisable()
        {
            GameController.instance.RewardedVideoIsLoaded.RemoveListener(OnRewardedVideoLoaded);
        }
    }
}
