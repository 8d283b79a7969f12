/*
 * Keeps the round score and its display. Setting Score refreshes both texts, moves a slider split
 * into star segments and lights each star image once. Lighting a star raises the stored star count
 * for MiniGameController.GameLevel in user data and saves progress, and the first star also
 * unlocks the next level when this level is the newest. Start loads the three thresholds from
 * per-level tables into static fields, which MiniGnome also reads to shorten lifetimes as the
 * score grows.
 */
using System.Collections.Generic;
using Manager;
using UnityEngine;
using UnityEngine.UI;

namespace MiniGame
{
    public class ScoreController : MonoBehaviour
    {
        public Sprite StarOnSprite;
        public Sprite StarOffSprite;
        public List<Image> StarImages;

        private int _score;

        public Slider ScoreSlider;
        public Text ScoreText;
        public Text ScoreTextInGameOver;

        /// <summary>
        /// These are static, so they hold the last level's values, or zero before any Start, until
        /// Start runs again.
        /// </summary>
        static public int OneStarScore;
        static public int TwoStarScore;
        static public int ThreeStarScore;

        public int Score
        {
            get { return _score; }
            set
            {
                _score = value;
                ScoreText.text = string.Format("{0}", _score);
                ScoreTextInGameOver.text = string.Format("Score: {0}", _score);

                // Slider segments traced for level 1 (500, 2000, 3000): 250 gives 0.125; 1250
                // gives 0.25 + 0.5 * 750 / 1500 = 0.5; 2500 gives 0.7 + 0.3 * 500 / 1000 = 0.85.
                // Above the three-star score no branch runs and the slider keeps its last value.
                if (_score < OneStarScore)
                {
                    ScoreSlider.value = ((_score * 0.25f) / OneStarScore);
                }
                else if (OneStarScore <= _score && _score < TwoStarScore)
                {
                    int delta = TwoStarScore - OneStarScore;
                    ScoreSlider.value = 0.25f + 0.5f * (_score - OneStarScore) / delta;
                }
                else if (TwoStarScore <= _score && _score <= ThreeStarScore)
                {
                    int delta = ThreeStarScore - TwoStarScore;
                    ScoreSlider.value = 0.7f + 0.3f * (_score - TwoStarScore) / delta;
                }

                // Comparing the sprite lights each star once per round, and a score that jumps
                // past several thresholds runs each block in order. The stored star count is only
                // ever raised.
                if (_score >= OneStarScore && StarImages[0].sprite == StarOffSprite)
                {
                    StarImages[0].sprite = StarOnSprite;

                    if (!DataManager.instance.userData.MiniGameStarsByLevel.ContainsKey(MiniGameController.GameLevel.ToString()))
                    {
                        DataManager.instance.userData.MiniGameStarsByLevel.Add(MiniGameController.GameLevel.ToString(), 1);
                    }
                    else if (DataManager.instance.userData.MiniGameStarsByLevel[MiniGameController.GameLevel.ToString()] < 1)
                    {
                        DataManager.instance.userData.MiniGameStarsByLevel[MiniGameController.GameLevel.ToString()] = 1;
                    }
                    // The first star saves only when this level is the newest unlocked one;
                    // otherwise this block changes user data without saving it.
                    if (DataManager.instance.userData.MiniGameLevel == MiniGameController.GameLevel)
                    {
                        DataManager.instance.userData.MiniGameLevel++;
                        DataManager.instance.SynchLocalProgress();
                        DataManager.instance.SaveProgressToFirebase();
                    }
                }

                if (_score >= TwoStarScore && StarImages[1].sprite == StarOffSprite)
                {
                    StarImages[1].sprite = StarOnSprite;

                    if (!DataManager.instance.userData.MiniGameStarsByLevel.ContainsKey(MiniGameController.GameLevel.ToString()))
                    {
                        DataManager.instance.userData.MiniGameStarsByLevel.Add(MiniGameController.GameLevel.ToString(), 2);
                    }
                    else if (DataManager.instance.userData.MiniGameStarsByLevel[MiniGameController.GameLevel.ToString()] < 2)
                    {
                        DataManager.instance.userData.MiniGameStarsByLevel[MiniGameController.GameLevel.ToString()] = 2;
                    }
                    // The second and third stars save every time they are first lit in a round.
                    DataManager.instance.SynchLocalProgress();
                    DataManager.instance.SaveProgressToFirebase();
                }

                if (_score >= ThreeStarScore && StarImages[2].sprite == StarOffSprite)
                {
                    StarImages[2].sprite = StarOnSprite;

                    if (!DataManager.instance.userData.MiniGameStarsByLevel.ContainsKey(MiniGameController.GameLevel.ToString()))
                    {
                        DataManager.instance.userData.MiniGameStarsByLevel.Add(MiniGameController.GameLevel.ToString(), 3);
                    }
                    else if (DataManager.instance.userData.MiniGameStarsByLevel[MiniGameController.GameLevel.ToString()] < 3)
                    {
                        DataManager.instance.userData.MiniGameStarsByLevel[MiniGameController.GameLevel.ToString()] = 3;
                    }
                    DataManager.instance.SynchLocalProgress();
                    DataManager.instance.SaveProgressToFirebase();
                }
            }
        }

        /// <summary>
        /// Thresholds per level, indexed by GameLevel - 1. Each of the three tables holds 40
        /// entries, so levels 1 to 40 are covered and any other level makes Start throw.
        /// </summary>
        private readonly int[] _oneStarByLevel =
        {
            500, 2000, 1000, 5000, 1000, 2000, 1000,
            4000, 3000, 4000, 1000, 5000, 1000, 4000, 3000, 4500, 1000, 4000, 3000, 5000,
            1000, 4000, 3000, 5000, 1000, 4000, 3000, 5000, 1000, 4000, 3000, 5000, 1000,
            4000, 3000, 5000, 1000, 4000, 3000, 5000
        };


        private readonly int[] _twoStarByLevel =
        {
            2000, 4000, 3000, 6000, 3000, 3000, 4000,
            6000, 5000, 6000, 4000, 6000, 3000, 6000, 5000, 5000, 3000, 6000, 5000, 7000,
            3000, 6000, 5000, 7000, 3000, 6000, 5000, 6000, 3000, 6000, 5000, 6000, 3000,
            6000, 5000, 6000, 3000, 6000, 5000, 6000
        };


        private readonly int[] _threeStarByLevel =
        {
            3000, 8000, 5000, 8000, 5000, 6000, 7000, 
            8000, 6000, 8000, 9000, 7000, 5000, 8000, 6000, 8000, 5000, 8000, 6000, 8000,
            5000, 8000, 6000, 9000, 5000, 8000, 6000, 8000, 5000, 8000, 6000, 8000, 5000, 
            8000, 6000, 8000, 5000, 8000, 6000, 8000
        };


        /// <summary>
        /// Hit and miss totals: MiniGnome adds a hit for each scored hamster and a miss for each
        /// hamster that escapes unhit.
        /// </summary>
        public int ItemsAppearedCount
        {
            get; set;
        }

        public int ItemsHitCount
        {
            get; set;
        }

        public int ItemsMissCount
        {
            get; set;
        }

        public float SurviveTime
        {
            get; set;
        }

        public void Start()
        {
            // The text is set directly rather than through Score, so stars and slider keep their
            // scene state until the first score change.
            ScoreText.text = string.Format("{0}", _score);
            OneStarScore = _oneStarByLevel[MiniGameController.GameLevel - 1];
            TwoStarScore = _twoStarByLevel[MiniGameController.GameLevel - 1];
            ThreeStarScore = _threeStarByLevel[MiniGameController.GameLevel - 1];
        }
    }
}
