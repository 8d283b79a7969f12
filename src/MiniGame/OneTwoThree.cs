/*
 * Plays the 3-2-1 countdown before a round: it pauses the game, shows the three sprite and starts
 * a UnityTimer that ticks three times about a second apart. The current sprite decides each step:
 * the first two ticks show two, then one, and the third stops the sound, hides the countdown and
 * resumes the game.
 */
using Manager;
using UnityEngine;
using UnityEngine.UI;
using Timer;

namespace MiniGame
{
    public class OneTwoThree : MonoBehaviour
    {
        public Image OneTwoThreeImage;

        public Sprite One, Two, Three;

        public AudioClip Sound;

        private void Start()
        {
            SoundManager.Instance.PlaySingle(Sound, 0.5f);
            MiniGameController.Instance.PauseGame(false);
            OneTwoThreeImage.sprite = Three;
            UnityTimer.Instance.Init(1f, 3, () =>
            {
                if (OneTwoThreeImage.sprite == Three)
                {
                    OneTwoThreeImage.sprite = Two;
                }
                else if (OneTwoThreeImage.sprite == Two)
                {
                    OneTwoThreeImage.sprite = One;
                }
                else
                {
                    SoundManager.Instance.StopSound(Sound);
                    gameObject.SetActive(false);
                    MiniGameController.Instance.ResumeGame();
                }
            }).StartTimer();
        }
    }
}
