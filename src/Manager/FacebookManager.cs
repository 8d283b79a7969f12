/*
 * Keeps the Facebook SDK active for the app's whole lifetime. It initializes (or activates, if
 * already initialized) on Awake, survives scene loads, and repeats the activation each time the
 * app resumes. The first resume after Awake is skipped because Awake has just done the same work.
 */
using Facebook.Unity;
using UnityEngine;

namespace Manager
{
    public class FacebookManager : MonoBehaviour
    {
        /// <summary>
        /// True until the first resume, which is ignored because Awake has already called
        /// InitFacebook.
        /// </summary>
        private bool _isFirstActivationOnAndroid;

        private void Awake()
        {
            _isFirstActivationOnAndroid = true;
            DontDestroyOnLoad(gameObject);
            InitFacebook();
        }

        private void InitFacebook()
        {
            if (FB.IsInitialized)
            {
                Debug.Log("FB.ActivateApp() FB.IsInitialized");
                FB.ActivateApp();
            }
            else
            {
                Debug.Log("FB.Init()");
                // ActivateApp runs only from the init callback, once initialization has finished.
                FB.Init(
                    delegate
                    {
                        Debug.Log("FB.ActivateApp()");
                        FB.ActivateApp();
                    });
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            var isApplicationFocused = !pauseStatus;

            if (isApplicationFocused && _isFirstActivationOnAndroid)
            {
                _isFirstActivationOnAndroid = false;
                return;
            }

            if (isApplicationFocused)
                InitFacebook();
        }
    }
}
