/*
 * Turns screen touches into messages for 2D objects tagged "Gnome" or "Package". When a finger
 * goes down, the controller raycasts into the scene, sends TouchDown to the first matching
 * collider and records that object under the finger id. Later Moved and Ended phases for that
 * finger send TouchMoved and TouchEnded to the same object, and ending also drops the finger.
 * Nothing is processed while a popup is open, and a frame with no touches ends every object still
 * being tracked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Manager
{
    public class TouchController : MonoBehaviour
    {
        /// <summary>
        /// Maps each finger id to the object that finger grabbed; each finger holds at most one
        /// object.
        /// </summary>
        private Dictionary<int, GameObject> _touchedObjects;

        void Start()
        {
            if (_touchedObjects == null)
            {
                _touchedObjects = new Dictionary<int, GameObject>();
            } else
            {
                _touchedObjects.Clear();
            }
        }

        void Update()
        {
            // Created here too, in case Update runs with no map yet.
            if (_touchedObjects == null)
            {
                _touchedObjects = new Dictionary<int, GameObject>();
            }

            // Tracked objects stay in the map while a popup is open and are handled once input
            // resumes.
            if (GameController.instance != null && GameController.instance.IsPopupOpen)
                return;

            if (Input.touchCount > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    if (touch.phase == TouchPhase.Began)
                    {
                        Vector2 touchPosition = touch.position;

                        Ray ray = GameController.instance.mainCamera.ScreenPointToRay(touchPosition);
                        RaycastHit2D[] ray2ds = Physics2D.RaycastAll(ray.origin, ray.direction, float.MaxValue);
                        if (ray2ds.Length > 0)
                        {
                            foreach (RaycastHit2D ray2d in ray2ds)
                            {
                                // Once a finger has claimed an object, the remaining hits from the
                                // same raycast are ignored. Hits are checked in the order
                                // RaycastAll returns them.
                                if (!_touchedObjects.ContainsKey(touch.fingerId))
                                {
                                    if (ray2d.collider.CompareTag("Gnome") || ray2d.collider.CompareTag("Package"))
                                    {
                                        ray2d.collider.gameObject.SendMessage("TouchDown", touch.position);
                                        _touchedObjects.Add(touch.fingerId, ray2d.collider.gameObject);
                                    }
                                }
                            }
                        }
                    }
                    else if (touch.phase == TouchPhase.Moved)
                    {
                        // Stationary phases send nothing; only movement is forwarded.
                        if (_touchedObjects.ContainsKey(touch.fingerId))
                        {
                            _touchedObjects[touch.fingerId].SendMessage("TouchMoved", touch.position);
                        }
                    }
                    else if (touch.phase == TouchPhase.Ended)
                    {
                        if (_touchedObjects.ContainsKey(touch.fingerId))
                        {
                            _touchedObjects[touch.fingerId].SendMessage("TouchEnded");
                            // Removing the entry frees the finger id so a new touch can claim
                            // another object.
                            _touchedObjects.Remove(touch.fingerId);
                        }
                    }
                }
            }
            else
            {
                // Releases any objects whose fingers lifted without an Ended phase being handled,
                // so none stays held.
                if (_touchedObjects != null && _touchedObjects.Count > 0)
                {
                    foreach (GameObject g in _touchedObjects.Values)
                    {
                        g.SendMessage("TouchEnded");
                    }

                    _touchedObjects.Clear();
                }
            }
        }
    }
}
