// How each scene of the build is made: the GameObjects and components the scripts expect, their
// serialized fields wired, and what the scene held (frame counts, masks, sprites, names, tags,
// colliders, positions). Art is a blank placeholder; Wiring fills every reference left unset.
using System;
using System.Collections.Generic;
using System.Linq;
using ClawVendingMachine;
using FX;
using Items;
using Manager;
using MiniGame;
using Spine.Asset_Types;
using Spine.Components;
using Spine.Modules.SkeletonGraphic;
using Timer;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// Builds each scene in code. Register maps a scene name to a builder. Each builder makes its
    /// own Wiring, creates and links the objects the scripts need, and then calls Fill so that
    /// every reference it left unset gets a generated object.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// There are 4 live frames and 28 reserve frames, 32 in all. They are laid out 4 to a row,
        /// 2.4 units apart, so they fill 8 rows.
        /// </summary>
        public const int ActiveFrames = 4, ReserveFrames = 28, Columns = 4;
        public const float FrameSpacing = 2.4f;

        /// <summary>
        /// The keys are the names the scenes are loaded by. "ClawVendingMachine" must match that
        /// scene's name exactly.
        /// </summary>
        public static void Register()
        {
            SceneManager.Builders["loading"] = Loading;
            SceneManager.Builders["main"] = MainScene;
            SceneManager.Builders["mini"] = Mini;
            SceneManager.Builders["ClawVendingMachine"] = Claw;
        }

        /// <summary>
        /// Writes an instance field by name through reflection, whether it is public or private.
        /// The lookup does not flatten the hierarchy, so a private field declared on a base class
        /// is not found. A name that matches nothing gives a null FieldInfo, and the SetValue call
        /// then throws.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// A sprite carrying only a name and a size, 1×1 by default.
        /// </summary>
        static Sprite Blank(string name, float w = 1f, float h = 1f) => new Sprite { name = name, size = new Vector2(w, h) };

        /// <summary>
        /// Each tuple records an event on an animation at a time. For example ("hit", "AxeHit",
        /// 0.6f) puts an AxeHit event on the hit animation at 0.6.
        /// </summary>
        public static SkeletonDataAsset Skeleton(string name, params (string anim, string evt, float time)[] events)
        {
            var a = new SkeletonDataAsset { name = name };
            a.Events.AddRange(events);
            return a;
        }

        /// <summary>
        /// The root is a UI node sized to the screen. Its Canvas, CanvasScaler and GraphicRaycaster
        /// are registered through Add, so later fields of those types in the scene resolve to this
        /// canvas.
        /// </summary>
        static Canvas MakeCanvas(Wiring w, string name = "Canvas")
        {
            var go = Wiring.Node(name, null, true);
            ((RectTransform)go.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            var canvas = w.Add<Canvas>(go);
            w.Add<CanvasScaler>(go);
            w.Add<GraphicRaycaster>(go);
            return canvas;
        }

        /// <summary>
        /// The camera sits at z = -10 and is tagged MainCamera. It is registered as the scene's
        /// shared Camera, so any Camera field that Fill meets points at it.
        /// </summary>
        static Camera MakeCamera(Wiring w, float size)
        {
            var go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.transform.position = new Vector3(0, 0, -10);
            var cam = w.Add<Camera>(go);
            cam.orthographicSize = size;
            return cam;
        }

        // ---- loading ----
        static void Loading(Scene scene)
        {
            // Each builder makes a new Wiring, so the shared-per-type map and the prefab template
            // holder belong to that scene alone.
            var w = new Wiring("loading");
            var canvas = MakeCanvas(w);
            w.Add<EventSystem>(new GameObject("EventSystem"));

            // Two managers share this one object. The first is given its reference to the second
            // by hand rather than left to Fill.
            var root = new GameObject("DataManager");
            var data = w.Add<DataManager>(root);
            var firebase = w.Add<FirebaseManager>(root);
            data.FirebaseManager = firebase;
            firebase.LoadingProgress = Wiring.Make<Slider>("LoadingProgress", canvas.transform);

            w.Add<UnityTimer>(new GameObject("UnityTimer"));
            var sound = new GameObject("SoundManager");
            var soundManager = w.Add<SoundManager>(sound);
            // The three sources are added directly, not through Add, so none becomes the scene's
            // shared AudioSource. Each field keeps the source it was given.
            soundManager.musicSource = sound.AddComponent<AudioSource>();
            soundManager.efxSource = sound.AddComponent<AudioSource>();
            soundManager.TimerSource = sound.AddComponent<AudioSource>();
            // The clips are named merge1, merge2 and merge3 (Range(1, 3) yields 1 to 3).
            soundManager.mergeSounds = Enumerable.Range(1, 3).Select(i => new AudioClip { name = "merge" + i }).ToList();
            w.Add<PopupManager>(new GameObject("PopupManager"));
            w.Add<NotificationSender>(new GameObject("NotificationSender"));
            w.Add<AnalyticsTracker>(new GameObject("AnalyticsTracker"));
            w.Add<FacebookManager>(new GameObject("FacebookManager"));
            w.Add<AppsFlyerManager>(new GameObject("AppsFlyerManager"));
            w.Add<SoomlaManager>(new GameObject("SoomlaManager"));

            // The ads live from loading on, with the consent popup on their own canvas.
            var ads = Wiring.Node("AdsManager", null, true);
            // The popup is made under this UI node, so it gets a RectTransform whatever its type.
            // The popup is then given a link back to the manager.
            var adsManager = w.Add<AdsManager>(ads);
            adsManager.GdprPopup = Wiring.Make<GDPRPopup>("GDPRPopup", ads.transform);
            adsManager.GdprPopup.AdsManager = adsManager;
            Wiring.Make<Text>("Text", adsManager.GdprPopup.transform).text = "We use ads. Accept personalised ads?";
            // The popup stays hidden until the manager shows it.
            adsManager.GdprPopup.gameObject.SetActive(false);
            // Fill runs last. Everything wired above is already set and is kept, and only the
            // fields still empty get generated objects.
            w.Fill();
        }

        // ---- main ----
        static void MainScene(Scene scene)
        {
            var w = new Wiring("main");
            var camera = MakeCamera(w, 9.7f);
            var canvas = MakeCanvas(w);
            w.Add<EventSystem>(new GameObject("EventSystem"));

            // GameController hangs under the canvas, so Node gives it a RectTransform.
            var gc = w.Add<GameController>(Wiring.Node("GameController", canvas.transform));
            gc.mainCamera = camera;
            // This must equal the size given to MakeCamera above (9.7). Otherwise the controller's
            // start size and the real camera disagree.
            gc.cameraStartSize = 9.7f;
            gc.uiCanvas = canvas;
            // The "black" color is black at 0.7 alpha. The "white" one is fully transparent black.
            gc.bgColorBlackColor = gcBlack;
            gc.bgColorWhiteColor = gcWhite;
            // The blocker is a 100×100 collider on its own object, switched off until the
            // controller turns it on.
            gc.touchBlocker = Wiring.Node("TouchBlocker", null).AddComponent<BoxCollider2D>();
            gc.touchBlocker.size = new Vector2(100, 100);
            gc.touchBlocker.gameObject.SetActive(false);
            gc.XPLevelSprite = Wiring.Make<Image>("XPLevelSprite", gc.transform);
            Wiring.Make<ParticleSystem>("StarParticles", gc.XPLevelSprite.transform);
            gc.mushrooms = Wiring.Node("Mushrooms", null).AddComponent<SpriteRenderer>();
            // The text template goes under the templates holder, not the canvas, because the
            // controller clones it.
            gc.PlusNumberPrefab = Wiring.Make<Text>("PlusNumber", w.Prefabs.transform);

            w.Add<TouchController>(new GameObject("TouchController"));
            w.Add<PremiumMembershipController>(new GameObject("PremiumMembershipController"));
            w.Add<AnalyticsTracker>(new GameObject("AnalyticsTracker"));
            w.Add<Purchaser>(new GameObject("Purchaser"));
            w.Add<ShareManager>(new GameObject("ShareManager"));
            w.Add<MiniGameLivesManager>(new GameObject("MiniGameLivesManager"));

            // Each helper registers its own managers in the shared map. Tutorial also needs the
            // canvas, so its masks and banners sit in UI space.
            Board(w);
            Factory(w);
            Barrel(w, canvas);
            Platforms(w);
            Effects(w);
            Tutorial(w, canvas);

            // The coin is placed at (0, -6, -1), with a collider so it can be touched. The
            // LockyCoin script and the popup both hold this same GameObject.
            var coin = Wiring.Node("LuckyCoin", null);
            coin.tag = "Package";
            coin.transform.position = new Vector3(0, -6, -1);
            coin.AddComponent<SpriteRenderer>().sprite = Blank("coin");
            coin.AddComponent<BoxCollider2D>();
            w.Add<LockyCoin>(coin).CoinGameobject = coin;
            gc.LuckyCoinPopup = Wiring.Make<LuckyCoinPopup>("LuckyCoinPopup", gc.transform);
            gc.LuckyCoinPopup.CoinGameobject = coin;
            // Registered as shared, so any other LuckyCoinPopup field in the scene gets this popup
            // rather than a second one. The popup and the coin both start hidden.
            w.Share(gc.LuckyCoinPopup);
            gc.LuckyCoinPopup.gameObject.SetActive(false);
            coin.SetActive(false);

            // Settings and SubscriptionModes run after Fill. They move objects that only Fill
            // creates, such as the settings popup and the subscription popup, and before Fill
            // those fields are still null.
            w.Fill();
            Settings(gc);
            SubscriptionModes(gc.SubscriptionPopup);
        }

        static void Board(Wiring w)
        {
            // The two lists are made here so that Fill, which fills only null fields, leaves them
            // as built.
            var fm = w.Add<FrameManager>(new GameObject("FrameManager"));
            fm.frames = new List<Frame>();
            fm.waitingFrames = new List<Frame>();
            for (int i = 0; i < ActiveFrames + ReserveFrames; i++)
            {
                var go = Wiring.Node("Frame" + i, fm.transform);
                // x = (column - 1.5) × 2.4 and y = 4 - row × 2.4, where row is integer division by
                // 4. For example, i = 5 gives column 1 and row 1, so (-1.2, 1.6). i = 0 gives
                // (-3.6, 4), and the last row sits at y = -12.8.
                go.transform.position = new Vector3((i % Columns - (Columns - 1) / 2f) * FrameSpacing, 4f - i / Columns * FrameSpacing, 0);
                var frame = go.AddComponent<Frame>();
                // The SpriteRenderer and BoxCollider2D are read back right after adding Frame.
                // This relies on adding Frame having brought them.
                go.GetComponent<SpriteRenderer>().sprite = Blank("frame", 2f, 2f);
                go.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
                go.GetComponent<BoxCollider2D>().isTrigger = true;
                frame.MiningParticles = Wiring.Make<ParticleSystem>("MiningParticles", go.transform);
                frame.Circle = Wiring.Make<SpriteRenderer>("Circle", go.transform);
                frame.Circle.gameObject.SetActive(false);
                // The first 4 frames go into the live list. The other 28 go into the waiting list
                // with their objects switched off.
                if (i < ActiveFrames) fm.frames.Add(frame);
                else
                {
                    fm.waitingFrames.Add(frame);
                    go.SetActive(false);
                }
            }
        }

        static void Factory(Wiring w)
        {
            var factory = w.Add<GnomeFactory>(new GameObject("GnomeFactory"));
            // All three skeletons carry the same AxeHit event at 0.6 of hit.
            factory.Dwarfs1 = Skeleton("Dwarfs1", ("hit", "AxeHit", 0.6f));
            factory.Dwarfs2 = Skeleton("Dwarfs2", ("hit", "AxeHit", 0.6f));
            factory.Dwarfs3 = Skeleton("Dwarfs3", ("hit", "AxeHit", 0.6f));

            // The template lives under the inactive templates holder. The tag Gnome is set on the
            // template, so every clone carries it.
            var prefab = Wiring.Node("Gnome", w.Prefabs.transform);
            prefab.tag = "Gnome";
            var gnome = prefab.AddComponent<Gnome>();
            prefab.AddComponent<SpriteRenderer>();
            prefab.AddComponent<BoxCollider2D>().size = new Vector2(1.6f, 1.6f);
            // On the body, where the finger holds a gnome placed on a frame (Gnome.SetFrame), so a drop
            // is caught by the frame under the finger alone.
            var trigger = Wiring.Node("Trigger", prefab.transform);
            trigger.transform.localPosition = new Vector3(0.1f, 0.71f, 0);
            trigger.tag = "GnomeTrigger";
            var tc = trigger.AddComponent<BoxCollider2D>();
            tc.isTrigger = true;
            tc.size = new Vector2(0.4f, 0.4f);
            var spine = Wiring.Node("Spine", prefab.transform);
            spine.AddComponent<MeshRenderer>();
            // The private state names are written through Set. "hit" is the animation the factory
            // skeletons carry AxeHit on.
            gnome._spineAnimation = spine.AddComponent<SkeletonAnimation>();
            Set(gnome, "_spineAnimationState", "hit");
            Set(gnome, "_jumpAnimationState", "jump");
            // The coin text is a separate template under the holder, not a child of the gnome. Its
            // image is its only child, which is why child 0 is read back.
            gnome.coinText = Wiring.Make<Text>("CoinText", w.Prefabs.transform);
            Wiring.Make<Image>("CoinImage", gnome.coinText.transform);
            gnome.coinImage = gnome.coinText.transform.GetChild(0).GetComponent<Image>();
            factory.gnomePrefab = gnome;
        }

        static void Barrel(Wiring w, Canvas canvas)
        {
            // The generator sits under the canvas, so Barrel, as its child, gets a RectTransform.
            // That is what makes the cast hold.
            var pg = w.Add<PackageGenerator>(Wiring.Node("PackageGenerator", canvas.transform));
            pg.barrel = (RectTransform)Wiring.Node("Barrel", pg.transform).transform;
            pg.barrel.gameObject.AddComponent<Image>();
            var trigger = pg.barrel.gameObject.AddComponent<EventTrigger>();
            // Pointer down and up on the barrel image call the generator's two handlers.
            trigger.Add(EventTriggerType.PointerDown, pg.BarrelDown);
            trigger.Add(EventTriggerType.PointerUp, pg.BarrelUp);
            // Five progress images, BarrelProgress1 to BarrelProgress5, sit under the barrel. Five
            // empty-barrel sprites are built the same way.
            pg.gnomeProgresses = Enumerable.Range(0, 5).Select(i => Wiring.Make<Image>("BarrelProgress" + (i + 1), pg.barrel)).ToList();
            pg.BarrelEmptySprites = Enumerable.Range(0, 5).Select(i => Blank("BarrelEmpty" + (i + 1))).ToArray();
            // One 1.6×1.6 sprite per PackageType name, in the order Enum.GetNames returns. A list
            // index therefore lines up with that order.
            pg.packageSprites = Enum.GetNames(typeof(PackageType)).Select(n => Blank(n, 1.6f, 1.6f)).ToList();

            var prefab = Wiring.Node("Package", w.Prefabs.transform);
            prefab.tag = "Package";
            prefab.AddComponent<Package>();
            // Reads back a BoxCollider2D that only the Package component could have added, then
            // sizes it 1.6×1.6 to match the sprite.
            prefab.GetComponent<BoxCollider2D>().size = new Vector2(1.6f, 1.6f);
            pg.packagePrefab = prefab;
        }

        static void Platforms(Wiring w)
        {
            var pm = w.Add<PlatformManager>(new GameObject("PlatformManager"));
            // Six platform sprites, 10.8×4. The current and next platforms start on sprites 0 and
            // 1, and platforms are 14 units apart in y.
            pm.platformSprites = Enumerable.Range(0, 6).Select(i => Blank("Platform" + i, 10.8f, 4f)).ToList();
            pm.bg = new GameObject("Background");
            pm.bgTop = new GameObject("BackgroundTop");
            pm.bgBottomOne = Wiring.Make<SpriteRenderer>("BackgroundBottom", null);
            pm.currentPlatform = Wiring.Make<SpriteRenderer>("CurrentPlatform", null);
            pm.currentPlatform.sprite = pm.platformSprites[0];
            pm.nextPlatform = Wiring.Make<SpriteRenderer>("NextPlatform", null);
            pm.nextPlatform.sprite = pm.platformSprites[1];
            pm.deltaY = 14f;
        }

        static void Effects(Wiring w)
        {
            var fx = w.Add<FXController>(new GameObject("FXController"));
            // Each of the five effect templates gets a SpriteRenderer and a ParticleSystem under
            // the holder. They are written to the private FxPrefabs list through Set.
            var list = new[] { "StarFlight", "SunBurst", "MergeCircleFX", "NewFrameAppear", "CoinsBurstFX" }
                .Select(n => { var go = Wiring.Node(n, w.Prefabs.transform); go.AddComponent<SpriteRenderer>(); go.AddComponent<ParticleSystem>(); return go; }).ToList();
            Set(fx, "FxPrefabs", list);
            var explosion = w.Add<ExplosionFX>(Wiring.Node("ExplodeFX", fx.transform));
            // The explosion's template is a Quad under the holder carrying QuadTransitionFX.
            explosion.FXPrefab = Wiring.Node("Quad", w.Prefabs.transform);
            explosion.FXPrefab.AddComponent<QuadTransitionFX>();
            fx.ExplodeFX = explosion;
        }

        static readonly Color gcBlack = new Color(0, 0, 0, 0.7f), gcWhite = new Color(0, 0, 0, 0);

        static void Tutorial(Wiring w, Canvas canvas)
        {
            var tm = w.Add<TutorialManager>(Wiring.Node("TutorialManager", canvas.transform));
            // Eleven masks in this order. The list index follows the array, and each mask is a
            // 300×300 image that starts hidden.
            var names = new[] { "StartMask", "FirstBarrelMask", "SecondBarrelMask", "TwoBarrelsMask", "BarrelMask", "ProgressBarMask", "ShopMask", "BuyMask", "MiniGameMask", "GnomeBookMask", "UpgradeMask" };
            tm.uiMasks = names.Select(n => (RectTransform)Wiring.Node(n, tm.transform, true).transform).ToList();
            foreach (var m in tm.uiMasks)
            {
                m.sizeDelta = new Vector2(300, 300);
                m.gameObject.AddComponent<Image>();
                m.gameObject.SetActive(false);
            }
            // The hints object hangs under the canvas, not under the manager. It is hidden on its
            // own.
            tm.HintsTutorial = w.Add<HintsTutorial>(Wiring.Node("HintsTutorial", canvas.transform));
            tm.HintsTutorial.gameObject.SetActive(false);
            tm.softMask = Wiring.Make<Scripts.Effects.SoftMaskScript>("SoftMask", tm.transform);
            tm.tutorialBanner = (RectTransform)Wiring.Node("TutorialBanner", tm.transform).transform;
            tm.TutorialBannerYellow = (RectTransform)Wiring.Node("TutorialBannerYellow", tm.transform).transform;
            tm.TutorialBannerYellow.gameObject.SetActive(false);
            // The yellow and white texts share the yellow banner, which starts hidden. The plain
            // text and the next button sit on the white banner.
            tm.tutorialText = Wiring.Make<TutorialText>("TutorialText", tm.tutorialBanner);
            tm.TutorialTextYellow = Wiring.Make<TutorialText>("TutorialTextYellow", tm.TutorialBannerYellow);
            tm.TutorialTextWhite = Wiring.Make<TutorialText>("TutorialTextWhite", tm.TutorialBannerYellow);
            tm.nextButton = Wiring.Make<Button>("NextButton", tm.tutorialBanner);
            tm.bgColorBlackColor = gcBlack;
            tm.bgColorWhiteColor = gcWhite;
            tm.YellowArrowColor = Color.white;
            // The whole tutorial starts switched off.
            tm.gameObject.SetActive(false);
            // Points each TutorialText at the Text found on its own object.
            foreach (var t in new[] { tm.tutorialText, tm.TutorialTextYellow, tm.TutorialTextWhite }) t.text = t.GetComponent<Text>();
            // The arrow and the hand are Images, so their transforms are RectTransforms and the
            // casts hold.
            tm.YellowArrowRectTransform = (RectTransform)Wiring.Make<Image>("YellowArrow", tm.transform).transform;
            tm.HintsTutorial.HandRectTransform = (RectTransform)Wiring.Make<Image>("Hand", tm.HintsTutorial.transform).transform;
        }

        /// <summary>
        /// The settings' links (placeholder addresses), and the language dropdown: a closed panel
        /// holding the buttons' content, whose button template sits, inactive, inside it.
        /// </summary>
        static void Settings(GameController gc)
        {
            var settings = gc.settingsPoppup;
            settings.FaceBookURL = "https://facebook.example/studio";
            settings.InstagramURL = "https://instagram.example/studio";
            settings.TwitterURL = "https://twitter.example/studio";
            settings.GamePlayMarketURL = "https://store.example/gnomes";
            // The content moves under the languages panel first, then the template moves under the
            // content. The template ends up inside the closed panel, with its local layout kept
            // because worldPositionStays is false.
            settings.LanguagesButtonsContent.SetParent(settings.LanguagesRectTransform, false);
            settings.LanguagesRectTransform.gameObject.SetActive(false);
            settings.LanguageButtonItemPrefab.transform.SetParent(settings.LanguagesButtonsContent, false);
            settings.LanguageButtonItemPrefab.gameObject.SetActive(false);
        }

        /// <summary>Each mode's texts sit under that mode's object, so only the mode shown is on screen.</summary>
        static void SubscriptionModes(SubscriptionPopup popup)
        {
            // The subscription texts and buttons move under the subscription mode object, keeping
            // their local layout.
            foreach (var c in new Component[] { popup.TryForFreeText, popup.TitleTextRectTransform, popup.BossImageBoxRectTransform, popup.ContentViewRectTransform,
                popup.FreeButtonRectTransform, popup.BlueButtonOneRectTransform, popup.BlueButtonTwoRectTransform })
                c.transform.SetParent(popup.SubscriptionModeGameObject.transform, false);
            // The timer, the price and the offer object move under the pack mode object. The
            // offer's coin text then goes inside the offer, so hiding either the pack mode or the
            // offer hides it.
            foreach (var c in new Component[] { popup.TimerText, popup.BuyButtonPriceText, popup.LimitedTimeOfferGameObject.transform })
                c.transform.SetParent(popup.PackModeGameObject.transform, false);
            popup.LimitedTimeOfferCoinText.transform.SetParent(popup.LimitedTimeOfferGameObject.transform, false);
        }

        // ---- mini ----
        static void Mini(Scene scene)
        {
            var w = new Wiring("mini");
            var camera = MakeCamera(w, 9.7f);
            var canvas = MakeCanvas(w);
            w.Add<EventSystem>(new GameObject("EventSystem"));
            w.Add<AnalyticsTracker>(new GameObject("AnalyticsTracker"));
            var mc = w.Add<MiniGameController>(new GameObject("MiniGameController"));
            // The controller sits at z = 5 behind a 100×100 collider that covers the play area.
            mc.transform.position = new Vector3(0, 0, 5);
            mc.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
            mc.MainCamera = camera;
            mc.UiCanvas = canvas.gameObject;
            mc.MiniCanvasScaler = canvas.GetComponent<CanvasScaler>();
            // The touch blocker is another 100×100 collider at z = -20, switched off until needed.
            mc.TouchBlocker = Wiring.Node("TouchBlocker", null).AddComponent<BoxCollider2D>();
            mc.TouchBlocker.size = new Vector2(100, 100);
            mc.TouchBlocker.transform.position = new Vector3(0, 0, -20);
            mc.TouchBlocker.gameObject.SetActive(false);
            mc.BgColorBlackColor = gcBlack;
            mc.BgColorWhiteColor = gcWhite;
            // The controller keeps the countdown's GameObject, not the component.
            var count = w.Add<OneTwoThree>(Wiring.Node("OneTwoThree", canvas.transform));
            mc.OneTwoThree = count.gameObject;
            mc.PausePopup = Wiring.Make<PausePopup>("PausePopup", canvas.transform);
            mc.ResultsPopup = Wiring.Make<ResultsPopup>("ResultsPopup", canvas.transform);
            // Both popups are shared so other fields of their types resolve to them. Both start
            // hidden.
            w.Share(mc.PausePopup);
            w.Share(mc.ResultsPopup);
            mc.PausePopup.gameObject.SetActive(false);
            mc.ResultsPopup.gameObject.SetActive(false);

            w.Add<MiniGameSettings>(Wiring.Node("MiniGameSettings", canvas.transform));

            var frames = w.Add<MiniFrameManager>(new GameObject("MiniFrameManager"));
            float[] rows = { 0f, 2.4f, -2.7f };
            frames.MiniFrames = Enumerable.Range(0, 9).Select(i =>
            {
                var go = Wiring.Node("Hole" + i, frames.transform);
                // x = (i mod 3 - 1) × 3.6 and y = rows[i / 3]. For example, hole 7 is at (0,
                // -2.7), and holes 3 to 5 sit at y = 2.4.
                go.transform.position = new Vector3((i % 3 - 1) * 3.6f, rows[i / 3], 0);
                go.AddComponent<SpriteRenderer>().sprite = Blank("hole", 2.4f, 2f);
                go.AddComponent<BoxCollider2D>().size = new Vector2(2.4f, 2f);
                return go.AddComponent<MiniFrame>();
            }).ToList();
            mc.Frames = frames;

            var generator = w.Add<GnomeGenerator>(new GameObject("GnomeGenerator"));
            // Both templates come from MiniGnomePrefab, with skeletons named after them.
            generator.HumsterPrefab = MiniGnomePrefab(w, "Humster");
            generator.GnomePrefab = MiniGnomePrefab(w, "MiniGnome");
            mc.Generator = generator;
            var factory = w.Add<GnomeFactory>(new GameObject("GnomeFactory"));
            // These skeletons carry no events, unlike the main scene's.
            factory.Dwarfs1 = Skeleton("Dwarfs1");
            factory.Dwarfs2 = Skeleton("Dwarfs2");
            factory.Dwarfs3 = Skeleton("Dwarfs3");
            mc.Factory = factory;
            w.Fill();
            // Runs after Fill, which made the three star images and the off sprite. Every star
            // starts on that off sprite.
            foreach (var star in mc.ScoreController.StarImages) star.sprite = mc.ScoreController.StarOffSprite;
        }

        static MiniGnome MiniGnomePrefab(Wiring w, string name)
        {
            // The template sits under the holder. Its collider, mesh renderer and skeleton are
            // stored on the MiniGnome so the script can reach them.
            var go = Wiring.Node(name, w.Prefabs.transform);
            var gnome = go.AddComponent<MiniGnome>();
            gnome.BoxCollider2D = go.AddComponent<BoxCollider2D>();
            var spine = Wiring.Node("Spine", go.transform);
            gnome.MeshRenderer = spine.AddComponent<MeshRenderer>();
            gnome.SpineAnimation = spine.AddComponent<SkeletonAnimation>();
            gnome.SpineAnimation.skeletonDataAsset = Skeleton(name);
            return gnome;
        }

        // ---- ClawVendingMachine ----
        static void Claw(Scene scene)
        {
            var w = new Wiring("claw");
            var canvas = MakeCanvas(w, "ClawCanvas");
            var claw = w.Add<ClawVendingMachineController>(Wiring.Node("ClawVendingMachineController", canvas.transform));
            // The helper tags this camera MainCamera. It is retagged Untagged here.
            claw.SceneCamera = MakeCamera(w, 9.7f);
            claw.SceneCamera.tag = "Untagged";
            // Three claw positions, 0, 300 and 600, each paired with a capsule sprite and a
            // CapsuleBottom image under its own Capsule0 to Capsule2 holder.
            claw.ClawPositions = new[] { 0, 300, 600 };
            claw.ClawBottomSprits = Enumerable.Range(0, 3).Select(i => Blank("Capsule" + i)).ToArray();
            claw.ClawBottomImages = Enumerable.Range(0, 3).Select(i => Wiring.Make<Image>("CapsuleBottom", Wiring.Node("Capsule" + i, claw.transform).transform)).ToArray();
            w.Fill();
        }
    }
}
