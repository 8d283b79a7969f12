/*
 * These tests check that registrations and removals wait for the next fire and that a delegate
 * registered again still runs once. Clear runs first so no listener from another test remains.
 */
using System;
using Manager;
using Xunit;

namespace Game.Tests
{
    /// <summary>The event bus: registrations and removals queued until the next fire.</summary>
    public class EventManagerTests
    {
        [Fact]
        public void AListenerRunsOnceAFireWhateverItsQueuedRegistrationsAndRemovals()
        {
            EventManager.Clear();
            int a = 0, b = 0;
            Action countA = () => a++, countB = () => b++;
            EventManager.RegisterListener("test", countA);
            EventManager.FireEvent("test");
            EventManager.RegisterListener("test", countA);
            // The duplicate registration does not double the call: a is 2 after two fires, not 3.
            EventManager.FireEvent("test");
            Assert.Equal(2, a);
            EventManager.RegisterListener("test", countB);
            EventManager.RemoveEvent("test", countA);
            EventManager.RegisterListener("test", countA);
            // With countB added and countA removed and re-added before this fire, each runs once,
            // so a goes from 2 to 3 and b from 0 to 1.
            EventManager.FireEvent("test");
            Assert.Equal(3, a);
            Assert.Equal(1, b);
        }
    }
}
