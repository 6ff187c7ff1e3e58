/*
 * A switchable element counts from 0 to 9 and wraps to 0 on each switch the cooldown allows,
 * lighting as many sprites as the count. It is active only while the count equals _mysecretNumber,
 * and when a switch makes it active it switches every attached element. A load event for its scene
 * resets it and, when the saved state differs from the reset state, sets the count straight to the
 * secret number.
 */
using UnityEngine;
using DG.Tweening;
using DG.DeExtensions;

namespace SelveRa.EvbeLia
{
    public class FinalLogActiveElement : ActiveElement
    {
        /// <summary>
        /// Nine sprites cover counts 1 to 9; at count 0 all are dark.
        /// </summary>
        [SerializeField] SpriteRenderer[] _sprites = new SpriteRenderer[9];
        [SerializeField] private int _mysecretNumber = 0;
        private int _currentNumber;

        /// <summary>
        /// Runs once per reset: _initialized blocks repeats until ResetElement clears it.
        /// </summary>
        protected override void LateInitialization()
        {
            if (!_initialized)
            {
                _currentNumber = 0;
                foreach (SpriteRenderer sprite in _sprites)
                {
                    sprite.SetAlpha(0);
                }
                Active = _currentNumber == _mysecretNumber;
                _initialized = true;
                _lastSwitchTime = -1;
            }
        }

        protected override void ResetElement()
        {
            _initialized = false;
            _lastSwitchTime = -1;
        }

        public override void Switch(InteractiveElement activator)
        {
            if (CheckCooldown())
            {
                // Wraps after 9, so counts run 0, 1, …, 9, 0.
                if (_currentNumber < 9) _currentNumber++;
                else _currentNumber = 0;
                int count = 0;
                foreach (SpriteRenderer sprite in _sprites)
                {
                    // Lights the first _currentNumber sprites: at count 3, sprites 0, 1 and 2 fade
                    // in and the rest fade out.
                    if (count <= _currentNumber - 1)
                    {
                        sprite.DOFade(1, 0.2f);
                    }
                    else
                    {
                        sprite.DOFade(0, 0.2f);
                    }
                    count++;
                }
                Active = _currentNumber == _mysecretNumber;
                if (Active)
                {
                    foreach (ActiveElement element in AttachedElements)
                    {
                        element.Switch(this);
                    }
                }

                _lastSwitchTime = Time.time;
            }
        }

        public override void OnMMEvent(GameEvents.LoadGame eventType)
        {
            // An empty scene path makes every scene react to the load; otherwise only the matching
            // scene does.
            if (eventType.PathScene != "")
            {
                if (!eventType.PathScene.Equals(gameObject.scene.path))
                {
                    return;
                }
            }

            ResetElement();
            LateInitialization();

            bool found;
            if (eventType.GameSave.ActiveElementsDictionary.TryGetValue(ElementID, out found))
            {
                if (found != Active)
                {
                    _currentNumber = _mysecretNumber;
                    int count = 0;
                    foreach (SpriteRenderer sprite in _sprites)
                    {
                        // Lights the same sprites as Switch does for the same count.
                        if (count <= _currentNumber - 1)
                        {
                            // Set directly instead of tweened, so the restored state shows at
                            // once.
                            sprite.SetAlpha(1);
                        }
                        else
                        {
                            sprite.SetAlpha(0);
                        }
                        count++;
                    }
                    Active = _currentNumber == _mysecretNumber;
                }
            }
        }

    }
}
