using UnityEngine;

namespace Scripts.VR_Extensions {
    /// <summary>
    /// Simple reticule / cursor for use with the VR Input Module
    /// </summary>
    [AddComponentMenu("UI/Extensions/VR Cursor")]
    public class VRCursor : MonoBehaviour {
        /// <summary>
        /// x axis divider, used in scaling difference between input and onscreen movement
        /// </summary>
        public float xSens = 0;
        /// <summary>
        /// y axis divider, used in scaling difference between input and onscreen movement
        /// </summary>
        public float ySens = 0;

        private Collider currentCollider;

        //Move the cursor with the mouse for standalone testing
        void Update() {
            // Mouse pixels times sensitivity, z kept unchanged. Example: mouse y 540 with ySens
            // 0.01 gives y 4.4; left at 0, the cursor stays at (0, -1).
            Vector3 pos = new Vector3 {
                x = Input.mousePosition.x * xSens,
                y = Input.mousePosition.y * ySens - 1,
                z = transform.position.z,
            };
            transform.position = pos;
            VRInputModule.cursorPosition = transform.position; //store the cursor position so it can be accessed from the input module

            // Clicks while over no collider are ignored.
            if (Input.GetMouseButtonDown(0) && currentCollider) { //a mouse click performs a pointer submit on the current object under the cursor
                VRInputModule.PointerSubmit(currentCollider.gameObject);
            }
        }

        //Manage cursor/pointer Enter and Exits, use the colliders to fire the PointerEnter and PointerExit methods in the input module if not using with a Graphics Raycast, i.e. something has 3d colliders such as cubes, etc.
        void OnTriggerEnter(Collider other) {
            VRInputModule.PointerEnter(other.gameObject);
            // When colliders overlap, the last one entered receives the submit.
            currentCollider = other;
        }

        void OnTriggerExit(Collider other) {
            VRInputModule.PointerExit(other.gameObject);
            // Exit clears the target whichever collider left.
            currentCollider = null;
        }
    }
}
