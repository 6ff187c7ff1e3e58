/*
 * Blocks light bullets from crossing a line through this object's position. The line is vertical,
 * and compares x, unless the editor has marked it horizontal, in which case it compares y. While
 * the element is active, the trigger handlers keep a list of bullets on masked layers that are
 * inside the collider, each tagged with the side it entered from. Every frame, Update finds
 * tracked bullets that have reached the other side, releases them with ChangeOwnerAndMove(null),
 * plays the reject effect and drops them from the list. OnValidate sets the orientation from the z
 * rotation, and Initialization passes it to the visual effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace SelveRa.EvbeLia
{
    public class AntiLight : InteractiveElement
    {
        [SerializeField, Tooltip("The game object layers that activates the anti light.")] LayerMask _activationMask = default;
        /// <summary>
        /// OnValidate sets this from the rotation, and it is hidden from the Inspector. Because it
        /// is serialized, the value computed in the editor is the one the object has at runtime.
        /// </summary>
        [SerializeField, HideInInspector]
        bool _isHorizontal = false;
        
        /// <summary>
        /// Half-width, in degrees, of the bands around 90 and 270 that count as horizontal.
        /// </summary>
        const float _HORIZONTAL_DEGREE_MARGIN = 10;

        Collider2D _collider = null;
        [SerializeField, Tooltip("The visual effects of the anti light.")] AntiLightVisualEffects _visualEffects = default;
        /// <summary>
        /// Bullets currently inside the trigger. Activate recreates it empty each time it leaves
        /// the element active.
        /// </summary>
        List<NearBullet> _nearBullets = null;
        /// <summary>
        /// Holds the bullet that Update is releasing at this moment. OnTriggerExit2D ignores that
        /// bullet, so an exit callback raised during the release, before this field is cleared,
        /// does not change the list.
        /// </summary>
        LightBullet _semaphoreBullet = null;

        /// <summary>
        /// One tracked bullet. InitialPosition is +1 when the bullet entered on the positive side
        /// (greater x, or greater y when horizontal) and -1 otherwise, including exactly on the
        /// line.
        /// </summary>
        public struct NearBullet
        {
            public LightBullet Bullet;
            public int InitialPosition;
        }

        protected override void Initialization()
        {
            base.Initialization();
            _semaphoreBullet = null;

            if(_visualEffects != null)
            {
                _visualEffects.SetOrientation(_isHorizontal);
            }
        }

        private void Update()
        {
            if (Active && _nearBullets.Count > 0)
            {
                for(int i = 0; i < _nearBullets.Count; i++)
                {
                    if (!_isHorizontal)
                    {
                        // A bullet has crossed when it is now on the side opposite the one
                        // recorded. For example, a bullet entering at x = 3 with the anti light at
                        // x = 0 gets InitialPosition 1, and it is rejected once its x drops below
                        // 0.
                        if (_nearBullets[i].Bullet.transform.position.x < transform.position.x && _nearBullets[i].InitialPosition == 1 ||
                            _nearBullets[i].Bullet.transform.position.x > transform.position.x && _nearBullets[i].InitialPosition == -1)
                        {
                            _semaphoreBullet = _nearBullets[i].Bullet;
                            _nearBullets[i].Bullet.ChangeOwnerAndMove(null);
                            // A bullet at the world origin has zero magnitude, and then the effect
                            // uses this object's own position for both points.
                            if(_nearBullets[i].Bullet.transform.position.magnitude != 0)
                            {
                                _visualEffects.RejectBulletEffect(_nearBullets[i].Bullet.transform.position, transform.position);
                            }

                            else
                            {
                                _visualEffects.RejectBulletEffect(transform.position, transform.position);
                            }
                            _nearBullets.RemoveAt(i);
                            // Stepping back after RemoveAt keeps the element that slid into index
                            // i from being skipped.
                            i--;
                            _semaphoreBullet = null;
                        }
                    }

                    else
                    {
                        // Same crossing test on y for a horizontal anti light.
                        if (_nearBullets[i].Bullet.transform.position.y < transform.position.y && _nearBullets[i].InitialPosition == 1 ||
                            _nearBullets[i].Bullet.transform.position.y > transform.position.y && _nearBullets[i].InitialPosition == -1)
                        {
                            _semaphoreBullet = _nearBullets[i].Bullet;
                            _nearBullets[i].Bullet.ChangeOwnerAndMove(null);
                            if (_nearBullets[i].Bullet.transform.position.magnitude != 0)
                            {
                                _visualEffects.RejectBulletEffect(_nearBullets[i].Bullet.transform.position, transform.position);
                            }

                            else
                            {
                                _visualEffects.RejectBulletEffect(transform.position, transform.position);
                            }
                            _nearBullets.RemoveAt(i);
                            i--;
                            _semaphoreBullet = null;
                        }
                    }
                }
            }
        }

        protected override void Activate()
        {
            base.Activate();
            // base.Activate decides the new state. Reading Active afterwards picks the visual
            // switch and, when the element is on, starts it with an empty bullet list.
            if (Active)
            {
                _visualEffects.SwitchOn();
                _nearBullets = new List<NearBullet>();
            }

            else
            {
                _visualEffects.SwitchOff();
            }
        }

        /// <summary>
        /// The activator is not used, and the call goes to the parameterless overload.
        /// </summary>
        public override void Activate(Character activator)
        {
            Activate();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The OR leaves the mask unchanged only when the layer's bit is already set. For
            // example, layer 8 adds 256, so the test passes only for layers in the mask.
            if (Active && (_activationMask.value == (_activationMask.value | (1 << other.gameObject.layer))))
            {
                LightBullet bullet = other.GetComponent<LightBullet>();
                // Repeated enter events for a bullet already tracked are ignored, so each bullet
                // appears at most once.
                for (int i = 0; i < _nearBullets.Count; i++)
                {
                    if (_nearBullets[i].Bullet.Equals(bullet))
                    {
                        return;
                    }
                }

                NearBullet newBullet = new NearBullet();
                newBullet.Bullet = bullet;

                if (!_isHorizontal)
                {
                    if(bullet.transform.position.x > transform.position.x)
                    {
                        newBullet.InitialPosition = 1;
                    }

                    else
                    {
                        newBullet.InitialPosition = -1;
                    }
                }

                else
                {
                    if (bullet.transform.position.y > transform.position.y)
                    {
                        newBullet.InitialPosition = 1;
                    }

                    else
                    {
                        newBullet.InitialPosition = -1;
                    }
                }

                _nearBullets.Add(newBullet);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (Active && (_activationMask.value == (_activationMask.value | (1 << other.gameObject.layer))))
            {
                LightBullet bullet = other.GetComponent<LightBullet>();

                // Leaves the list alone for the bullet that Update is releasing right now.
                if (bullet.Equals(_semaphoreBullet))
                {
                    return;
                }

                // Removes only the first match and stops. A bullet not in the list leaves the list
                // as it is.
                for (int i = 0; i < _nearBullets.Count; i++)
                {
                    if (_nearBullets[i].Bullet.Equals(bullet))
                    {
                        _nearBullets.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        private void OnValidate()
        {
            // eulerAngles.z lies between 0 and 360, so with the 10 degree margin this accepts 80
            // to 100 and 260 to 280 degrees. For example, z = 85 is horizontal, while z = 45 or
            // 180 is vertical.
            if((transform.rotation.eulerAngles.z > 90 - _HORIZONTAL_DEGREE_MARGIN && transform.rotation.eulerAngles.z < 90 + _HORIZONTAL_DEGREE_MARGIN)
                || (transform.rotation.eulerAngles.z > 270 - _HORIZONTAL_DEGREE_MARGIN && transform.rotation.eulerAngles.z < 270 + _HORIZONTAL_DEGREE_MARGIN))
            {
                _isHorizontal = true;
            }

            else
            {
                _isHorizontal = false;
            }

            // Cached only for the gizmo drawing.
            _collider = GetComponent<Collider2D>();
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            // The red line spans the collider's full height (vertical) or full width (horizontal),
            // or is 4 units long when no collider has been cached.
            if (_collider != null)
            {
                if (!_isHorizontal)
                {
                    Gizmos.DrawLine(transform.position - Vector3.up * (_collider.bounds.size.y / 2), transform.position + Vector3.up * (_collider.bounds.size.y / 2));
                }

                else
                {
                    Gizmos.DrawLine(transform.position - Vector3.right * (_collider.bounds.size.x / 2), transform.position + Vector3.right * (_collider.bounds.size.x / 2));
                }
            }

            else
            {
                if (!_isHorizontal)
                {
                    Gizmos.DrawLine(transform.position - Vector3.up * 2, transform.position + Vector3.up * 2);
                }

                else
                {
                    Gizmos.DrawLine(transform.position - Vector3.right * 2, transform.position + Vector3.right * 2);
                }
            }
        }
    }
}
