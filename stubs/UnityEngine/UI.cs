// Stand-in for UnityEngine.UI and UnityEngine.EventSystems: graphics keep their colour, sprite and text;
// GraphicRaycaster finds the active graphics under a screen point (the canvas centred on the screen,
// one UI unit a pixel); EventTrigger holds the pointer entries a scene wires.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
    public abstract class AbstractEventData { }
    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public GameObject pointerPress { get; set; }
    }
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current => FindObjectOfType<EventSystem>();
    }
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Submit = 15 }

    /// <summary>The pointer entries a scene wires on a UI object (the barrel's down and up).</summary>
    public class EventTrigger : MonoBehaviour
    {
        public readonly List<(EventTriggerType type, Action<BaseEventData> call)> triggers = new List<(EventTriggerType, Action<BaseEventData>)>();
        public void Add(EventTriggerType type, Action<BaseEventData> call) => triggers.Add((type, call));
        public void Fire(EventTriggerType type, BaseEventData data) { foreach (var t in triggers.Where(x => x.type == type).ToList()) t.call(data); }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material { get; set; }
        public Material defaultMaterial { get; } = new Material();
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// An empty body, and Image does not override it, so an image keeps whatever size it was
        /// given; in Unity, Image.SetNativeSize resizes the rect to its sprite.
        /// </summary>
        public void SetNativeSize() { }
    }
    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public float fillAmount = 1f;
        public Type type;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public struct SpriteState
    {
        public Sprite pressedSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public SpriteState spriteState;
        public Graphic targetGraphic;
        /// <summary>
        /// When targetGraphic is not an Image, this falls back to the object's own Image; in Unity,
        /// image is only targetGraphic as Image.
        /// </summary>
        public Image image => targetGraphic as Image ?? GetComponent<Image>();
    }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
    public class Slider : Selectable
    {
        public float maxValue = 1f;
        /// <summary>
        /// This is a plain field with no clamping and no change event; Unity's Slider.value setter
        /// clamps the value and fires onValueChanged.
        /// </summary>
        public float value;
    }
    public class Toggle : Selectable
    {
        public bool isOn;
    }
    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        string _text = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public string text
        {
            get => _text;
            set { if (_text == value) return; _text = value ?? ""; onValueChanged.Invoke(_text); }
        }
    }
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public Vector2 normalizedPosition { get; set; }
    }
    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>Every active, raycast-target graphic under the point, the one drawn last first.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var all = new List<Graphic>();
            Collect(transform, all);
            all.Reverse();
            foreach (var g in all)
            {
                var rt = g.rectTransform;
                if (rt == null) continue;
                var p = rt.position;
                var s = rt.lossyScale;
                var r = rt.rect;
                var screen = new Rect(p.x + r.x * s.x + Screen.width / 2f, p.y + r.y * s.y + Screen.height / 2f, r.width * s.x, r.height * s.y);
                if (screen.Contains(eventData.position)) resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
        static void Collect(Transform t, List<Graphic> list)
        {
            // Here only the active state, enabled and raycastTarget filter a graphic; Unity also
            // asks CanvasGroup and mask raycast filters.
            if (!t.gameObject.activeInHierarchy) return;
            var g = t.GetComponent<Graphic>();
            if (g != null && g.enabled && g.raycastTarget) list.Add(g);
            foreach (Transform c in t) Collect(c, list);
        }
    }
}
