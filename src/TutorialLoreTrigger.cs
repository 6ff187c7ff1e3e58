/*
 * Tutorial step that completes once the lore tutorial is flagged done. The flag is read from
 * GameManager's IsTutorialPlayed(7) at Start and on Reset. A SetLoreTutorialDone UI event sets it
 * only while the base _shown flag is true, so the event has no effect while the tutorial is not
 * shown.
 */
using UnityEngine;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    public class TutorialLoreTrigger : TutorialTrigger, MMEventListener<UIEvents.SetLoreTutorialDone>
    {
        bool _loreTutorialCompleted = false;
        protected override void Start()
        {
            base.Start();
            _completeWithExternalEvent = true;
            _loreTutorialCompleted = GameManager.Instance.IsTutorialPlayed(7);
        }

        public override void Reset()
        {
            base.Reset();
            _loreTutorialCompleted = GameManager.Instance.IsTutorialPlayed(7);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Added after base.OnEnable and removed after base.OnDisable, so this listener is
            // registered only while the component is enabled.
            this.MMEventStartListening<UIEvents.SetLoreTutorialDone>();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            this.MMEventStopListening<UIEvents.SetLoreTutorialDone>();
        }

        protected override bool ExternalCompleteEvent()
        {
            return _loreTutorialCompleted;
        }

        #region Listener
        public virtual void OnMMEvent(UIEvents.SetLoreTutorialDone e)
        {
            if (_shown)
            {
                _loreTutorialCompleted = true;
            }
        }
        #endregion
    }
}
