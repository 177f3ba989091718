/*
 * Checks how gtEventHandler dispatches callbacks. Callbacks are kept per event type, and Raise
 * calls only those for the raised type, in the order they were added. Each callback sees the user
 * data it was registered with, or the event's own data when it was registered with none. Adding
 * the same delegate again keeps one entry with the newer user data, and RemoveCallbacks stops it.
 */
using System.Collections.Generic;
using pellaNo;
using Xunit;

namespace Game.Tests
{
    public class EventHandlerTests
    {
        [Fact]
        public void RaiseCallsOnlyCallbacksOfThatTypeWithTheirOwnUserData()
        {
            var handler = new gtEventHandler();
            var seen = new List<object>();
            gtEventHandler.CallbackFunction first = e => seen.Add(e.UserData);
            gtEventHandler.CallbackFunction second = e => seen.Add("second:" + e.UserData);
            handler.AddCallback(ObjectEventType.Destroyed, first, "registered");
            handler.AddCallback(ObjectEventType.Destroyed, second);
            handler.AddCallback(TimerEventType.Default, e => seen.Add("timer"));

            handler.Raise(new gtEvent(ObjectEventType.Destroyed, "caller"));

            // The timer callback never runs. The first callback saw its own "registered", and the
            // second, added without user data, saw the event's "caller".
            Assert.Equal(new object[] { "registered", "second:caller" }, seen);
        }

        [Fact]
        public void AddingTheSameCallbackAgainReplacesItsUserDataAndRemoveStopsIt()
        {
            var handler = new gtEventHandler();
            var seen = new List<object>();
            gtEventHandler.CallbackFunction callback = e => seen.Add(e.UserData);
            handler.AddCallback(ObjectEventType.Destroyed, callback, "old");
            // This is the same delegate instance, so the entry is updated rather than duplicated;
            // otherwise the first raise would record both "old" and "new".
            handler.AddCallback(ObjectEventType.Destroyed, callback, "new");
            handler.RaiseEvent(ObjectEventType.Destroyed);
            handler.RemoveCallbacks(ObjectEventType.Destroyed, callback);
            handler.RaiseEvent(ObjectEventType.Destroyed);

            Assert.Equal(new object[] { "new" }, seen);
        }
    }
}
