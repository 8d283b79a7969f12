/*
 * Creates a trigger-collider cursor with a VRCursor and a clickable target at (3, 2, 0) on the
 * engine side, then queues touches to drive it. A stationary touch must click nothing, while a
 * began touch must submit exactly one click to the target and leave VRInputModule.cursorPosition
 * at the target's position.
 */
using Scripts.VR_Extensions;
using Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class VRCursorTests
    {
        [Fact]
        public void CursorOverAColliderSubmitsAClickToItsObject()
        {
            Play.PastTutorialStart();
            int clicks = 0;
            Engine.Run(() =>
            {
                var cursor = new GameObject("VRCursor");
                cursor.AddComponent<BoxCollider>().isTrigger = true;
                var vr = cursor.AddComponent<VRCursor>();
                vr.xSens = 0.01f;
                vr.ySens = 0.01f;
                var target = new GameObject("VRTarget");
                target.transform.position = new Vector3(3, 2, 0);
                target.AddComponent<BoxCollider>();
                target.AddComponent<Button>().onClick.AddListener(() => clicks++);
            });
            Input.QueueTouches(new Touch { position = new Vector2(300, 300), phase = TouchPhase.Stationary });
            Play.Run("wait 0.1");
            Assert.Equal(0, clicks);
            // Only a touch in the Began phase submits the click, so the count rises from 0 to 1
            // here.
            Input.QueueTouches(new Touch { position = new Vector2(300, 300), phase = TouchPhase.Began });
            Play.Run("wait 0.1");
            Assert.Equal(1, clicks);
            Assert.Equal(new Vector3(3, 2, 0), VRInputModule.cursorPosition);
        }
    }
}
