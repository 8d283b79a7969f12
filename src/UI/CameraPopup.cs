/*
 * Takes a screenshot and shows it in a share popup. OpenButtonOn starts FlashAnimation, which
 * captures the screen, plays the shutter sound and fades a white flash. Partway through, it starts
 * LoadPng, which waits for the capture file, turns it into a sprite and only then opens the popup.
 * ShareButtonOn hands sharing to ShareManager and closes the popup.
 */
using DG.Tweening;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CameraPopup : Popup
    {
        [Header("Sounds")] public AudioClip CameraAudioClip;

        [Space] public Image ForShareImage;

        [Space] public Image FlashImage;

        private string _pathToSave;
        private string _pathToSaveFull;

        public override void CloseButtonOn()
        {
            Manager.GameController.instance.ClosePopup(this);
        }

        public override void OpenButtonOn()
        {
            FlashAnimation();
        }

        public void FlashAnimation()
        {
            GetScreenShotImage();

            Manager.SoundManager.Instance.PlaySingle(CameraAudioClip, 0.4f, true);

            // Places the flash right after this popup among its siblings so it draws over it.
            FlashImage.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
            FlashImage.color = Color.clear;
            FlashImage.gameObject.SetActive(true);
            Sequence sequence = DOTween.Sequence();
            // Fades from clear to white and back (two yoyo loops of 0.3 s) starting at 0.3 s, so
            // the flash ends at 0.9 s. Loading starts at 0.65 s, just after the white peak.
            sequence.Insert(0.3f, FlashImage.DOColor(Color.white, 0.3f).SetEase(Ease.InOutSine)
                .SetLoops(2, LoopType.Yoyo));
            sequence.onComplete = () => { FlashImage.gameObject.SetActive(false); };
            sequence.InsertCallback(0.65f, () => { CoroutineManager.Start(LoadPng()); });
            sequence.Play();
        }

        public void GetScreenShotImage()
        {
            string pngName = "ScreenshotCamera.png";
            _pathToSave = pngName;
            _pathToSaveFull = Path.Combine(Application.persistentDataPath, pngName);

            // Old files at both the bare name and the persistent-data path are deleted first, so
            // LoadPng cannot pick up an earlier screenshot.
            if (File.Exists(_pathToSave))
            {
                File.Delete(_pathToSave);
            }

            if (File.Exists(_pathToSaveFull))
            {
                File.Delete(_pathToSaveFull);
            }

            ScreenCapture.CaptureScreenshot(_pathToSave);
        }

        public IEnumerator LoadPng()
        {
            Texture2D tex = null;
            bool fileFound = false;
            // The file is written after CaptureScreenshot returns, so this checks both paths every
            // 0.3 s and keeps waiting until one exists.
            while (!fileFound)
            {
                byte[] fileData;
                if (File.Exists(_pathToSaveFull))
                {
                    fileData = File.ReadAllBytes(_pathToSaveFull);
                    // LoadImage replaces the 2×2 placeholder size with the PNG's real size.
                    tex = new Texture2D(2, 2);
                    tex.LoadImage(fileData);
                    fileFound = true;
                }
                else if(File.Exists(_pathToSave))
                {
                    fileData = File.ReadAllBytes(_pathToSave);
                    tex = new Texture2D(2, 2);
                    tex.LoadImage(fileData);
                    fileFound = true;
                }

                if (!fileFound)
                {
                    yield return new WaitForSeconds(0.3f);
                }
            }

            Debug.Log("file found!!!!!!!");

            Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f));
            ForShareImage.sprite = sp;
            Manager.GameController.instance.OpenPopup(this);
        }

        public void ShareButtonOn()
        {
            SettingsPopup.TapTicios();
            Manager.AnalyticsTracker.Instance.TrackPopupButtonClick("Share_button", GetType().Name);
            Manager.ShareManager.instance.ShareScreenshot();
            CloseButtonOn();
        }
    }
}
