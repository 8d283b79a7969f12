/*
 * Shows one gnome in detail: its animation at 0.6 scale with the current upgrade skin, plus its
 * level, name and story. SetActiveGnomeAnimation stores the level, loads the animation entry with
 * that LevelId, fills the texts from the factory's lists at index lvl - 1 (level 1 uses entry 0),
 * opens the popup and then applies the skin.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Modules.SkeletonGraphic;
using Manager;

namespace UI
{
    public class GnomBookItemInfoPopup : Popup
    {
        public Text index;
        public SkeletonGraphic GnomeAnima;
        [Space] 
        public Text nameText;
        public Text storyText;

        private int level; 
        /// <summary>
        /// Opens the popup as it is, without loading a gnome.
        /// </summary>
        public override void OpenButtonOn()
        {
            GameController.instance.OpenPopup(this, true);
        }
        public void SetActiveGnomeAnimation(int lvl)
        {
            level = lvl;
            GnomeAnimationInfo animationInfo = GameController.instance.factory.GnomeAnimation.Find(x => x.LevelId == lvl);
                    
            if (animationInfo == null)
            {
                print("FUCKIN gnome not found (Evlerix :D)" + lvl);
            }

            // When no animation exists for the level, animationInfo is null and the first use below
            // throws; the catch swallows it and the popup stays closed.
            try
            {
                GnomeAnima.gameObject.SetActive(true);
                GnomeAnima.skeletonDataAsset = animationInfo.Data;
                GnomeAnima.initialSkinName = animationInfo.AnimationName;
                GnomeAnima.transform.localScale = 0.6f * Vector3.one;
                GnomeAnima.Initialize(true);
                index.text = lvl.ToString();
                nameText.text = GameController.instance.factory.namesByLevel[lvl - 1];
                storyText.text = GameController.instance.factory.descriptionByLevel[lvl - 1];
                GameController.instance.OpenPopup(this, true);
                SetSkinByUpgradeLevel();
            }
            catch{}
        }

        /// <summary>
        /// Level n above 1 uses the initial skin name plus "H" and n-1, but only if the skeleton
        /// data has that skin. The level is looked up with the index text, so that text must be
        /// filled first.
        /// </summary>
        private void SetSkinByUpgradeLevel()
        {
            int upgradeLevel = DataManager.instance.userData.gnomeUpgradeByLevel[index.text];
           
                if (upgradeLevel > 1)
                {
                    string animationName = GnomeAnima.initialSkinName + "H" + (upgradeLevel-1);
                    if (GnomeAnima.Skeleton.data.FindSkin(animationName) != null)
                    {
                        GnomeAnima.Skeleton.SetSkin(animationName);
                    }
                }
            GnomeAnima.Skeleton.SetToSetupPose();
            
        }

        /// <summary>
        /// Refills the texts from the stored level, which relies on SetActiveGnomeAnimation having
        /// set level before Start runs.
        /// </summary>
        void Start()
        {
            nameText.text = GameController.instance.factory.namesByLevel[level-1];
            storyText.text = GameController.instance.factory.descriptionByLevel[level-1];
        }

      
    }
}
