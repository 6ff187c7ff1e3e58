/*
 * Animates a light source made of fixed sprites and moving sprites. Start scatters the moving
 * sprites, wraps each one in a SpriteTransformMovement entry and sets the state to Disabled.
 * SwitchOn shows the sprites at the origin and sets the state to Normal; from then on, Update
 * keeps sending each idle sprite across to the opposite side of one axis. KillSource tweens the
 * object's z position and then calls SwitchOff, which kills the movement tweens and hides the
 * sprites. SwitchOn may run before Start, in which case it sets a flag that Start reads to switch
 * on once the movement list exists.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    public class DarkLightSourceVisualEffectsV2 : MonoBehaviour
    {
        [SerializeField]
        private List<Transform> _fixedSpritesTransforms = new List<Transform>();
        [SerializeField]
        private List<Transform> _motionSpritesTransforms = new List<Transform>();
        /// <summary>
        /// Movement targets fall between these two offsets on the chosen axis, on the side opposite
        /// the sprite's current position.
        /// </summary>
        [SerializeField]
        private float _movementMinOffset = 3;
        [SerializeField]
        private float _movementMaxOffset = 6;
        [SerializeField]
        private float _movementTime = 1;
        [SerializeField]
        private AnimationCurve _movementCurve = new AnimationCurve();
        /// <summary>
        /// Before each move the sprite waits a random time between these two pauses.
        /// </summary>
        [SerializeField]
        private float _movementMinPause = 3;
        [SerializeField]
        private float _movementMaxPause = 6;

        [Header("Death")]
        [SerializeField]
        private float _deathFadeTime = 0.5f;
        [SerializeField]
        private AnimationCurve _deathFadeCurve = new AnimationCurve();

        private State _state;

        /// <summary>
        /// This is the z position the object is tweened to in KillSource; SwitchOn and Start set z
        /// back to 0.
        /// </summary>
        private float _FINAL_DEATH_Z_POSITION = 0.99999f;

        public struct SpriteTransformMovement
        {
            public Transform Sprite;
            public Tween MovementTween;
        }

        /// <summary>
        /// Stays null until Start runs; SwitchOn uses that to decide whether it must defer.
        /// </summary>
        private List<SpriteTransformMovement> _spriteTransformMovements;

        private Tween _deathTween;

        /// <summary>
        /// Set by SwitchOn when it runs before Start, and cleared once the switch-on actually
        /// happens.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private bool _startImmidiatly = false;

        public enum State
        {
            Disabled,
            Normal
        }

        // Start is called before the first frame update
        void Start()
        {
            _state = State.Disabled;
            // Kill stops a pending death tween without running its OnComplete, so it cannot call
            // SwitchOff later.
            if (_deathTween != null)
            {
                _deathTween.Kill();
            }
            transform.position = new Vector3(transform.position.x, transform.position.y, 0);

            _spriteTransformMovements = new List<SpriteTransformMovement>();
            for (int i = 0; i < _motionSpritesTransforms.Count; i++)
            {
                // Each axis gets a random sign and a size in [_movementMinOffset,
                // _movementMaxOffset], and Mathf.Sign(0) is 1, so a zero draw counts as positive.
                // For example, draws of -0.3, 4, 0.7 and 5 give (-4, 5, 0).
                _motionSpritesTransforms[i].transform.localPosition = new Vector3(Mathf.Sign(Random.Range(-1f, 1f)) * Random.Range(_movementMinOffset, _movementMaxOffset)
                                                                                , Mathf.Sign(Random.Range(-1f, 1f)) * Random.Range(_movementMinOffset, _movementMaxOffset), 0.0f);
                _spriteTransformMovements.Add(new SpriteTransformMovement { Sprite = _motionSpritesTransforms[i], MovementTween = null });
            }
            if (_startImmidiatly)
            {
                SwitchOn();
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (_state == State.Normal)
            {
                SourceMovement();
            }
        }

        /// <summary>
        /// Handles the movement of the source components if active.
        /// </summary>
        private void SourceMovement()
        {
            for (int i = 0; i < _spriteTransformMovements.Count; i++)
            {
                // Sprites are skipped while their tween is still active; the others get a new move
                // this frame.
                if (_spriteTransformMovements[i].MovementTween != null && _spriteTransformMovements[i].MovementTween.active)
                {
                    continue;
                }
                int iCount = i;
                // A coin flip chooses between the x and y axes.
                if (Random.Range(0f, 1f) >= 0.5f)
                {
                    // The sprite moves to the opposite side: a negative x goes to +[min, max], and
                    // zero or positive goes to -[min, max]. For example, x = -4 with a draw of 5
                    // moves to 5, after a pause between _movementMinPause and _movementMaxPause.
                    if (_spriteTransformMovements[iCount].Sprite.transform.localPosition.x < 0)
                    {
                        // Indexing a List<T> returns a copy of the struct, so the whole entry is
                        // replaced to store the new tween.
                        _spriteTransformMovements[iCount] = new SpriteTransformMovement
                        {
                            Sprite = _spriteTransformMovements[iCount].Sprite,
                            MovementTween = _spriteTransformMovements[iCount].Sprite.DOLocalMoveX(Random.Range(_movementMinOffset, _movementMaxOffset), _movementTime)
                                                                                .SetEase(_movementCurve)
                                                                                .SetDelay(Random.Range(_movementMinPause, _movementMaxPause))
                        };
                    }
                    else
                    {
                        _spriteTransformMovements[iCount] = new SpriteTransformMovement
                        {
                            Sprite = _spriteTransformMovements[iCount].Sprite,
                            MovementTween = _spriteTransformMovements[iCount].Sprite.DOLocalMoveX(-Random.Range(_movementMinOffset, _movementMaxOffset), _movementTime)
                                                                                .SetEase(_movementCurve)
                                                                                .SetDelay(Random.Range(_movementMinPause, _movementMaxPause))
                        };
                    }
                }
                else
                {
                    // The same rule applies on the y axis; since SwitchOn sets positions to zero,
                    // the first y move after it goes negative.
                    if (_spriteTransformMovements[iCount].Sprite.transform.localPosition.y < 0)
                    {
                        _spriteTransformMovements[iCount] = new SpriteTransformMovement
                        {
                            Sprite = _spriteTransformMovements[iCount].Sprite,
                            MovementTween = _spriteTransformMovements[iCount].Sprite.DOLocalMoveY(Random.Range(_movementMinOffset, _movementMaxOffset), _movementTime)
                                                                                .SetEase(_movementCurve)
                                                                                .SetDelay(Random.Range(_movementMinPause, _movementMaxPause))
                        };
                    }
                    else
                    {
                        _spriteTransformMovements[iCount] = new SpriteTransformMovement
                        {
                            Sprite = _spriteTransformMovements[iCount].Sprite,
                            MovementTween = _spriteTransformMovements[iCount].Sprite.DOLocalMoveY(-Random.Range(_movementMinOffset, _movementMaxOffset), _movementTime)
                                                                                .SetEase(_movementCurve)
                                                                                .SetDelay(Random.Range(_movementMinPause, _movementMaxPause))
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Switches the source off and resets the states of the different images.
        /// </summary>
        public void SwitchOff()
        {
            // The state only changes to Disabled when Start has built the list; tweens are killed
            // and sprites return to the origin before being hidden.
            if (_spriteTransformMovements != null)
            {
                _state = State.Disabled;
                foreach (var sprite in _spriteTransformMovements)
                {
                    if (sprite.MovementTween != null)
                    {
                        sprite.MovementTween.Kill();
                    }
                    sprite.Sprite.localPosition = Vector3.zero;
                    sprite.Sprite.gameObject.SetActive(false);
                }
            }
            if (_fixedSpritesTransforms != null)
            {
                foreach (var fixedSprite in _fixedSpritesTransforms)
                {
                    fixedSprite.gameObject.SetActive(false);
                }
            }
            // The motion sprites are the same transforms as in the movement list, so they are
            // hidden here even when the list is null.
            if (_motionSpritesTransforms != null)
            {
                foreach (var fixedSprite in _motionSpritesTransforms)
                {
                    fixedSprite.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Switches the source on and sets the visuals.
        /// </summary>
        public void SwitchOn()
        {
            if (_fixedSpritesTransforms != null)
            {
                foreach (var fixedSprite in _fixedSpritesTransforms)
                {
                    fixedSprite.gameObject.SetActive(true);
                }
            }
            if (_motionSpritesTransforms != null)
            {
                // The motion sprites are turned off here, and then the loop below turns those in
                // the movement list back on at the origin after killing their tweens.
                foreach (var fixedSprite in _motionSpritesTransforms)
                {
                    fixedSprite.gameObject.SetActive(false);
                }
            }

            if (_spriteTransformMovements != null)
            {
                foreach (var sprite in _spriteTransformMovements)
                {
                    if (sprite.MovementTween != null)
                    {
                        sprite.MovementTween.Kill();
                    }
                    sprite.Sprite.localPosition = Vector3.zero;
                    sprite.Sprite.gameObject.SetActive(true);
                }
                if (_deathTween != null)
                {
                    _deathTween.Kill();
                }
                // Killing the death tween and resetting z undoes a KillSource that is running or
                // finished, so the source can be switched back on.
                transform.position = new Vector3(transform.position.x, transform.position.y, 0);
                _state = State.Normal;
                _startImmidiatly = false;
            }
            else
            {
                // Start has not run yet; it will see this flag and call SwitchOn itself.
                _startImmidiatly = true;
            }
        }

        /// <summary>
        /// Kills the visuals of the source.
        /// </summary>
        public void KillSource()
        {
            if (_deathTween != null)
            {
                _deathTween.Kill();
            }
            // Killing the previous tween first keeps two z tweens from running at once; when this
            // one completes, SwitchOff hides the sprites.
            _deathTween = transform.DOMoveZ(_FINAL_DEATH_Z_POSITION, _deathFadeTime)
                                    .SetEase(_deathFadeCurve)
                                    .OnComplete(() =>
                                    {
                                        SwitchOff();
                                    });
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.white;
            // Each axis offset chosen for a motion sprite lies between the half-widths of these
            // two squares.
            Gizmos.DrawWireCube(transform.position, new Vector3(_movementMinOffset * 2, _movementMinOffset * 2, 0));
            Gizmos.DrawWireCube(transform.position, new Vector3(_movementMaxOffset * 2, _movementMaxOffset * 2, 0));
        }
    }
}
