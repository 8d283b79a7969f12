// Stand-ins for two Unity UI Extensions pieces: SoftMaskScript (the tutorial's soft hole: it keeps the
// mask area it is given) and VRInputModule (hands a cursor's submit, enter and exit to the object's
// EventSystems handlers).
using UnityEngine;
using UnityEngine.EventSystems;

namespace Scripts.Effects
{
    public class SoftMaskScript : MonoBehaviour
    {
        public RectTransform MaskArea;
    }
}

namespace Scripts.VR_Extensions
{
    public static class VRInputModule
    {
        public static Vector3 cursorPosition;
        static void Send(GameObject obj, EventTriggerType type)
        {
            if (obj == null) return;
            var data = new PointerEventData(EventSystem.current) { position = cursorPosition, pointerPress = obj };
            data.pointerCurrentRaycast = new RaycastResult { gameObject = obj };
            foreach (var t in obj.GetComponents<EventTrigger>()) t.Fire(type, data);
            if (type == EventTriggerType.Submit) obj.GetComponent<UnityEngine.UI.Button>()?.onClick.Invoke();
        }
        public static void PointerSubmit(GameObject obj) => Send(obj, EventTriggerType.Submit);
        public static void PointerEnter(GameObject obj) => Send(obj, EventTriggerType.PointerEnter);
        public static void PointerExit(GameObject obj) => Send(obj, EventTriggerType.PointerExit);
    }
}
