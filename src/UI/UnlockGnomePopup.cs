/*
 * Shows a popup for a newly unlocked gnome level. Init stores the level, loads the matching Spine
 * skeleton and skin, and fills the name and description from the factory's per-level arrays. Show
 * adds the unlock sound to the base show. Closing queues tutorials on onHide for the mini-game and
 * gnome book unlock levels, enables their notifications from those levels onward, and may show an
 * interstitial ad.
 */
using Manager;
using UnityEngine;
using UnityEngine.UI;
using Spine.Modules;
using Spine.Modules.SkeletonGraphic;

namespace UI
{
	public class UnlockGnomePopup : Popup
	{
		public AudioClip unlockSound;
		public Spine.Modules.SkeletonGraphic.SkeletonGraphic GnomeAnima;

		public Text name;
		public Text description;

		[Space]
		public Button OkButton;

		/// <summary>
		/// Stays 0 until Init runs; Share and CloseButtonOn read it.
		/// </summary>
		int level = 0;
		public override void Show()
		{
			base.Show();
			Manager.SoundManager.Instance.PlaySingle(unlockSound, 0.4f);
		}


		/// <summary>
		/// The level is 1-based: the arrays are read at level - 1, so level 1 reads index 0 and
		/// level 0 is out of range.
		/// </summary>
		public void Init ( int level )
		{
			this.level = level;

			 
			     SetActiveGnomeAnimation ( level );
			name.text = Manager.GameController.instance.factory.namesByLevel[level - 1];
			description.text = Manager.GameController.instance.factory.descriptionByLevel[level - 1];
			// The OK button shows only for levels below 9.
			if (level < 9)
			{
				OkButton.gameObject.SetActive(true);
			}
			else
			{
				 OkButton.gameObject.SetActive(false);
			}
		}

		public void SetActiveGnomeAnimation ( int lvl )
		{
			// Find returns the first entry whose LevelId equals lvl, or null.
			GnomeAnimationInfo animationInfo = GameController.instance.factory.GnomeAnimation.Find(x => x.LevelId == lvl);
			// When no animation matches, animationInfo is null and the try below catches and logs the
			// resulting exception, so the animation still activates but keeps its previous data.
			if (animationInfo == null)
            {
				print("FUCKIN gnome not found (Dev :D)" + lvl);
			}
			try
			{
				GnomeAnima.gameObject.SetActive(true);
       				GnomeAnima.skeletonDataAsset = animationInfo.Data;
				GnomeAnima.initialSkinName = animationInfo.AnimationName;
				// Resets the scale to 1 each time so an earlier rescale does not carry over.
				GnomeAnima.gameObject.transform.localScale = 1f * Vector3.one;
                		GnomeAnima.Initialize (true);
			}
	        	catch (System.Exception e)
            		{
				Debug.LogException(e);
             		}
		}
		public void Share( )
		{
			// Sends the unlocked level along with the button name and popup type.
			AnalyticsTracker.Instance.TrackPopupButtonClick("Share_button", this.GetType().Name, level);
			Manager.ShareManager.instance.ShareUnlockedGnome(level);
		}

		public void CloseButtonOn()
		{
            if (level == Manager.GameController.MiniGameUnlockLevel)
            {
                // Handlers go on onHide before ClosePopup, so the tutorials start after the popup
                // has hidden.
                onHide += () =>
                {
                    Manager.GameController.instance.TopAndBottomItemsPossitionCalc();
                    Manager.GameController.instance.ShowMiniGameUnlockedTutorial();
                };
            }
            
            if (level == Manager.GameController.GnomeBookUnlockLevel)
            {
                onHide += () =>
                {
                    Manager.GameController.instance.ShowGnomeBookUnlockedTutorial();
                };
            }

            // level + 1 > X is the same as level >= X, so notifications turn on at the unlock
            // level and every level after it.
            if (level + 1 > Manager.GameController.MiniGameUnlockLevel)
            {
                Manager.GameController.instance.MiniGameSlider.ActivateNotification();
            }
            
            if (level + 1 > Manager.GameController.GnomeBookUnlockLevel)
            {
                Manager.GameController.instance.gnomeBookPopup.ActivateNotification();
            }

            SettingsPopup.TapTicios();
			Manager.GameController.instance.ClosePopup(this);

			// Level 6 also sets the balloon config for double coin production.
			if (level ==6)
            {
				Manager.GameController.instance.doubleCoinProduction.SetBalloonIsSelectedConfig();
			}

			if (level == 7)
			{
				onHide += () =>
				{
				};
			}

			// Shows an interstitial only above level 5, and not on level 7 or on either unlock
			// level; for example, level 8 shows one unless it is an unlock level.
			if (level > 5 && level != 7 && level != Manager.GameController.MiniGameUnlockLevel && level != Manager.GameController.GnomeBookUnlockLevel)
				Manager.AdsManager.instance.ShowInterstititial();
			
			Manager.GameController.instance.ClosePopup(this);
				Manager.GameController.instance.Market.UnlockedNewGnomeLogicForFreeButton();
        }

		public void OpenButtonOn()
		{
			Manager.GameController.instance.OpenPopup(this);
		}


	}
}
