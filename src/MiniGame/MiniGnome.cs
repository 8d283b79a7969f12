/*
 * Controls one creature that pops out of a frame in the tap mini-game: a gnome, a hamster, an
 * armored hamster or a timer barrel. Setting Type picks the sprite, scale and collider. SetFrame
 * and SetAnitmationInfo both read that type to place the creature and load its Spine skeleton,
 * after which the rise animation leads into idle, which arms the lifetime. Update counts time, and
 * once the lifetime passes the creature falls and is handed back to the generator through Remove,
 * which also clears per-spawn state for reuse. A tap swings the hammer, and its callback applies a
 * score, a time bonus or a time penalty, while _isRemoving blocks a second effect as the creature
 * leaves.
 */
using System;
using System.Globalization;
using DG.Tweening;
using Firebase.Database;
using Manager;
using Spine;
using Spine.Components;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Timer;

namespace MiniGame
{
    public class MiniGnome : MonoBehaviour
    {
        [Header("Animation")]
        [SerializeField]
        [FormerlySerializedAs("_spineAnimation")]
        public SkeletonAnimation SpineAnimation;

        [SpineAnimation]
        [SerializeField]
        private string _spineAnimationState;

        [SpineAnimation]
        [SerializeField]
        private string _jumpAnimationState;

        [SerializeField]
        private SpriteRenderer _renderer;

        [SerializeField]
        private Sprite _hamsterSprite;

        [SerializeField]
        private Sprite _armoredHamsterSprite;

        [SerializeField]
        private Sprite _barrelSprite;

        [HideInInspector]
        public MiniFrame Frame;

        public GnomeType Type
        {
            get { return _type; }
            // The renderer is re-enabled first so that only the timer barrel ends up with a
            // visible sprite; the three creature kinds hide it and are drawn by the Spine mesh.
            // The timer's lifetime is set here because timers skip the idle animation that arms
            // the others.
            set
            {
                _type = value;
                _renderer.enabled = true;
                switch (_type)
                {
                    case GnomeType.Gnome:
                        _renderer.enabled = false;
                        // The gnome collider is the shared box scaled by 0.8, about 3.31 by 3.06,
                        // and sits lower than the hamsters' box.
                        BoxCollider2D.size = new Vector2(4.14f, 3.83f) * 0.8f;
                        BoxCollider2D.offset = new Vector2(0f, 1f);
                        break;
                    case GnomeType.Hamster:
                        _renderer.enabled = false;
                        _renderer.sprite = _hamsterSprite;
                        // _score is non-zero only after an armored hamster loses its helmet in
                        // HummerCallback. The idle then restarts with the no-helmet clips, and
                        // because _score is set, PlayIdleAnimation keeps the lifetime already
                        // running.
                        if (_score > 0)
                        {
                            PlayIdleAnimation();
                        }
                        transform.localScale = (0.7f) * Vector3.one;
                        BoxCollider2D.size = new Vector2(4.14f, 3.83f);
                        BoxCollider2D.offset = new Vector2(0f, 2.38f);
                        break;
                    case GnomeType.ArmoredHamster:
                        _renderer.enabled = false;
                        _renderer.sprite = _armoredHamsterSprite;
                        transform.localScale = (0.7f) * Vector3.one;
                        BoxCollider2D.size = new Vector2(4.14f, 3.83f);
                        BoxCollider2D.offset = new Vector2(0f, 2.38f);
                        break;
                    case GnomeType.Timer:
                        SetLifeTime();
                        _renderer.sprite = _barrelSprite;
                        SpineAnimation.gameObject.SetActive(false);
                        BoxCollider2D.size = new Vector2(4.14f, 3.83f);
                        BoxCollider2D.offset = new Vector2(0f, 1f);
                        break;
                }

                // A zero score marks a fresh spawn, so the coming-out sound doesn't replay when a
                // helmet loss switches the type to Hamster.
                if (_score == 0)
                {
                    SoundManager.Instance.PlaySingle(ComingOut, 0.6f);
                }
            }
        }


        public float TimerPlusTime { get; set; }

        public float GnomeMinusTime { get; set; }

        public int HamsterScore { get; set; }

        public int ArmoredHamsterScore { get; set; }

        /// <summary>
        /// SetLifeTime reads each min/max pair: the max applies at score 0 and shrinks linearly
        /// toward the min as the score nears the three-star threshold.
        /// </summary>
        public float HamsterMinLifeTime { get; set; }

        public float HamsterMaxLifeTime { get; set; }

        public float ArmoredHamsterMinLifeTime { get; set; }

        public float ArmoredHamsterMaxLifeTime { get; set; }

        public float TimerMinLifeTime { get; set; }

        public float TimerMaxLifeTime { get; set; }

        public float GnomeMinLifeTime { get; set; }

        public float GnomeMaxLifeTime { get; set; }

        public bool IsRemoving
        {
            get { return _isRemoving; }
            set { _isRemoving = value; }
        }

        public MeshRenderer MeshRenderer;

        public Material[] Materials;

        /// <summary>
        /// This large value keeps a fall from happening before SetLifeTime assigns the real
        /// lifetime. Update restores it after a fall so the fall fires once.
        /// </summary>
        private float _lifeTime = 1000;

        /// <summary>
        /// Update counts these seconds from the last Remove, and the lifetime is compared against
        /// them, so time spent before SetLifeTime runs also counts.
        /// </summary>
        private float _timeCounter;

        private bool _isRemoving;

        /// <summary>
        /// Zero for a fresh creature. It holds ArmoredHamsterScore once a helmet is knocked off,
        /// which marks the hamster as formerly armored and raises its hit score; Remove sets it
        /// back to zero.
        /// </summary>
        private int _score;

        public AudioClip ComingOut;
        public AudioClip GnomeHit;
        public AudioClip HumsterHit;
        public AudioClip TimerHit;
        public AudioClip ArmoredHumsterHit;

        public BoxCollider2D BoxCollider2D;
        private GnomeType _type;

        /// <summary>
        /// SetFrame computes this final spot, and SetPosition applies it a moment later.
        /// </summary>
        private Vector3 _initialPosition;

        /// <summary>
        /// Tuning values come from PlayerPrefs strings with defaults, written with a dot whatever the
        /// device's language; float.Parse and int.Parse throw on a stored string that is not a number.
        /// </summary>
        private void Awake() {
            HamsterMinLifeTime = float.Parse(PlayerPrefs.GetString("HamsterMinLifeTime", MiniGameSettings.DefaultHamsterLifeTimeMin), CultureInfo.InvariantCulture);
            HamsterMaxLifeTime = float.Parse(PlayerPrefs.GetString("HamsterMaxLifeTime", MiniGameSettings.DefaultHamsterLifeTimeMax), CultureInfo.InvariantCulture);
            ArmoredHamsterMinLifeTime = float.Parse(PlayerPrefs.GetString("ArmoredHamsterMinLifeTime", MiniGameSettings.DefaultArmoredHamsterLifeTimeMin), CultureInfo.InvariantCulture);
            ArmoredHamsterMaxLifeTime = float.Parse(PlayerPrefs.GetString("ArmoredHamsterMaxLifeTime", MiniGameSettings.DefaultArmoredHamsterLifeTimeMax), CultureInfo.InvariantCulture);
            TimerMinLifeTime = float.Parse(PlayerPrefs.GetString("TimerMinLifeTime", MiniGameSettings.DefaultTimerLifeTimeMin), CultureInfo.InvariantCulture);
            TimerMaxLifeTime = float.Parse(PlayerPrefs.GetString("TimerMaxLifeTime", MiniGameSettings.DefaultTimerLifeTimeMax), CultureInfo.InvariantCulture);
            GnomeMinLifeTime = float.Parse(PlayerPrefs.GetString("GnomeMinLifeTime", MiniGameSettings.DefaultGnomeLifeTimeMin), CultureInfo.InvariantCulture);
            GnomeMaxLifeTime = float.Parse(PlayerPrefs.GetString("GnomeMaxLifeTime", MiniGameSettings.DefaultGnomeLifeTimeMax), CultureInfo.InvariantCulture);
            TimerPlusTime = float.Parse(PlayerPrefs.GetString("TimerPlusTime", MiniGameSettings.DefaultTimerPlusTime), CultureInfo.InvariantCulture);
            GnomeMinusTime = float.Parse(PlayerPrefs.GetString("GnomeMinusTime", MiniGameSettings.DefaultGnomeMinusTime), CultureInfo.InvariantCulture);
            HamsterScore = int.Parse(PlayerPrefs.GetString("HamsterScore", MiniGameSettings.DefaultHamsterScore));
            ArmoredHamsterScore = int.Parse(PlayerPrefs.GetString("ArmoredHamsterScore", MiniGameSettings.DefaultArmoredHamsterScore));

        }

        private void Update()
        {
            // Nothing ages or falls after the game ends, so no misses are counted then.
            if(MiniGameController.Instance != null && MiniGameController.Instance.IsGameOver)
                return;

            _timeCounter += Time.deltaTime;
            // The check is skipped while the creature is leaving after a hit or a fall, so a
            // falling creature isn't made to fall again.
            if (!_isRemoving)
            {
                if (_timeCounter > _lifeTime)
                {
                    _lifeTime = 1000;
                    
                    PlayFallAnimation();
                }
            }
        }

        void SetLifeTime()
        {
            switch (_type)
            {
                case GnomeType.Hamster:
                    // Linear shrink with the score, e.g. max 3 s, min 1 s and score 2500 against a
                    // 5000 three-star score: 3 - 2 * 2500 / 5000 = 2 s. The product is a float, so
                    // the division doesn't truncate. The result isn't clamped, so 7500 gives 0 s.
                    _lifeTime = HamsterMaxLifeTime - (HamsterMaxLifeTime - HamsterMinLifeTime) * MiniGameController.Instance.ScoreController.Score / ScoreController.ThreeStarScore;
                    break;
                
                case GnomeType.ArmoredHamster:
                    _lifeTime = ArmoredHamsterMaxLifeTime - (ArmoredHamsterMaxLifeTime - ArmoredHamsterMinLifeTime) * MiniGameController.Instance.ScoreController.Score / ScoreController.ThreeStarScore;
                    break;
                
                case GnomeType.Timer:                   
                    _lifeTime = TimerMaxLifeTime - (TimerMaxLifeTime - TimerMinLifeTime) * MiniGameController.Instance.ScoreController.Score / ScoreController.ThreeStarScore;
                    break;
                
                case GnomeType.Gnome:
                    _lifeTime = GnomeMaxLifeTime - (GnomeMaxLifeTime - GnomeMinLifeTime) * MiniGameController.Instance.ScoreController.Score / ScoreController.ThreeStarScore;
                    break;
            }
        }

        void SetAnimationActive()
        {
            SpineAnimation.gameObject.SetActive(true);
        }

        /// <summary>
        /// Reactivates the Spine object, which the timer type hides, then swaps in the skeleton
        /// data and rebuilds it with Initialize(true) so the new asset takes effect. Gnomes are
        /// drawn at 0.5 scale and everything else at 0.4. An exception while building or skinning
        /// hides the Spine object instead of propagating, and the loop settings and rise animation
        /// below still run.
        /// </summary>
        public void SetAnitmationInfo(GnomeAnimationInfo animInfo)
        {
            SetAnimationActive();
            SpineAnimation.skeletonDataAsset = animInfo.Data;


            SpineAnimation.transform.localScale = ((_type == GnomeType.Gnome ? 0.5f : 0.4f))*Vector3.one;
            
            try
            {
                SpineAnimation.Initialize(true);
                if (_type == GnomeType.Gnome)
                {
                    // Only gnomes use skins: AnimationName is the base skin, which the upgrade
                    // level may then replace.
                    SpineAnimation.Skeleton.SetSkin(animInfo.AnimationName);
                    SetSkinByUpgradeLevel(animInfo);
                }
            }
            catch (Exception e)
            {
                
                Debug.Log("set animation off = "+e.Message);
                SpineAnimation.gameObject.SetActive(false);
            }

            SpineAnimation.loop = true;
            SpineAnimation.clearStateOnDisable = true;
            
            PlayUpAnimation();
        }

        void SetSkinByUpgradeLevel(GnomeAnimationInfo info)
        {
            // The upgrade level is looked up with the level id as a string key.
            int upgradeLevel = DataManager.instance.userData.gnomeUpgradeByLevel[info.LevelId.ToString()];

            if (upgradeLevel > 1)
            {
                // Level n picks the skin with suffix H(n-1), e.g. base "Base" at level 3 gives
                // "BaseH2". Level 1 or lower keeps the base skin, and a missing variant is logged
                // while the base skin stays.
                string skinName = info.AnimationName + "H" + (upgradeLevel - 1);

                if (SpineAnimation.Skeleton.Data.FindSkin(skinName) != null)
                {
                    SpineAnimation.Skeleton.SetSkin(skinName);
                }
                else
                {
                     Debug.Log(skinName+": not found");
                    
                }
            }

            // Runs even when the skin didn't change, so the current skin's attachments always
            // show.
            SpineAnimation.Skeleton.SetToSetupPose();
        }

        public void SetFrame(MiniFrame frame)
        {
            // Links creature and frame both ways; Remove clears the frame's side.
            Frame = frame;
            if (frame != null)
            {
                frame.Gnome = this;
                var x = frame.transform.position.x;
                // The foot point is the frame's bottom edge plus 0.29, then shifted per type. E.g.
                // frame centre y 2 and height 3 give 2 - 1.5 + 0.29 = 0.79; a hamster then moves
                // to x - 0.1, y -0.09, and a gnome to y 0.201.
                var y = frame.transform.position.y - frame.Size.y / 2 + 0.29f;

                 if (_type == GnomeType.ArmoredHamster || _type == GnomeType.Hamster)
                {
                    x -= 0.1f;
                    y -= 0.88f;
                }
                else if(_type == GnomeType.Gnome)
                {
                    y -= 0.589f;
                }


                _initialPosition = new Vector3(x, y, -3);
                // The creature is parked far to the side and moved into place 0.02 s later.
                // SetPosition is invoked by its name string, so renaming it breaks the move.
                transform.position = new Vector3(232323, y, 0);
                Invoke("SetPosition", 0.02f);
                // The parked position keeps the final height, which sets the sorting order.
                SetSortingOrderByY();

            }
        }
        void SetPosition() {
            transform.position = _initialPosition;
        }
        
        public void SetSortingOrderByY()
        {
            // Lower creatures draw on top: y 0.79 gives order -79, and y -0.09 gives 9 because the
            // cast truncates toward zero. The Spine mesh and the sprite always get the same order.
            MeshRenderer.sortingOrder = -(int)(transform.position.y * 100);
            _renderer.sortingOrder = -(int) (transform.position.y * 100);
        }

        public void PlayFallAnimation()
        {
            // A hamster of either kind that escapes counts as a miss; letting a gnome go does not.
            // Timer barrels have no fall clip and are removed at once.
            if (_type != GnomeType.Timer)
            {
                if (_type != GnomeType.Gnome)
                    MiniGameController.Instance.ScoreController.ItemsMissCount++;
                PlayDownAnimation();
            }
            else
            {
                Remove();
            }
        }

        public void PlayJumpAnimation()
        {
            // Plays no clip. A hit timer adds TimerPlusTime to the clock and shows it truncated,
            // e.g. 5.7 adds 5.7 s but shows +5s, then the barrel is removed right away.
            if (Type == GnomeType.Timer)
            {
                MiniGameController.Instance.TimeManager.TimeCounter += TimerPlusTime;
                DrawPlusTime((int)TimerPlusTime);
            }
            _isRemoving = true;

            Remove();
        }

        private bool _isHummering;

        public bool IsHummering
        {
            get
            { 
                return _isHummering;
            }
            set
            {
                _isHummering = value;
            }
        }

        public void OnMouseDown()
        {
            if(MiniGameController.Instance.IsGameOver)
                return;

            if (!_isRemoving)
            {
                // Unity calls OnMouseDown for a click or touch on this collider. While the
                // creature is still up, the hammer's callback applies the hit; while it is
                // leaving, the hammer still swings but gets no callback, so nothing is scored.
                MiniGameController.Instance.ShowHummerAnimation(Frame, HummerCallback);
            }
            else
            {
                MiniGameController.Instance.ShowHummerAnimation(Frame);
            }

             _isHummering = true;
        }

        private void HummerCallback()
        {
            // Checked again because the creature may have started falling between the tap and the
            // end of the hammer swing.
            if (!_isRemoving)
            {
                if (Type == GnomeType.ArmoredHamster && _score == 0)
                {
                    // The first hit on an armored hamster only knocks the helmet off. _score must
                    // be set before Type so the setter restarts idle without recomputing the
                    // lifetime, and the helmet clip is set after so it replaces that idle. The
                    // return leaves scoring to the next hit.
                    _score = ArmoredHamsterScore;
                    Type = GnomeType.Hamster;
                    MiniGameController.Instance.ShakeCamera();
                    MiniGameController.Instance.PlayKaskaAnimation(Frame);
                    PlayHitHelmetAnimation();
                    SoundManager.Instance.PlaySingle(ArmoredHumsterHit);
                    return;
                }
                
                if(Type == GnomeType.Timer)
                {
                    PlayJumpAnimation();
                    MiniGameController.Instance.ShakeCamera();
                    SoundManager.Instance.PlaySingle(TimerHit);
                }
                else
                {
                    if (Type == GnomeType.Hamster)
                    {
                        MiniGameController.Instance.ScoreController.ItemsHitCount++;
                        // A formerly armored hamster pays the larger of the two scores, e.g.
                        // armored 300 and hamster 100 give 300. A plain hamster has _score 0 and
                        // pays HamsterScore.
                        int score = _score > HamsterScore ? _score : HamsterScore;
                        DrawPlusTime(score, false);
                        MiniGameController.Instance.ScoreController.Score += score;
                        SoundManager.Instance.PlaySingle(HumsterHit);
                        
                    }
                    else
                    {
                        // Hitting a gnome plays its sound here; PlayHitAnimation applies the time
                        // penalty.
                        SoundManager.Instance.PlaySingle(GnomeHit);
                    }
                    PlayHitAnimation();
                    MiniGameController.Instance.ShakeCamera();
                }
            }
        }

        public void Remove()
        {
            // Puts pooled state back for the next spawn before handing the object to the
            // generator. Frame must still be set, since this clears its Gnome link.
            if (SpineAnimation != null && SpineAnimation.AnimationState != null)
                SpineAnimation.AnimationState.TimeScale = 1;
            _timeCounter = 0;
            _score = 0;
            _isRemoving = false;
            Frame.Gnome = null;
            transform.localScale = Vector3.one;
            MiniGameController.Instance.Generator.DestroyGnome(this);
        }

        private void DrawPlusTime(int time, bool isTime = true)
        {
            var plusTime = MiniGameController.Instance.GetPlusTime();
            plusTime.gameObject.SetActive(true);
            SetCoinsPositoion(plusTime.rectTransform);
            // Builds signed text: 5 gives "+5s"; -3 first becomes "--3s" and the extra sign is cut
            // to give "-3s"; 0 becomes "0s"; a score of 300 with isTime false gives "+300".
            char sign = time > 0 ? '+' : '-';
            string strTime = string.Format("{0}{1}{2}", sign, time, (isTime ? "s" : string.Empty));
            if (time <= 0)
                strTime = strTime.Remove(0, 1);
            plusTime.text = strTime;
            plusTime.color = time > 0 ? new Color(100f / 255, 1f, 0f) : Color.red;
            plusTime.DOFade(1, 0);
            plusTime.DOFade(0f, 0.3f).SetDelay(0.65f);
            // Alpha is forced to 1 and fades out over 0.3 s after a 0.65 s delay, while the text
            // rises 180 units times its scale over 1.3 s. At the end the text is made opaque
            // again, hidden and returned to PlusTimePool for reuse.
            plusTime.rectTransform.DOAnchorPosY(180f * plusTime.rectTransform.localScale.x, 1.3f).SetRelative(true).SetEase(Ease.OutQuart).OnComplete(()=>
            {
                plusTime.DOFade(1, 0);
                plusTime.gameObject.SetActive(false);

                MiniGameController.Instance.PlusTimePool.Add(plusTime);
            });
        }

        public void SetCoinsPositoion(RectTransform rt)
        {
            if (Frame == null) return;
            // The point one world unit above the creature becomes viewport coordinates (0 to 1),
            // is scaled to the canvas size and shifted back by half of it, which suits an element
            // anchored at the canvas centre. E.g. viewport (0.5, 0.75) on a 1080 by 1920 canvas
            // gives (0, 480).
            Vector3 viewportPosition = MiniGameController.Instance.MainCamera.WorldToViewportPoint(new Vector2(transform.position.x, transform.position.y + 1));
            Vector2 sizeDelta = MiniGameController.Instance.UiCanvas.GetComponent<RectTransform>().sizeDelta;
            Vector2 offs = new Vector2(sizeDelta.x / 2, sizeDelta.y / 2);

            rt.anchoredPosition = new Vector2(viewportPosition.x * sizeDelta.x, viewportPosition.y * sizeDelta.y) - offs;
        }

        private void PlayUpAnimation()
        {
            // Plain hamsters use the no-helmet clip, and armored hamsters and gnomes use UP. When
            // the one-shot rise completes, idle starts and arms the lifetime.
            string animName = _type == GnomeType.Hamster ? "UPnoHelmet" : "UP";
            SpineAnimation.AnimationState.SetAnimation(0, animName, false).Complete += delegate (TrackEntry entry) 
            {
                PlayIdleAnimation();
            };
        }

        private void PlayDownAnimation()
        {
            // A tap during the fall doesn't hit: the creature is already leaving.
            _isRemoving = true;
            var animName = _type == GnomeType.Hamster ? "DOWNnoHelmet" : "DOWN";
            SpineAnimation.AnimationState.SetAnimation(0, animName, false);
            // Removal is timed to the clip, 0.4 s for gnomes and 0.5 s for the others, and is
            // invoked by name.
            var timeToRemove = _type == GnomeType.Gnome ? 0.4f : 0.5f;
            Invoke("Remove", timeToRemove);
        }

        private void PlayHitAnimation()
        {
            if (Type == GnomeType.Gnome)
            {
                // Hitting a gnome costs GnomeMinusTime seconds, and TimeManager ends the game if
                // that drops the clock below zero.
                MiniGameController.Instance.TimeManager.TimeCounter -= GnomeMinusTime;
                DrawPlusTime(-(int)GnomeMinusTime);
            }
            _isRemoving = true;

            // Hamsters play their own hit clip, while a hit gnome reuses the fall clip.
            var animName = _type == GnomeType.Hamster ? "hit" : "DOWN";
            SpineAnimation.AnimationState.SetAnimation(0, animName, false);
            Invoke("Remove", 0.5f);
        }


        private void PlayHitHelmetAnimation()
        {
            SpineAnimation.AnimationState.SetAnimation(0, "HIThelmet", false);
        }

        private void PlaySteallAnimation()
        {
            SpineAnimation.AnimationState.SetAnimation(0, "steall", false);
        }

        private void PlayIdleAnimation()
        {
            // Timer barrels have no idle, since the Type setter already set their lifetime. The
            // lifetime is recomputed from the current score only for a fresh creature, so a
            // hamster that lost its helmet keeps its running countdown.
            if (_type != GnomeType.Timer)
            {
                if(_score == 0)
                    SetLifeTime();
                string animName = _type == GnomeType.Hamster ? "IDLEnoHelmet" : "IDLE";
                SpineAnimation.AnimationState.SetAnimation(0, animName, false);
            }
            SpineAnimation.loop = true;
        }
    }
}
