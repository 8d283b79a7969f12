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
        public const int Fps = 60;
        static readonly Assembly Game = typeof(GameController).Assembly;
        static Dictionary<FieldInfo, object> statics;
        /// <summary>Simulated seconds from launch until the main scene was up.</summary>
        public static float MainLoadedAfter;

        /// <summary>Starts the game on the data folder, as a phone launching it: runs loading until main is up.</summary>
        public static void Boot(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            ResetStatics();
            Application.DataPath = dataDir;
            PlayerPrefs.Open(Path.Combine(dataDir, "playerprefs.json"));
            Firebase.Database.FirebaseDatabase.File = Path.Combine(dataDir, "cloud.json");
            Scenes.Register();
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Engine.Run(() => SceneManager.LoadFirst("loading"));
            for (int i = 0; i < 10 * Fps && SceneManager.GetActiveScene().name != "main"; i++) Frame();
            MainLoadedAfter = Time.time;
            Wait(0.5f);
        }

        /// <summary>A new run of the player in the same process starts from the game's first static state.</summary>
        static void ResetStatics()
        {
            foreach (var o in Engine.AllObjects()) Engine.DestroyNow(o);
            Engine.Reset();
            DG.Tweening.DOTween.Clear();
            var fields = Game.GetTypes().Where(t => !t.IsGenericTypeDefinition)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly).ToList();
            if (statics == null)
            {
                foreach (var t in Game.GetTypes()) System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                statics = fields.ToDictionary(f => f, f => f.GetValue(null));
                return;
            }
            foreach (var f in fields)
            {
                var v = statics[f];
                f.SetValue(null, v is ICollection ? Activator.CreateInstance(v.GetType()) : v);
            }
        }

        public static void Frame() => Engine.Step(1f / Fps);

        public static void Wait(float seconds)
        {
            for (int i = 0, n = (int)Math.Round(seconds * Fps); i < n; i++) Frame();
        }

        /// <summary>Runs one command line; returns what it prints.</summary>
        public static string Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            string result = "";
            switch (parts[0])
            {
                case "show": return Show();
                case "wait": Wait(float.Parse(parts[1], CultureInfo.InvariantCulture)); break;
                case "click": Engine.Run(() => result = Click(parts[1], parts.Length > 2 ? parts[2] : null)); Frame(); break;
                case "tap": Touch(parts[1], parts[1]); break;
                case "drag": Touch(parts[1], parts[2]); break;
                case "down": Pointer(parts[1], EventTriggerType.PointerDown); break;
                case "up": Pointer(parts[1], EventTriggerType.PointerUp); break;
                case "type": Engine.Run(() => TypeText(parts[1], parts.Length > 2 ? parts[2] : "")); Frame(); break;
                case "focus":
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
            Engine.Run(() => Engine.SendToAll("OnApplicationQuit"));
            PlayerPrefs.Save();
        }

        // ---- commands ----
        static Type FindType(string name) =>
            Game.GetTypes().Concat(typeof(Engine).Assembly.GetTypes()).FirstOrDefault(t => t.Name == name || t.FullName == name);

        public static List<Component> Active(Type t) =>
            Engine.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>()).Where(t.IsInstanceOfType).ToList();

        static string Click(string target, string arg)
        {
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
            var list = Active(type);
            if (index >= list.Count) list = Engine.AllObjects().SelectMany(g => g.GetComponents<Component>()).Where(type.IsInstanceOfType).ToList();
            if (index >= list.Count) return $"no {typeName}[{index}]";
            var m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static)
                .Where(x => x.Name == method).OrderBy(x => Math.Abs(x.GetParameters().Length - (arg == null ? 0 : 1))).FirstOrDefault();
            if (m == null) return $"no method {typeName}.{method}";
            var ps = m.GetParameters();
            var args = ps.Select((p, i) => i == 0 && arg != null ? Convert(arg, p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
            try { m.Invoke(m.IsStatic ? null : list[index], args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return "";
        }

        static object Convert(string s, Type t)
        {
            if (t.IsEnum) return Enum.Parse(t, s);
            if (t == typeof(string)) return s;
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static void TypeText(string name, string text)
        {
            var field = Active(typeof(InputField)).Cast<InputField>().FirstOrDefault(f => f.name == name);
            if (field == null) return;
            field.text = text;
            field.onEndEdit.Invoke(text);
        }

        static void Pointer(string name, EventTriggerType type)
        {
            Engine.Run(() =>
            {
                var trigger = Active(typeof(EventTrigger)).Cast<EventTrigger>().FirstOrDefault(t => t.name == name);
                if (trigger == null) return;
                var data = new PointerEventData(EventSystem.current) { pointerCurrentRaycast = new RaycastResult { gameObject = trigger.gameObject } };
                trigger.Fire(type, data);
            });
            Frame();
        }

        /// <summary>Where a target is on the screen: frame:N is the N-th board frame, else a GameObject's name.</summary>
        public static Vector2 ScreenPoint(string target)
        {
            var cam = Camera.main;
            Transform t;
            if (target.StartsWith("frame:"))
                t = GameController.instance != null ? GameController.instance.frameManager.frames[int.Parse(target.Substring(6))].transform
                    : MiniGame.MiniGameController.Instance.Frames.GetComponentsInChildren<MiniGame.MiniFrame>()[int.Parse(target.Substring(6))].transform;
            else t = Engine.AllObjects().First(g => g.activeInHierarchy && g.name == target).transform;
            if (t is RectTransform) return new Vector2(t.position.x + Screen.width / 2f, t.position.y + Screen.height / 2f);
            return cam.WorldToScreenPoint(t.position);
        }

        /// <summary>A touch: it begins on the first target, moves to the second over several frames, and ends there.</summary>
        static void Touch(string from, string to)
        {
            var a = ScreenPoint(from);
            var b = ScreenPoint(to);
            Input.QueueTouches(new UnityEngine.Touch { fingerId = 0, position = a, phase = TouchPhase.Began });
            Frame();
            if (from != to)
            {
                const int steps = 20;
                for (int i = 1; i <= steps; i++)
                {
                    Input.QueueTouches(new UnityEngine.Touch { fingerId = 0, position = a + (b - a) * (i / (float)steps), phase = TouchPhase.Moved });
                    Frame();
                }
                for (int i = 0; i < 3; i++)
                {
                    Input.QueueTouches(new UnityEngine.Touch { fingerId = 0, position = b, phase = TouchPhase.Stationary });
                    Frame();
                }
            }
            Input.QueueTouches(new UnityEngine.Touch { fingerId = 0, position = b, phase = TouchPhase.Ended });
            Frame();
            Frame();
        }

        // ---- the screen as text ----
        public static string Show()
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene: " + string.Join(" + ", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name)));
            var popups = Active(typeof(UI.Popup)).Select(p => p.GetType().Name).Concat(Active(typeof(UI.GDPRPopup)).Select(p => "GDPRPopup")).Distinct().ToList();
            sb.AppendLine("popups: " + (popups.Count == 0 ? "none" : string.Join(", ", popups)));
            foreach (var text in Active(typeof(Text)).Cast<Text>())
                if (!string.IsNullOrEmpty(text.text)) sb.AppendLine($"text {text.transform.Path}: {text.text.Replace("\n", " ")}");
            if (GameController.instance != null && SceneManager.GetActiveScene().name == "main")
            {
                var data = DataManager.instance.userData;
                sb.AppendLine($"coins: {data.coinsCount} level: {data.level} xp: {data.XP} unlocked: {data.unlockLevel}");
                var frames = GameController.instance.frameManager.frames;
                var board = frames.Select((f, i) => $"{i}:" + (f.Gnome != null ? "gnome " + f.Gnome.level
                    : f.Package != null ? f.Package.type.ToString().ToLower() + " " + f.Package.level : "empty")).ToList();
                board.AddRange(GameController.instance.frameManager.waitingFrames.Select((f, i) => $"{frames.Count + i}:locked"));
                sb.AppendLine("board: " + string.Join(" | ", board));
            }
            return sb.ToString();
        }
    }
}
