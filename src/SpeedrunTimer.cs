/*
 * Displays a speedrun clock driven by a Stopwatch that only UI events start, stop and reset. The
 * clock pauses automatically whenever the game leaves the Play state. Each frame, Update shows or
 * hides the label according to the speedrun setting, without affecting timing.
 */
using MoreMountains.Tools;
using System.Diagnostics;
using TMPro;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class SpeedrunTimer : MonoBehaviour, MMEventListener<UIEvents.ResetSpeedrunTimer>, MMEventListener<UIEvents.StopSpeedrunTimer>, MMEventListener<UIEvents.StartSpeedrunTimer>
    {
        [SerializeField]
        private TextMeshProUGUI _text;

        private System.TimeSpan _timespan;
        private Stopwatch _stopwatch;

        private void Awake()
        {
            _timespan = new System.TimeSpan(0, 0, 0, 0);
            _stopwatch = new Stopwatch();
        }

        private void Start()
        {
            // Listening starts in Start and ends in OnDestroy, so events still arrive while the
            // component is disabled.
            this.MMEventStartListening<UIEvents.ResetSpeedrunTimer>();
            this.MMEventStartListening<UIEvents.StopSpeedrunTimer>();
            this.MMEventStartListening<UIEvents.StartSpeedrunTimer>();
        }

        private void Update()
        {
            if (GameManager.Instance.GetSpeedrunSettings())
            {
                _text.enabled = true;
                _timespan = _stopwatch.Elapsed;
                // Shows hours, minutes, seconds and hundredths; 1 h 2 min 3.456 s gives
                // 01:02:03.45. TimeSpan.Hours wraps at 24, so days are not shown.
                _text.text = string.Format("{0:00}:{1:00}:{2:00}.{3:00}", _timespan.Hours, _timespan.Minutes, _timespan.Seconds, (_timespan.Milliseconds / 10));
            }
            else
            {
                _text.enabled = false;
            }

            // Nothing here restarts the stopwatch; a StartSpeedrunTimer event is needed after
            // returning to Play.
            if (GameManager.Instance.GameState.CurrentState != GameStatus.GameStates.Play && _stopwatch.IsRunning)
            {
                _stopwatch.Stop();
            }
        }
        
        public void OnMMEvent(UIEvents.ResetSpeedrunTimer eventType)
        {
            _stopwatch.Reset();
        }

        public void OnMMEvent(UIEvents.StopSpeedrunTimer eventType)
        {
            _stopwatch.Stop();
        }

        public void OnMMEvent(UIEvents.StartSpeedrunTimer eventType)
        {
            _stopwatch.Start();
        }

        private void OnDestroy()
        {
            this.MMEventStopListening<UIEvents.ResetSpeedrunTimer>();
            this.MMEventStopListening<UIEvents.StopSpeedrunTimer>();
            this.MMEventStopListening<UIEvents.StartSpeedrunTimer>();
        }
    }
}
