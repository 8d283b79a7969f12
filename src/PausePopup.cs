/*
 * Handles the mini-game pause popup buttons through MiniGameController. Resume closes the popup
 * before resuming play, while restart and home first report the current level to DevToDev as a
 * failed progression. Restart reloads the mini game only if the player has unlimited energy or
 * lives left; otherwise it sets the out-of-energy flag in PlayerPrefs and goes back through
 * LoadMain.
 */
using MiniGame;
using Timer;
using UI;
using Manager;
using UnityEngine;

public class PausePopup : Popup
{
    public void CloseButtonOn()
    {
        MiniGameController.Instance.ClosePopup(this);
    }

    public void OpenButtonOn()
    {
        MiniGameController.Instance.OpenPopup(this);
    }

    public void PlayButtonOn()
    {
        AnalyticsTracker.Instance.TrackPopupButtonClick("Resume_button", this.GetType().Name);
        MiniGameController.Instance.ClosePopup(this);
        MiniGameController.Instance.ResumeGame();
    }

    public void RestartButtonOn()
    {
        AnalyticsTracker.Instance.TrackPopupButtonClick("Restart_button", this.GetType().Name);
        EndUnsuccessfullProgression();
        if (DataManager.instance.userData.HasUnlimitedEnergy || DataManager.instance.userData.MiniGameLivesCount > 0)
        {
            GameController.instance.LoadMiniGame();
        }
        else
        {
            
            // Without lives the restart falls back to LoadMain, leaving ShowOutOfEnergy set to 1
            // in PlayerPrefs for whatever reads it after loading.
            PlayerPrefs.SetInt("ShowOutOfEnergy", 1);
            MiniGameController.Instance.LoadMain();
            
        }
        
    }

    private static void EndUnsuccessfullProgression()
    {
        var devtodevParams = new DevToDev.LocationEventParams();
        devtodevParams.SetSuccessfulCompletion(false);
        // The reported name uses GameLevel minus one, so GameLevel 5 is logged as "Level 4".
        DevToDev.Analytics.EndProgressionEvent(string.Format("Level {0}", MiniGameController.GameLevel - 1), devtodevParams);
    }

    public void HomeButtonOn()
    {
        AnalyticsTracker.Instance.TrackPopupButtonClick("Home_button", this.GetType().Name);
        EndUnsuccessfullProgression();
        MiniGameController.Instance.LoadMain();
    }
}
