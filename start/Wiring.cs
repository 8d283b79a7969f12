// The scene data the Unity editor would have serialized: every serialized reference a scene leaves
// unset is filled with a fresh object of its type (one shared object per game manager type in a
// scene), lists start empty and plain serializable fields get a default instance, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
    public class Wiring
    {
        /// <summary>
        /// Only types from the game's own assembly have their fields walked, are queued for filling
        /// or are registered by Create.
        /// </summary>
        static readonly Assembly GameAssembly = typeof(Manager.GameController).Assembly;
        /// <summary>
        /// Matched as a case-insensitive substring. For example, a GameObject field named
        /// TouchBlocker or ExclamationIcon starts inactive.
        /// </summary>
        static readonly Regex Inactive = new Regex("blocker|locker|popup|loading|plus|indicator|exclamation|notification|banner|hand|mask|particle|timesup", RegexOptions.IgnoreCase);

        /// <summary>Pieces the game places at run time: a scene leaves these fields empty unless they name a prefab.</summary>
        static readonly HashSet<Type> RunTimeItems = new HashSet<Type>
        {
            typeof(Items.Gnome), typeof(Items.Frame), typeof(Items.Package), typeof(MiniGame.MiniGnome), typeof(MiniGame.MiniFrame),
            typeof(UI.GnomeShopItem), typeof(UI.GnomBookItem), typeof(UI.AchievementItem), typeof(LanguageButtonItem), typeof(GnomeMiniSliderItem)
        };

        /// <summary>How many entries the scene gives these lists and arrays (the rest start empty).</summary>
        static readonly Dictionary<string, int> Sizes = new Dictionary<string, int>
        {
            ["AchievementItem.stars"] = 3, ["AchievementItem.cupSprites"] = 4, ["ScoreController.StarImages"] = 3,
            ["GnomeGenerator.GnomeDatas"] = 3, ["GnomeGenerator.HumsterDatas"] = 3, ["ResultsPopup.StarsRectTransform"] = 3,
            ["ResultsPopup.StarSprites"] = 2, ["FutureBanners.BannerIconSprites"] = 16, ["SubscriptionPopup.BottomButtonSprite"] = 2,
            ["GnomeMiniSliderItem.StarImages"] = 3, ["GnomeMiniSliderItem.StarSprites"] = 2,
            ["PlatformUnlocPopup.ProgressSliders"] = 3, ["PlatformUnlocPopup.LevelsTextList"] = 4
        };

        /// <summary>Fields whose object sits in a box of its own, which the scripts show and hide through its parent.</summary>
        static readonly HashSet<string> Boxed = new HashSet<string> { "GnomBookItem.CurernLevelText" };

        /// <summary>
        /// The first component registered for each type in this scene. Fields of that type resolve
        /// to it.
        /// </summary>
        readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
        /// <summary>
        /// Components still to fill. Create adds what it makes, so filling reaches the objects it
        /// generates too.
        /// </summary>
        readonly Queue<Component> pending = new Queue<Component>();
        /// <summary>
        /// Guards against filling a component twice, both within one Fill and across later calls.
        /// </summary>
        readonly HashSet<Component> filled = new HashSet<Component>();
        public readonly GameObject Prefabs;

        /// <summary>
        /// The holder's name is the scene name plus this suffix, for example "main prefab
        /// templates".
        /// </summary>
        const string TemplatesHolder = " prefab templates";

        /// <summary>A prefab template: no player's touch reaches it.</summary>
        public static bool IsTemplate(GameObject go) => go.transform.root.name.EndsWith(TemplatesHolder);

        public Wiring(string scene)
        {
            Prefabs = new GameObject(scene + TemplatesHolder);
            // The holder starts inactive. Templates are parented under it.
            Prefabs.SetActive(false);
        }

        /// <summary>A component the scene holds; fields of its type elsewhere in the scene point at it.</summary>
        public T Add<T>(GameObject go) where T : Component
        {
            // Reuses a component of that type already on the object, otherwise adds one, and
            // registers it through Share.
            var c = go.GetComponent<T>() ?? go.AddComponent<T>();
            Share(c);
            return c;
        }

        public void Share(Component c)
        {
            // The first component of a type wins. Sharing a second one later does not replace it.
            if (!shared.ContainsKey(c.GetType())) shared[c.GetType()] = c;
        }

        public static GameObject Node(string name, Transform parent, bool ui = false)
        {
            var go = new GameObject(name);
            // The RectTransform is added before parenting. UI nodes get one, and so does any child
            // of a RectTransform.
            if (ui || parent != null && parent is RectTransform) go.AddComponent<RectTransform>();
            // Parents without keeping world position, so local values stay as set.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Picks UI mode from the component type, so UI components get a RectTransform even with no
        /// parent.
        /// </summary>
        public static T Make<T>(string name, Transform parent) where T : Component => Node(name, parent, IsUi(typeof(T))).AddComponent<T>();

        static bool IsUi(Type t) => typeof(UIBehaviour).IsAssignableFrom(t) || typeof(CanvasGroup) == t;

        /// <summary>Fills every unset serialized reference of the shared components and of what it creates.</summary>
        public void Fill()
        {
            // Queues every game-assembly MonoBehaviour on objects of the current scene, found by
            // scene name. The loop then runs until nothing new is queued.
            foreach (var go in Engine.AllObjects().Where(g => g.sceneRef.name == Engine.CurrentScene.name))
                foreach (var mb in go.GetComponents<MonoBehaviour>())
                    if (mb.GetType().Assembly == GameAssembly) pending.Enqueue(mb);
            while (pending.Count > 0)
            {
                var c = pending.Dequeue();
                // Skips nulls and any component already in the filled set.
                if (c == null || !filled.Add(c)) continue;
                FillFields(c);
            }
        }

        void FillFields(Component c)
        {
            // Walks up the class chain while it stays in the game assembly. It stops at engine
            // base classes, and DeclaredOnly visits each field once.
            for (var t = c.GetType(); t != null && t.Assembly == GameAssembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields Unity would serialize are touched: public or marked
                    // SerializeField, and not NonSerialized or readonly.
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.IsInitOnly) continue;
                    var type = f.FieldType;
                    var value = f.GetValue(c);
                    if (typeof(Delegate).IsAssignableFrom(type)) continue;
                    if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                    {
                        // Only a field holding no object at all is filled. References the scene
                        // set are kept.
                        if (ReferenceEquals(value, null))
                            f.SetValue(c, Create(type, f.Name, Boxed.Contains(t.Name + "." + f.Name) ? Node(f.Name + "Box", c.transform).transform : c));
                    }
                    else if (value != null) continue;
                    else if (type == typeof(string)) f.SetValue(c, "");
                    else if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                        // Unlisted fields get n = 0 and so an empty collection. For example,
                        // ScoreController.StarImages gets three entries named StarImages0 to
                        // StarImages2.
                        Sizes.TryGetValue(t.Name + "." + f.Name, out int n);
                        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                        for (int i = 0; i < n; i++) list.Add(Create(element, f.Name + i, c));
                        // Arrays are built as a list first, then copied into an array of the same
                        // length.
                        if (type.IsArray)
                        {
                            var array = Array.CreateInstance(element, n);
                            list.CopyTo(array, 0);
                            f.SetValue(c, array);
                        }
                        else f.SetValue(c, list);
                    }
                    else if (type.IsClass && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(type));
                }
        }

        object Create(Type type, string name, Component owner)
        {
            // A name containing "prefab" in any case makes the object a template under the holder.
            // It is never shared, never nulled as a run-time item and never switched off by name.
            bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            var parent = prefab ? Prefabs.transform : owner.transform;
            if (type == typeof(GameObject))
            {
                var go = Node(name, parent);
                if (!prefab && Inactive.IsMatch(name)) go.SetActive(false);
                return go;
            }
            if (type == typeof(Transform)) return Node(name, parent).transform;
            // A RectTransform field gets a UI node with an Image, and the node's RectTransform is
            // returned.
            if (type == typeof(RectTransform))
            {
                var image = Node(name, parent, true).AddComponent<Image>();
                if (!prefab && Inactive.IsMatch(name)) image.gameObject.SetActive(false);
                return image.transform;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                // Each of these checks is skipped for template names. A shared object of the type
                // is returned as is. Run-time pieces are left null, and abstract types also give
                // null.
                if (!prefab && shared.TryGetValue(type, out var existing)) return existing;
                if (!prefab && RunTimeItems.Contains(type)) return null;
                if (type.IsAbstract) return null;
                // Popups get a RectTransform even when their type is not a UI type.
                var go = Node(name, parent, IsUi(type) || typeof(UI.Popup).IsAssignableFrom(type));
                var comp = go.AddComponent(type);
                // Buttons and other Selectables get an Image as their target graphic. Spine
                // renderers and graphics get a data asset named after the field.
                if (comp is Selectable selectable) selectable.targetGraphic = go.AddComponent<Image>();
                if (comp is Spine.Components.SkeletonRenderer skeleton) skeleton.skeletonDataAsset = new Spine.Asset_Types.SkeletonDataAsset { name = name };
                if (comp is Spine.Modules.SkeletonGraphic.SkeletonGraphic graphic) graphic.skeletonDataAsset = new Spine.Asset_Types.SkeletonDataAsset { name = name };
                if (type.Assembly == GameAssembly)
                {
                    // Registering here makes later fields of this type reuse this object. Queuing
                    // it gets its own fields filled in turn.
                    if (!prefab) shared[type] = comp;
                    pending.Enqueue(comp);
                }
                // Popups always start hidden. Components from outside the game assembly start
                // hidden when the field name matches Inactive.
                if (!prefab && (typeof(UI.Popup).IsAssignableFrom(type) || type.Assembly != GameAssembly && Inactive.IsMatch(name))) go.SetActive(false);
                return comp;
            }
            // Assets are bare objects named after the field. Any other type gives null.
            if (type == typeof(Sprite)) return new Sprite { name = name };
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            if (type == typeof(Material)) return new Material { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type)) { var o = (UnityEngine.Object)Activator.CreateInstance(type); o.name = name; return o; }
            return null;
        }
    }
}
