/*
 * Shows the end-of-minigame results. Start fills the stats from the score controller, works out a
 * star count and starts a coroutine that reveals one star per second. Each revealed star runs
 * PercentAnimation, which sets a bonus target and starts WaitAndUpdateScore to count ScoreText up
 * to it. After the stars, the target is multiplied by the game level and credited as coins.
 * ContinueButtonOn reports the run to analytics and bumps a persisted open counter.
 */
using System.Collections;
using System.Collections.Generic;
using DevToDev;
using DG.Tweening;
using Manager;
using MiniGame;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class ResultsPopup : Popup
{
    public Text SurvivedText;
    public Text AccuracyText;
    public Text HitsText;
    public Text EscapedText;
    [Space]
    public Text EarnedText;
    public Text ScoreText;
    [Space]
    public RectTransform[] StarsRectTransform;
    [Space]
    public Sprite[] StarSprites;
    [Space]
    public Text PlusPercent;
    public Color percentColor;
    public AudioClip AppearanceClip;
    public AudioClip StarClip;

    /// <summary>
    /// Starts at 3 and loses one for each star threshold the score misses in Start, so it ends
    /// between 0 and 3.
    /// </summary>
    private int _starCount = 3;
    private float waitTime;

    /// <summary>
    /// Target that the displayed score counts up to; it is also the coin amount credited and
    /// reported as earned.
    /// </summary>
    private float scoreWithPrecent;

    /// <summary>
    /// Set once all stars are shown, so the last count-up can take large jumps.
    /// </summary>
    private bool _lastFrame;

    public void ContinueButtonOn()
    {
        AnalyticsTracker.Instance.TrackPopupButtonClick("Continue_button",GetType().Name);
        MiniGameController.Instance.LoadMain();

        // Level and survive time are read after LoadMain has been called; the duration is cut to
        // whole seconds and the run counts as successful with at least one star.
        var gameLevel = MiniGameController.GameLevel;
        double duration = MiniGameController.Instance.ScoreController.SurviveTime;

        LocationEventParams eventParams = new LocationEventParams();
        eventParams.SetSuccessfulCompletion(_starCount > 0);
        eventParams.SetDuration((int)duration);
        eventParams.SetEarned(new Dictionary<string, int>
        {
            {"Star", _starCount},
            {"Coin", (int)scoreWithPrecent}
        });

        Analytics.EndProgressionEvent($"Level {gameLevel-1}", eventParams);
        
        CaclOpenCount();
    }

    public void CaclOpenCount()
    {
        // A missing key reads as 0, so the first call stores 1.
        int openCount = PlayerPrefs.GetInt("MiniGameResultsPopupOpenCount");
        openCount++;
        PlayerPrefs.SetInt("MiniGameResultsPopupOpenCount", openCount);
    }
    
    public void CloseButtonOn()
    {
        MiniGameController.Instance.ClosePopup(this);
    }

    public void OpenButtonOn()
    {
        MiniGameController.Instance.OpenPopup(this);
    }

    void Start()
    {
        SoundManager.Instance.PlaySingle(AppearanceClip, 1f, true);
        SurvivedText.text = $"{(int) MiniGameController.Instance.ScoreController.SurviveTime}sec";
        int appearedCount = MiniGameController.Instance.ScoreController.ItemsAppearedCount;
        // Integer division: 7 hits of 9 appeared gives 700 / 9 = 77%; with nothing appeared it
        // shows 0% instead of dividing by zero.
        AccuracyText.text =
            $"{(appearedCount > 0 ? 100 * MiniGameController.Instance.ScoreController.ItemsHitCount / appearedCount : 0)}%";
        HitsText.text = $"{MiniGameController.Instance.ScoreController.ItemsHitCount}";
        EscapedText.text = $"{MiniGameController.Instance.ScoreController.ItemsMissCount}";

        if (MiniGameController.Instance.ScoreController.Score <  ScoreController.ThreeStarScore)
        {
            _starCount--;
        }
        if (MiniGameController.Instance.ScoreController.Score < ScoreController.TwoStarScore)
        {
            _starCount--;
        }
        if (MiniGameController.Instance.ScoreController.Score < ScoreController.OneStarScore)
        {
            _starCount--;
        }
        
        int score = MiniGameController.Instance.ScoreController.Score;
        ScoreText.text = $"{score}";
        // Seeded with the raw score, so with zero stars the only change before crediting is the
        // level multiplier.
        scoreWithPrecent = MiniGameController.Instance.ScoreController.Score;

        SoundManager.Instance.StopTimer();
        StartCoroutine(WaitAndCalcStars(_starCount));
    }

    public void PercentAnimation(int starIndex)
    {
        PlusPercent.text = string.Empty;
        // Each star starts again from the raw score, so the bonuses do not stack: two stars end at
        // score × 1.3, not × 1.1 × 1.3.
        scoreWithPrecent = MiniGameController.Instance.ScoreController.Score;
        switch (starIndex)
        {
            case 1:
                PlusPercent.text = "+10%";
                scoreWithPrecent *= 1.1f;
                break;
            case 2:
                PlusPercent.text = "+30%";
                scoreWithPrecent *= 1.3f;
                break;
            case 3:
                PlusPercent.text = "+50%";
                scoreWithPrecent *= 1.5f;
                break;
        }

        // Rounds to a whole number, for example 123 × 1.1 = 135.3 becomes 135.
        scoreWithPrecent = System.Convert.ToInt32(scoreWithPrecent);
        PlusPercent.color = Color.clear;
        PlusPercent.gameObject.SetActive(true);

        RectTransform scoreRectTransform = ScoreText.GetComponent<RectTransform>();
        RectTransform percentsRectTransform = PlusPercent.GetComponent<RectTransform>();
        scoreRectTransform.localScale = Vector3.one;
        // The label starts on top of the score and rises 140 units above it.
        percentsRectTransform.anchoredPosition = scoreRectTransform.anchoredPosition;

        // The score pops to 1.5× and back over 0.9 s (0.45 s yoyo twice). The label fades in over
        // 0.7 s, rises from 0.25 s, and fades out between 0.75 s and 0.95 s.
        Sequence animationSequence = DOTween.Sequence();
        animationSequence.Insert(0f,
            scoreRectTransform.DOScale(Vector3.one * 1.5f, 0.45f)
                .SetEase(Ease.OutCirc)
                .SetLoops(2, LoopType.Yoyo));
        animationSequence.Insert(0.25f,
            percentsRectTransform.DOAnchorPosY(scoreRectTransform.anchoredPosition.y + 140, 0.6f)
                .SetEase(Ease.OutCirc));

        animationSequence.Insert(0f, PlusPercent.DOColor(Color.white, 0.7f)
            .SetEase(Ease.OutCirc));
        animationSequence.Insert(0.75f, PlusPercent.DOColor(Color.clear, 0.2f)
            .SetEase(Ease.OutCirc));
        animationSequence.Play();

        waitTime = 1 / (scoreWithPrecent - int.Parse(ScoreText.text)) * 10f;
        StartCoroutine(WaitAndUpdateScore());

        animationSequence.onComplete += () => PlusPercent.gameObject.SetActive(false);
    }


    /// <summary>
    /// Each pass adds a random step and schedules a fresh coroutine for the next frame until the
    /// text reaches the target. Texts up to 3 digits step by 0–5; longer ones by up to
    /// 10^(digits−3), for example "12345" steps by up to 100.
    /// </summary>
    private IEnumerator WaitAndUpdateScore()
    {
        int tempScore = int.Parse(ScoreText.text);

        double maxStep = 0;
        if (ScoreText.text.Length > 3)
        {
            maxStep = System.Math.Pow(10, ScoreText.text.Length - 3);
        }
        else
        {
            maxStep = 5;
        }
        // Random.Range with ints excludes its upper bound, so the +1 lets maxStep itself be drawn.
        tempScore += Random.Range(0, System.Convert.ToInt32(maxStep) + 1);

        // On the final pass, once _lastFrame is set, big gaps are skipped by adding 1000 times
        // (target divided by current); a count still at zero skips nothing.
        var count = tempScore > 0 ? ((int) scoreWithPrecent) / tempScore : 0;
        
        // For example, 500 shown against a target of 4200 gives a count of 8, so 8000 is added;
        // the overshoot is cut back by the final assignment.
        if (count > 0 && _lastFrame)
        {
            tempScore += 1_000 * count;
        }
        
        ScoreText.text = tempScore.ToString();
        // A negative wait resumes on the next frame.
        yield return new WaitForSeconds(float.MinValue);
        if (int.Parse(ScoreText.text) < scoreWithPrecent)
        {
            StartCoroutine(WaitAndUpdateScore());
        }
        else
        {
            // Snaps to the exact target, which also undoes any overshoot from the random or large
            // steps.
            ScoreText.text = scoreWithPrecent.ToString();
        }
    }

    /// <summary>
    /// A level of 0 is skipped so the score is not zeroed; level 3 turns 135 into 405 and counts up
    /// again.
    /// </summary>
    private void MultiplyAnimation(int amount)
    {
        if (amount == 0) return;
        scoreWithPrecent *= amount;
        StartCoroutine(WaitAndUpdateScore());
    }

    private IEnumerator WaitAndCalcStars(int starCount)
    {
        if (starCount > 0)
        {
            StarsRectTransform[0].gameObject.SetActive(true);
            SoundManager.Instance.PlaySingle(StarClip, 0.4f, true);
            PercentAnimation(1);
            yield return new WaitForSeconds(1f);
        }

        if (starCount > 1)
        {
            SoundManager.Instance.PlaySingle(StarClip, 0.4f, true);
            StarsRectTransform[1].gameObject.SetActive(true);
            PercentAnimation(2);
            yield return new WaitForSeconds(1f);
        }

        if (starCount > 2)
        {
            SoundManager.Instance.PlaySingle(StarClip, 0.4f, true);
            StarsRectTransform[2].gameObject.SetActive(true);
            PercentAnimation(3);
            yield return new WaitForSeconds(1f);
        }

        _lastFrame = true;
        // The coins are credited right after the count-up starts, using the final target rather
        // than the text still animating.
        MultiplyAnimation(MiniGameController.GameLevel);
        
        DataManager.instance.userData.coinsCount += (decimal)scoreWithPrecent;
        DataManager.instance.SynchLocalProgress();
    }
}
