using DG.Tweening;
using Manager;
using UnityEngine;

namespace Items
{
    /// <summary>
    /// What a package on the board holds: a chest gives a gnome, a gift opens the spinner, a
    /// joystick the claw vending machine and a camera the camera popup.
    /// </summary>
    public enum PackageType
    {
        CHEST,
        GIFT,
        JOYSTICK,
        CAMERA
    }

    /// <summary>
    /// A chest or gift on a board frame. It is pooled by PackageGenerator, locks the frame it stands
    /// on, is saved through GameController.SavePackageInFrame and opens on a tap.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(BoxCollider2D))]
    public class Package : MonoBehaviour
    {
        public static class Types
        {
            public const PackageType Chest = PackageType.CHEST;
        }

        public PackageType type;
        public int level;
        public bool isFromShop;
        public bool isRewardGift;
        public Frame frame;

        private bool _isTouched;
        private bool _followFrame;
        private Tween _idleTween;

        public void Init(PackageType type, bool isFromShop, int level)
        {
            this.type = type;
            this.isFromShop = isFromShop;
            this.level = level;
            isRewardGift = false;

            var sprites = GameController.instance.packageGenerator.packageSprites;
            if (sprites != null && (int) type < sprites.Count)
            {
                GetComponent<SpriteRenderer>().sprite = sprites[(int) type];
            }

            if (type == PackageType.CAMERA)
            {
                GnomeFactory.IsCameraCreated = true;
            }
        }

        /// <summary>
        /// A reward chest keeps its flag in isGiftsInFrames when saved.
        /// </summary>
        public void RewardSettingsSet()
        {
            isRewardGift = true;
        }

        public void SetFrame(Frame frame, bool isNew = false, bool isRewardGift = false)
        {
            if (this.frame != null && this.frame != frame && (this.frame.Package == this || this.frame.Package == null))
            {
                this.frame.Unlock();
            }

            this.frame = frame;
            frame.Gnome = null;
            frame.Lock(this);
            Place();
            GameController.instance.SavePackageInFrame(this, frame, isRewardGift || this.isRewardGift);
        }

        private void Place()
        {
            transform.position = new Vector3(frame.transform.position.x,
                frame.transform.position.y - frame.size.y / 2 + 0.35f, -2);
        }

        public void PlayIdleAnimation()
        {
            if (_idleTween != null) _idleTween.Kill();
            transform.localScale = Vector3.one;
            _idleTween = transform.DOScale(new Vector3(1.05f, 0.95f, 1f), 0.6f).SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);
        }

        /// <summary>
        /// During a platform move the package rides along with its frame until it lands.
        /// </summary>
        public void PlayJumpAnimation()
        {
            _followFrame = true;
        }

        public void PlayLandAnimation()
        {
            _followFrame = false;
            if (frame != null) Place();
            transform.DOScale(new Vector3(1.15f, 0.85f, 1f), 0.15f).SetLoops(2, LoopType.Yoyo)
                .OnComplete(PlayIdleAnimation);
        }

        private void Update()
        {
            if (_followFrame && frame != null) Place();
        }

        void TouchDown(Vector2 position)
        {
            _isTouched = false;
            if (GameController.instance.freezeGame)
                return;
            if (GameController.instance.touchBlocker.gameObject.activeSelf)
                return;
            if (GameController.instance.tutorialManager.tutorialBanner.gameObject.activeInHierarchy &&
                GameController.instance.BlockTouchForTutorial())
                return;

            _isTouched = true;
        }

        void TouchMoved(Vector2 position)
        {
        }

        void TouchEnded()
        {
            if (!_isTouched || GameController.instance.freezeGame)
                return;
            _isTouched = false;
            Open();
        }

        /// <summary>
        /// Forgets the saved entry, returns to the pool and hands out what the package holds. A
        /// gift or joystick keeps its frame locked until its reward gnome lands there.
        /// </summary>
        public void Open()
        {
            var game = GameController.instance;
            int frameIndex = game.frameManager.frames.IndexOf(frame);
            var openedFrame = frame;
            frame = null;

            if (type == PackageType.CHEST)
            {
                DataManager.instance.userData.chestsInFrames.Remove(frameIndex.ToString());
                DataManager.instance.userData.isGiftsInFrames.Remove(frameIndex.ToString());
                DataManager.instance.UpdateAchievementProgress(AchievementData.UNPACKER_BRONZE, 1);
            }
            else
            {
                DataManager.instance.RemoveGiftData(frameIndex);
            }

            if (type == PackageType.GIFT || type == PackageType.JOYSTICK)
            {
                gameObject.SetActive(false);
            }
            else
            {
                openedFrame.Unlock();
                game.packageGenerator.DestroyPackage(this);
            }

            switch (type)
            {
                case PackageType.CHEST:
                    game.factory.CreateGnome(level, frameIndex);
                    break;
                case PackageType.GIFT:
                    DataManager.instance.UpdateAchievementProgress(AchievementData.MYSTERY_HERO, 1);
                    game.ShowSpinner(openedFrame, level, isFromShop);
                    break;
                case PackageType.JOYSTICK:
                    DataManager.instance.UpdateAchievementProgress(AchievementData.MYSTERY_HERO, 1);
                    game.ClawVendingMachinePopup.Level = level;
                    game.ClawVendingMachinePopup.FrameIndex = frameIndex;
                    game.ClawVendingMachinePopup.OpenButtonOn();
                    break;
                case PackageType.CAMERA:
                    GnomeFactory.IsCameraCreated = false;
                    game.CameraPopup.OpenButtonOn();
                    break;
            }

            DataManager.instance.SynchLocalProgress();
        }
    }
}
