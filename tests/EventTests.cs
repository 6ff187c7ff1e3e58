using MoreMountains.Tools;
using Xunit;

namespace SelveRa.EvbeLia.Tests
{
    /// <summary>The MoreMountains event manager and state machine the game's jobs talk through.</summary>
    public class EventTests : GameTest
    {
        /// <summary>
        /// Each interface counts its own event type separately, so the test can tell which
        /// subscriptions were live.
        /// </summary>
        private class Listener : MMEventListener<UIEvents.ChangeLanguage>, MMEventListener<UIEvents.ShowHideFPS>
        {
            public int Languages, Fps;
            public void OnMMEvent(UIEvents.ChangeLanguage e) => Languages++;
            public void OnMMEvent(UIEvents.ShowHideFPS e) => Fps++;
        }

        [Fact]
        public void EventsReachListenersUntilTheyStopListening()
        {
            var both = new Listener();
            var stopped = new Listener();
            both.MMEventStartListening<UIEvents.ChangeLanguage>();
            both.MMEventStartListening<UIEvents.ShowHideFPS>();
            stopped.MMEventStartListening<UIEvents.ChangeLanguage>();
            // This listener unsubscribes before anything is triggered, so it must never count a
            // single event.
            stopped.MMEventStopListening<UIEvents.ChangeLanguage>();

            UIEvents.ChangeLanguage.Trigger();
            UIEvents.ShowHideFPS.Trigger();
            // The second ChangeLanguage trigger comes after this unsubscribe, so Languages must
            // stay at 1, not 2.
            both.MMEventStopListening<UIEvents.ChangeLanguage>();
            both.MMEventStopListening<UIEvents.ShowHideFPS>();
            UIEvents.ChangeLanguage.Trigger();

            Assert.Equal((1, 1), (both.Languages, both.Fps));
            Assert.Equal(0, stopped.Languages);
        }

        [Fact]
        public void ChangeStateKeepsThePreviousState()
        {
            var machine = new MMStateMachine<GameStatus.GameStates>(null, true);
            machine.ChangeState(GameStatus.GameStates.Play);
            machine.ChangeState(GameStatus.GameStates.Pause);
            // A change to the state already current must leave PreviousState at Play, not
            // overwrite it with Pause.
            machine.ChangeState(GameStatus.GameStates.Pause);
            Assert.Equal(GameStatus.GameStates.Pause, machine.CurrentState);
            Assert.Equal(GameStatus.GameStates.Play, machine.PreviousState);
        }
    }
}
