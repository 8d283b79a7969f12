// The Unity player's part: it keeps the phone's data folder, loads the first scene, runs 60 frames a
// simulated second, turns commands into touches, clicks and focus changes, and prints the screen as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Items;
using Manager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Start
{
    public static class Player
    {
        /// <summary>
        /// Every simulated second is this many fixed steps of 1/60 second.
        /// </summary>
        public const int Fps = 60;
        /// <summary>
        /// The game's assembly, scanned for types and static fields.
        /// </summary>
        static readonly Assembly Game = typeof(GameController).Assembly;
        /// <summary>
        /// Values of the game's static fields captured on the first boot; later boots restore them.
        /// </summary>
        static Dictionary<FieldInfo, object> statics;
        /// <summary>Simulated seconds from launch until the main scene was up.</summary>
        public static float MainLoadedAfter;

        /// <summary>Starts the game on the data folder, as a phone launching it: runs loading until main is up.</summary>
        public static void Boot(string dataDir)
        {
            // The data folder holds the prefs file and the cloud file, so every launch on the same
            // folder sees the earlier saves.
            Directory.CreateDirectory(dataDir);
            ResetStatics();
            Application.DataPath = dataDir;
            PlayerPrefs.Open(Path.Combine(dataDir, "playerprefs.json"));
            Firebase.Database.FirebaseDatabase.File = Path.Combine(dataDir, "cloud.json");
            Scenes.Register();
            // Invariant culture keeps number parsing and printing the same on every machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Engine.Run(() => SceneManager.LoadFirst("loading"));
            // Loading gets at most 10 × 60 = 600 frames, ten simulated seconds, to reach the main
            // scene.
            for (int i = 0; i < 10 * Fps && SceneManager.GetActiveScene().name != "main"; i++) Frame();
            MainLoadedAfter = Time.time;
            // Half a second more is 30 frames, for start-up work after main becomes active.
            Wait(0.5f);
        }

        /// <summary>A new run of the player in the same process starts from the game's first static state.</summary>
        static void ResetStatics()
        {
            // Every engine object and tween from the earlier run is cleared before the statics are
            // reset.
            foreach (var o in Engine.AllObjects()) Engine.DestroyNow(o);
            Engine.Reset();
            DG.Tweening.DOTween.Clear();
            // Only writable statics are taken: const and readonly fields are left as they are.
            var fields = Game.GetTypes().Where(t => !t.IsGenericTypeDefinition)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly).ToList();
            if (statics == null)
            {
                // Class constructors run first, so the snapshot holds the initialized values.
                foreach (var t in Game.GetTypes()) System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                statics = fields.ToDictionary(f => f, f => f.GetValue(null));
                return;
            }
            foreach (var f in fields)
            {
                var v = statics[f];
                // A collection is replaced by a new empty one of the same type so that runs share
                // no contents; other values are put back as they were captured.
                f.SetValue(null, v is ICollection ? Activator.CreateInstance(v.GetType()) : v);
            }
        }

        public static void Frame() => Engine.Step(1f / Fps);

        public static void Wait(float seconds)
        {
            // Seconds are rounded to frames: 0.5 gives 30, and 0.01 gives 1.
            for (int i = 0, n = (int)Math.Round(seconds * Fps); i < n; i++) Frame();
        }

        /// <summary>Runs one command line; returns what it prints.</summary>
        public static string Execute(string line)
        {
            // The line splits into at most three parts, so the third keeps its spaces: "type Name
            // hello world" gives type, Name and "hello world".
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            // Every command except show and quit needs a target. wait needs a number, and click
            // needs Type[index].Method, checked before anything runs.
            if (parts.Length < 2 && parts[0] != "show" && parts[0] != "quit"
                || parts[0] == "wait" && !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                || parts[0] == "click" && !ClickTarget.IsMatch(parts[1]))
                return "incomplete command: " + line;
            string result = "";
            switch (parts[0])
            {
                case "show": return Show();
                case "wait": Wait(float.Parse(parts[1], CultureInfo.InvariantCulture)); break;
                // The call runs inside the engine, and one frame follows so its effects show.
                case "click": Engine.Run(() => result = Click(parts[1], parts.Length > 2 ? parts[2] : null)); Frame(); break;
                // A tap is a touch that begins and ends on the same target.
                case "tap": return Touch(parts[1], parts[1]);
                case "drag": return Touch(parts[1], parts.Length > 2 ? parts[2] : parts[1]);
                case "down": return Pointer(parts[1], EventTriggerType.PointerDown);
                case "up": return Pointer(parts[1], EventTriggerType.PointerUp);
                case "type": Engine.Run(() => result = TypeText(parts[1], parts.Length > 2 ? parts[2] : "")); Frame(); break;
                case "focus":
                    // Focus on sends focus true and pause false; any other word sends the
                    // opposite.
                    Engine.Run(() => Engine.SendToAll("OnApplicationFocus", parts[1] == "on"));
                    Engine.Run(() => Engine.SendToAll("OnApplicationPause", parts[1] != "on"));
                    Frame();
                    break;
                case "quit": Quit(); break;
                default: return "unknown command: " + parts[0];
            }
            return result;
        }

        public static void Quit()
        {
            // Objects get the quit message before prefs are written, so whatever they save on quit
            // is kept.
            Engine.Run(() => Engine.SendToAll("OnApplicationQuit"));
            PlayerPrefs.Save();
        }

        // ---- commands ----
        static Type FindType(string name) =>
            Game.GetTypes().Concat(typeof(Engine).Assembly.GetTypes()).FirstOrDefault(t => t.Name == name || t.FullName == name);

        /// <summary>
        /// Components on active objects of the type or any subtype, in the engine's object order.
        /// </summary>
        public static List<Component> Active(Type t) =>
            Engine.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>()).Where(t.IsInstanceOfType).ToList();

        /// <summary>
        /// Accepts targets such as "Package[2].Open" or "UI.WelcomeBackPopup.CloseButtonOn".
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex ClickTarget = new System.Text.RegularExpressions.Regex(@"^[\w.]+(\[\d+\])?\.\w+$");

        static string Click(string target, string arg)
        {
            // The last dot splits type from method; "Package[2].Open" gives type Package, index 2,
            // method Open.
            int dot = target.LastIndexOf('.');
            string typeName = target.Substring(0, dot), method = target.Substring(dot + 1);
            int index = 0;
            int br = typeName.IndexOf('[');
            if (br >= 0)
            {
                index = int.Parse(typeName.Substring(br + 1, typeName.IndexOf(']') - br - 1));
                typeName = typeName.Substring(0, br);
            }
            var type = FindType(typeName);
            if (type == null) return "no type " + typeName;
            // Purchase-result methods are refused, so the store flow is the only way to reach
            // them.
            if (method.EndsWith("Success") || typeof(PremiumMembershipController).IsAssignableFrom(type) && method.Contains("Subscribe"))
                return $"{typeName}.{method} is the store's answer to a paid purchase: buy through the store";
            var list = Active(type);
            // With too few active matches, the index is counted again over all objects that are
            // not templates, including inactive ones.
            if (index >= list.Count) list = Engine.AllObjects().Where(g => !Wiring.IsTemplate(g))
                .SelectMany(g => g.GetComponents<Component>()).Where(type.IsInstanceOfType).ToList();
            if (index >= list.Count) return $"no {typeName}[{index}]";
            // Among overloads of that name, the one whose parameter count is closest to the number
            // of given arguments, 0 or 1, is chosen.
            var m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static)
                .Where(x => x.Name == method).OrderBy(x => Math.Abs(x.GetParameters().Length - (arg == null ? 0 : 1))).FirstOrDefault();
            if (m == null) return $"no method {typeName}.{method}";
            var ps = m.GetParameters();
            object[] args;
            // Only the first parameter takes the argument; the rest take their default value or
            // null.
            try { args = ps.Select((p, i) => i == 0 && arg != null ? Convert(arg, p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : null).ToArray(); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException) { return $"{arg} is no argument of {typeName}.{method}"; }
            // Static methods are invoked without an instance. An exception thrown by the method is
            // logged, and the command still prints nothing.
            try { m.Invoke(m.IsStatic ? null : list[index], args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return "";
        }

        static object Convert(string s, Type t)
        {
            // Enums parse by member name, and other types convert with invariant culture.
            if (t.IsEnum) return Enum.Parse(t, s);
            if (t == typeof(string)) return s;
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static string TypeText(string name, string text)
        {
            // The first active InputField with that exact object name is used.
            var field = Active(typeof(InputField)).Cast<InputField>().FirstOrDefault(f => f.name == name);
            if (field == null) return name + " is not on the screen";
            field.text = text;
            // onEndEdit is fired by hand, as when a player finishes editing.
            field.onEndEdit.Invoke(text);
            return "";
        }

        static string Pointer(string name, EventTriggerType type)
        {
            var trigger = Active(typeof(EventTrigger)).Cast<EventTrigger>().FirstOrDefault(t => t.name == name);
            if (trigger == null) return name + " is not on the screen";
            // The raycast result names the trigger's own object, so handlers that read the hit
            // object see it.
            var data = new PointerEventData(EventSystem.current) { pointerCurrentRaycast = new RaycastResult { gameObject = trigger.gameObject } };
            Engine.Run(() => trigger.Fire(type, data));
            Frame();
            return "";
        }

        /// <summary>
        /// Where a target is on the screen, or null when it isn't there: frame:N is the frame that
        /// `show` numbers N (past the open frames, a locked one), else an active GameObject's name.
        /// </summary>
        public static Vector2? ScreenPoint(string target)
        {
            var t = Target(target);
            if (t == null) return null;
            // UI positions are offset by half the screen; world objects go through the main
            // camera.
            if (t is RectTransform) return new Vector2(t.position.x + Screen.width / 2f, t.position.y + Screen.height / 2f);
            return (Vector2)Camera.main.WorldToScreenPoint(t.position);
        }

        static Transform Target(string target)
        {
            if (!target.StartsWith("frame:"))
                return Engine.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == target)?.transform;
            // Six is the length of the "frame:" prefix; a negative or non-numeric number finds
            // nothing.
            if (!int.TryParse(target.Substring(6), out int n) || n < 0) return null;
            // Board frames come first and waiting frames after; with 12 frames and 3 waiting,
            // frame:13 is the second locked one. With no game controller, the mini-game's frames
            // are used.
            var frames = GameController.instance != null
                ? GameController.instance.frameManager.frames.Concat(GameController.instance.frameManager.waitingFrames).Cast<Component>().ToList()
                : MiniGame.MiniGameController.Instance.Frames.GetComponentsInChildren<MiniGame.MiniFrame>().Cast<Component>().ToList();
            return n < frames.Count ? frames[n].transform : null;
        }

        /// <summary>A touch: it begins on the first target, moves to the second over several frames, and ends there.</summary>
        static string Touch(string from, string to)
        {
            var start = ScreenPoint(from);
            var end = ScreenPoint(to);
            if (start == null || end == null) return (start == null ? from : to) + " is not on the screen";
            Vector2 a = start.Value, b = end.Value;
            // Began, Moved, Stationary and Ended phases each go in their own frame, as a real
            // finger would deliver them.
            Input.QueueTouches(new UnityEngine.Touch { fingerId = 0, position = a, phase = TouchPhase.Began });
            Frame();
            if (from != to)
            {
                const int steps = 20;
                for (int i = 1; i <= steps; i++)
                {
                    // Twenty steps run from start to end; step 5 is a quarter of the way.
                    Input.QueueTouches(new UnityEngine.Touch { fingerId = 0, position = a + (b - a) * (i / (float)steps), phase = TouchPhase.Moved });
                    Frame();
                }
                // Three still frames at the end let drop logic see the finger resting before
                // release.
                for (int i = 0; i < 3; i++)
                {
                    Input.QueueTouches(new UnityEngine.Touch { fingerId = 0, position = b, phase = TouchPhase.Stationary });
                    Frame();
                }
            }
            Input.QueueTouches(new UnityEngine.Touch { fingerId = 0, position = b, phase = TouchPhase.Ended });
            Frame();
            // Two frames after Ended let release handlers and their follow-up run; a tap takes 3
            // frames and a drag 26.
            Frame();
            return "";
        }

        // ---- the screen as text ----
        public static string Show()
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene: " + string.Join(" + ", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name)));
            // GDPRPopup is added by its own type, and Distinct drops names listed twice.
            var popups = Active(typeof(UI.Popup)).Select(p => p.GetType().Name).Concat(Active(typeof(UI.GDPRPopup)).Select(p => "GDPRPopup")).Distinct().ToList();
            sb.AppendLine("popups: " + (popups.Count == 0 ? "none" : string.Join(", ", popups)));
            foreach (var c in Active(typeof(Component)))
                if (c is Text text && !string.IsNullOrEmpty(text.text)) sb.AppendLine($"text {text.transform.Path}: {text.text.Replace("\n", " ")}");
                else if (c is Button button && !button.interactable) sb.AppendLine($"button {button.transform.Path}: off");
            var hand = HandTarget();
            if (hand != null) sb.AppendLine("hand: " + hand);
            if (GameController.instance != null && SceneManager.GetActiveScene().name == "main")
            {
                var data = DataManager.instance.userData;
                sb.AppendLine($"coins: {data.coinsCount} level: {data.level} xp: {data.XP} unlocked: {data.unlockLevel}");
                var frames = GameController.instance.frameManager.frames;
                // Each board entry reads index:contents, for example "0:gnome 3 | 1:chest 2 |
                // 2:empty"; waiting frames follow as "N:locked".
                var board = frames.Select((f, i) => $"{i}:" + (f.Gnome != null ? "gnome " + f.Gnome.level
                    : f.Package != null ? f.Package.type.ToString().ToLower() + " " + f.Package.level : "empty")).ToList();
                board.AddRange(GameController.instance.frameManager.waitingFrames.Select((f, i) => $"{frames.Count + i}:locked"));
                sb.AppendLine("board: " + string.Join(" | ", board));
            }
            return sb.ToString();
        }

        /// <summary>What a tutorial hand on screen points at: a tutorial step's object, the hints' merge pair, chest or barrel.</summary>
        static string HandTarget()
        {
            var game = GameController.instance;
            if (game == null) return null;
            var tutorial = game.tutorialManager;
            // The checks run in this order: barrel hand, tutorial hand, then the hints hand.
            if (tutorial.tutorialHandBarel.gameObject.activeInHierarchy) return game.packageGenerator.barrel.name;
            if (tutorial.tutorialHand.gameObject.activeInHierarchy) return Named(((GameObject)Field(tutorial, "tutorialObject")).transform);
            var hints = tutorial.HintsTutorial;
            if (!hints.HandRectTransform.gameObject.activeInHierarchy) return null;
            var pair = (List<Gnome>)Field(hints, "_mergeGnomeList");
            if (pair != null && pair.Count >= 2)
            {
                // The pair is shown from the level-up gnome to its partner, whichever list slot
                // holds it.
                int from = pair[0] == hints.LevelUpGnome ? 0 : 1;
                return Named(pair[from].frame.transform) + " -> " + Named(pair[1 - from].frame.transform);
            }
            var chests = (List<Package>)Field(hints, "_chestList");
            // With no merge pair, the first chest is used, and the barrel when there are no
            // chests.
            return chests != null && chests.Count > 0 ? Named(chests[0].frame.transform) : game.packageGenerator.barrel.name;
        }

        /// <summary>
        /// Reads a private instance field by name.
        /// </summary>
        static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        static string Named(Transform t)
        {
            // Board frames print as frame:N in show's numbering; anything else prints its object
            // name.
            int i = GameController.instance.frameManager.frames.FindIndex(f => f.transform == t);
            return i >= 0 ? "frame:" + i : t.name;
        }
    }
}
