/*
 * Drives an animated planetary diagram. Awake places each orbiting planet, turns its revolution
 * time into an angular speed, records the orbit lines' starting opacities and hands the camera to
 * the menu virtual camera. OnEnable then hides every sprite and clears _active, so nothing moves
 * until SetActive fades everything in. Each Update advances every planet's angle, sets its
 * position on an ellipse sized by its orbit line's bounds, and shows or hides PlanetaryText lists
 * while the angle lies inside a configured window. SetNotActive fades everything back out and
 * turns all texts off.
 */
using System.Collections.Generic;
using Cinemachine;
using DG.DeExtensions;
using DG.Tweening;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class Planetary : MonoBehaviour
    {
        /// <summary>
        /// Given ActiveVirtualCamera priority when this view takes the camera over, in Awake or on
        /// the first Update that finds an active virtual camera.
        /// </summary>
        [SerializeField] private CinemachineVirtualCamera _menuCamera;
        [SerializeField] private ParticleSystem _starField;
        
        /// <summary>
        /// Fade durations in seconds for DOTween fades; SetActive may replace the fade-in time with
        /// a positive customFadeIn.
        /// </summary>
        [Min(0)][SerializeField] private float _fadeOutTime = .2f;
        [Min(0)][SerializeField] private float _fadeInTime = .2f;
        
        [Header("Planet Aryish")]
        
        [SerializeField] private SpriteRenderer _aryishOrbitalLine1;
        [SerializeField] private SpriteRenderer _aryishOrbitalLine2;
        [SerializeField] private SpriteRenderer _aryishPlanet;
        /// <summary>
        /// Degrees per second added to the Aryish sprite's z rotation; a negative value turns it
        /// the other way.
        /// </summary>
        [SerializeField] private float _aryishRotationVelocity = 1f;
        
        [Header("Yelad")]
        
        [SerializeField] private SpriteRenderer _yeladOrbitalLine;
        [SerializeField] private SpriteRenderer _yeladPlanet;
        /// <summary>
        /// Start angle in degrees: 0 is the right end of the orbit ellipse, 90 the top, 180 the
        /// left end.
        /// </summary>
        [Range(0, 360)] [SerializeField] private float _yeladAngleStartPosition = 180;
        [SerializeField] private bool _yeladClockwiseRotation;
        /// <summary>
        /// Seconds per full lap; Awake turns it into degrees per second, so 30 gives 12 degrees per
        /// second.
        /// </summary>
        [SerializeField] private float _yeladRevolutionTime = 30f;
        /// <summary>
        /// Angular speed in degrees per second, and current orbit angle in degrees kept within 0 to
        /// 360.
        /// </summary>
        float _yeladVelocity, _yeladAlpha;

        [Space]
        
        [SerializeField] private List<PlanetaryText> _yeladText = new List<PlanetaryText>();
        /// <summary>
        /// Enable and disable angles bound the arc, in degrees, on which _yeladText is shown; if
        /// enable is not below disable, the arc wraps through 0.
        /// </summary>
        [Range(0, 360)] [SerializeField] private float _yeladEnableTextAngle;
        [Range(0, 360)] [SerializeField] private float _yeladDisableTextAngle;
        
        [Header("Eden")]
        
        [SerializeField] private SpriteRenderer _edenOrbitalLine;
        [SerializeField] private SpriteRenderer _edenPlanet;
        [Range(0, 360)] [SerializeField] private float _edenAngleStartPosition = 180;
        [SerializeField] private bool _edenClockwiseRotation;
        [Min(0)][SerializeField] private float _edenRevolutionTime = 30f;
        float _edenVelocity, _edenAlpha;

        [Space]
        
        [SerializeField] private List<PlanetaryText> _edenText = new List<PlanetaryText>();
        [Range(0, 360)] [SerializeField] private float _edenEnableTextAngle;
        [Range(0, 360)] [SerializeField] private float _edenDisableTextAngle;
        
        [Header("Noak")]
        
        [SerializeField] private SpriteRenderer _noakOrbitalLine;
        [SerializeField] private SpriteRenderer _noak;
        [Range(0, 360)] [SerializeField] private float _noakAngleStartPosition = 90;
        [SerializeField] private bool _noakClockwiseRotation;
        [Min(0)][SerializeField] private float _noakRevolutionTime = 30f;
        float _noakVelocity, _noakAlpha;

        [Space]
        
        [SerializeField] private List<PlanetaryText> _noakText = new List<PlanetaryText>();
        [Range(0, 360)] [SerializeField] private float _noakEnableTextAngle;
        [Range(0, 360)] [SerializeField] private float _noakDisableTextAngle;

        /// <summary>
        /// Shown and hidden by Noak's angle rather than any Aryish angle, inside MoveNoak.
        /// </summary>
        [SerializeField] private List<PlanetaryText> _aryishText = new List<PlanetaryText>();
        [Range(0, 360)] [SerializeField] private float _noakEnableAryishTextAngle;
        [Range(0, 360)] [SerializeField] private float _noakDisableAryishTextAngle;
        
        /// <summary>
        /// Scratch offset shared by all Move methods; only x and y are written, so z stays 0 and
        /// each planet keeps its orbit line's z.
        /// </summary>
        private Vector3 _newPosition;
        private bool _active;
        private bool _cameraActivated;
        /// <summary>
        /// Orbit line opacities read in Awake before OnEnable zeroes them; SetActive fades back to
        /// these values instead of to 1.
        /// </summary>
        private float _originalOrbitalFade1, _originalOrbitalFade2, _originalNoakOrbitalFade, _originalEdenOrbitalLine, _originalYeladOrbitalLine;
        /// <summary>
        /// Lets Update send the camera target event again on the first frame as well as in Awake.
        /// </summary>
        private bool _firstFrameUpdate;
        
        /// <summary>
        /// Unity calls Awake before OnEnable, so these alphas are read before OnEnable sets every
        /// sprite to 0, and the _active = true set here is cleared again right after.
        /// </summary>
        private void Awake()
        {
            _yeladAlpha = _yeladAngleStartPosition;
            // Puts the planet at the left middle of its orbit's bounds; the first MoveYelad call
            // replaces this with the position for the start angle.
            _yeladPlanet.transform.position = new Vector3(_yeladOrbitalLine.bounds.min.x, _yeladOrbitalLine.bounds.center.y, 0);
            // Positive means counterclockwise; clockwise flips the sign, e.g. a 20 s lap gives -18
            // degrees per second.
            _yeladVelocity = 360 / _yeladRevolutionTime * (_yeladClockwiseRotation ? -1 : 1);
            _originalYeladOrbitalLine = _yeladOrbitalLine.color.a;
            
            _edenAlpha = _edenAngleStartPosition;
            _edenPlanet.transform.position = new Vector3(_edenOrbitalLine.bounds.min.x, _edenOrbitalLine.bounds.center.y, 0);
            _edenVelocity = 360 / _edenRevolutionTime * (_edenClockwiseRotation ? -1 : 1);
            _originalEdenOrbitalLine = _edenOrbitalLine.color.a;
            
            _noakAlpha = _noakAngleStartPosition;
            _noak.transform.position = new Vector3(_noakOrbitalLine.bounds.min.x, _noakOrbitalLine.bounds.center.y, 0);
            _noakVelocity = 360 / _noakRevolutionTime * (_noakClockwiseRotation ? -1 : 1);
            _originalNoakOrbitalFade = _noakOrbitalLine.color.a;
            
            _originalOrbitalFade1 = _aryishOrbitalLine1.color.a;
            _originalOrbitalFade2 = _aryishOrbitalLine2.color.a;
            
            // If the brain has no active virtual camera yet, the takeover is left to Update, which
            // retries every frame until one appears.
            if (CameraManager.Instance.CameraMain.GetComponent<CinemachineBrain>().ActiveVirtualCamera == null)
            {
                _cameraActivated = false;
            }
            else
            {
                // Lowers whichever virtual camera is live and raises the menu camera so the brain
                // switches to it.
                CameraManager.Instance.CameraMain.GetComponent<CinemachineBrain>().ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
                _menuCamera.Priority = CameraPriorityConstants.ACTIVE;
                _cameraActivated = true;
            }
            
            // Sent here and again on the first Update frame.
            GameEvents.ChangeTargetOnCamera.Trigger(gameObject);
            _firstFrameUpdate = false;
            _active = true;
        }

        /// <summary>
        /// Starts each enable with everything invisible and frozen; only SetActive fades the
        /// sprites back in and lets Update move them.
        /// </summary>
        private void OnEnable()
        {
            _starField.gameObject.SetActive(false);
            _aryishPlanet.SetAlpha(0);
            _aryishOrbitalLine1.SetAlpha(0);
            _aryishOrbitalLine2.SetAlpha(0);
            _yeladPlanet.SetAlpha(0);
            _yeladOrbitalLine.SetAlpha(0);
            _edenPlanet.SetAlpha(0);
            _edenOrbitalLine.SetAlpha(0);
            _noak.SetAlpha(0);
            _noakOrbitalLine.SetAlpha(0);
            // Stops planet motion and text updates in Update until SetActive sets this back to
            // true.
            _active = false;
        }
        
        private void Update()
        {
            // Runs once, on the first frame after Awake, whatever _active is.
            if (!_firstFrameUpdate)
            {
                GameEvents.ChangeTargetOnCamera.Trigger(gameObject);
                _firstFrameUpdate = true;
            }
            
            // Checked before the _active return, so the camera takeover can happen while the
            // diagram is still hidden.
            if (!_cameraActivated && CameraManager.Instance.CameraMain.GetComponent<CinemachineBrain>().ActiveVirtualCamera != null)
            {
                CameraManager.Instance.CameraMain.GetComponent<CinemachineBrain>().ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
                _menuCamera.Priority = CameraPriorityConstants.ACTIVE;
                _cameraActivated = true;
            }
            
            // Returning here keeps angles, positions and texts frozen while inactive.
            if (!_active) return;
            
            RotatePlanetAryish();
            MoveYelad();
            MoveEden();
            MoveNoak();
        }

        /// <summary>
        /// Steps Yelad's angle by speed times frame time and places the planet on an ellipse
        /// centred on the orbit line's transform, using half the orbit bounds' width and height as
        /// the radii.
        /// </summary>
        private void MoveYelad()
        {
            _yeladAlpha += _yeladVelocity * Time.deltaTime;
            // One add or subtract keeps the angle in 0 to 360 while a frame's step stays under 360
            // degrees.
            if (_yeladAlpha > 360) _yeladAlpha -= 360;
            if (_yeladAlpha < 0) _yeladAlpha += 360;
            // With bounds 10 by 6 and angle 90, the offset is (0, 3), the top of the ellipse.
            _newPosition.x = _yeladOrbitalLine.bounds.size.x / 2 * Mathf.Cos(_yeladAlpha * Mathf.Deg2Rad);
            _newPosition.y = _yeladOrbitalLine.bounds.size.y / 2 * Mathf.Sin(_yeladAlpha * Mathf.Deg2Rad);
            _yeladPlanet.transform.position = _yeladOrbitalLine.transform.position + _newPosition;
            
            // Manejo del texto planetario
            if (_yeladEnableTextAngle < _yeladDisableTextAngle)
            {
                // Plain window: with enable 30 and disable 120, text is on for angles 30 to 120
                // inclusive and turned off outside. Enable and Disable are called only when the
                // state has to change.
                foreach (var text in _yeladText)
                {
                    if (!text.IsEnable() && _yeladAlpha >= _yeladEnableTextAngle && _yeladAlpha <= _yeladDisableTextAngle)
                    {
                        text.Enable();
                    }
                    else if (text.IsEnable())
                    {
                        if (_yeladAlpha < _yeladEnableTextAngle || _yeladAlpha > _yeladDisableTextAngle)
                        {
                            text.Disable(false);
                        }
                    }
                }
            }
            else
            {
                // Wrapping window: with enable 300 and disable 60, text is on above 300 or below
                // 60. If both angles are equal, text shows at every angle except that exact one.
                foreach (var text in _yeladText)
                {
                    if (!text.IsEnable() && (_yeladAlpha > _yeladEnableTextAngle || _yeladAlpha < _yeladDisableTextAngle))
                    {
                        text.Enable();
                    }
                    else if (text.IsEnable() && _yeladAlpha <= _yeladEnableTextAngle && _yeladAlpha >= _yeladDisableTextAngle)
                    {
                        text.Disable(false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same steps as MoveYelad, using Eden's angle, speed, orbit line and text window.
        /// </summary>
        private void MoveEden()
        {
            _edenAlpha += _edenVelocity * Time.deltaTime;
            if (_edenAlpha > 360) _edenAlpha -= 360;
            if (_edenAlpha < 0) _edenAlpha += 360;
            _newPosition.x = _edenOrbitalLine.bounds.size.x / 2 * Mathf.Cos(_edenAlpha * Mathf.Deg2Rad);
            _newPosition.y = _edenOrbitalLine.bounds.size.y / 2 * Mathf.Sin(_edenAlpha * Mathf.Deg2Rad);
            _edenPlanet.transform.position = _edenOrbitalLine.transform.position + _newPosition;

            // Manejo del texto planetario
            if (_edenEnableTextAngle < _edenDisableTextAngle)
            {
                foreach (var text in _edenText)
                {
                    if (!text.IsEnable() && _edenAlpha >= _edenEnableTextAngle && _edenAlpha <= _edenDisableTextAngle)
                    {
                        text.Enable();
                    }
                    else if (text.IsEnable())
                    {
                        if (_edenAlpha < _edenEnableTextAngle || _edenAlpha > _edenDisableTextAngle)
                        {
                            text.Disable(false);
                        }
                    }
                }
            }
            else
            {
                foreach (var text in _edenText)
                {
                    if (!text.IsEnable() && (_edenAlpha > _edenEnableTextAngle || _edenAlpha < _edenDisableTextAngle))
                    {
                        text.Enable();
                    }
                    else if (text.IsEnable() && _edenAlpha <= _edenEnableTextAngle && _edenAlpha >= _edenDisableTextAngle)
                    {
                        text.Disable(false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same steps as MoveYelad for Noak, plus it turns the sprite with its orbit and drives the
        /// _aryishText window from Noak's angle.
        /// </summary>
        private void MoveNoak()
        {
            _noakAlpha += _noakVelocity * Time.deltaTime;
            if (_noakAlpha > 360) _noakAlpha -= 360;
            if (_noakAlpha < 0) _noakAlpha += 360;
            _newPosition.x = _noakOrbitalLine.bounds.size.x / 2 * Mathf.Cos(_noakAlpha * Mathf.Deg2Rad);
            _newPosition.y = _noakOrbitalLine.bounds.size.y / 2 * Mathf.Sin(_noakAlpha * Mathf.Deg2Rad);
            _noak.transform.position = _noakOrbitalLine.transform.position + _newPosition;
            // The z rotation follows the orbit angle; clockwise orbits add 180 so the sprite faces
            // the other way.
            _noak.transform.rotation = Quaternion.Euler(0, 0, _noakClockwiseRotation ? 180+_noakAlpha : _noakAlpha);
            
            // Manejo del texto planetario
            if (_noakEnableTextAngle < _noakDisableTextAngle)
            {
                foreach (var text in _noakText)
                {
                    if (!text.IsEnable() && _noakAlpha >= _noakEnableTextAngle && _noakAlpha <= _noakDisableTextAngle)
                    {
                        text.Enable();
                    }
                    else if (text.IsEnable())
                    {
                        if (_noakAlpha < _noakEnableTextAngle || _noakAlpha > _noakDisableTextAngle)
                        {
                            text.Disable(false);
                        }
                    }
                }
            }
            else
            {
                foreach (var text in _noakText)
                {
                    if (!text.IsEnable() && (_noakAlpha > _noakEnableTextAngle || _noakAlpha < _noakDisableTextAngle))
                    {
                        text.Enable();
                    }
                    else if (text.IsEnable() && _noakAlpha <= _noakEnableTextAngle && _noakAlpha >= _noakDisableTextAngle)
                    {
                        text.Disable(false);
                    }
                }
            }
            
            // Same plain and wrapping window logic as above, with _noakEnableAryishTextAngle and
            // _noakDisableAryishTextAngle compared against Noak's angle.
            if (_noakEnableAryishTextAngle < _noakDisableAryishTextAngle)
            {
                foreach (var text in _aryishText)
                {
                    if (!text.IsEnable() && _noakAlpha >= _noakEnableAryishTextAngle && _noakAlpha <= _noakDisableAryishTextAngle)
                    {
                        text.Enable();
                    }
                    else if (text.IsEnable())
                    {
                        if (_noakAlpha < _noakEnableAryishTextAngle || _noakAlpha > _noakDisableAryishTextAngle)
                        {
                            text.Disable(false);
                        }
                    }
                }
            }
            else
            {
                foreach (var text in _aryishText)
                {
                    if (!text.IsEnable() && (_noakAlpha > _noakEnableAryishTextAngle || _noakAlpha < _noakDisableAryishTextAngle))
                    {
                        text.Enable();
                    }
                    else if (text.IsEnable() && _noakAlpha <= _noakEnableAryishTextAngle && _noakAlpha >= _noakDisableAryishTextAngle)
                    {
                        text.Disable(false);
                    }
                }
            }
        }

        /// <summary>
        /// Spins the Aryish sprite in place without moving it.
        /// </summary>
        private void RotatePlanetAryish()
        {
            // Each frame reads the current z angle and adds speed times frame time; at 1 degree
            // per second a full turn takes 360 seconds.
            _aryishPlanet.transform.rotation = Quaternion.Euler(0, 0, _aryishPlanet.transform.rotation.eulerAngles.z + _aryishRotationVelocity * Time.deltaTime);
        }
        
        /// <summary>
        /// Shows the star field and fades each sprite in. Planets fade to full opacity and orbit
        /// lines to the opacities saved in Awake. A positive customFadeIn replaces _fadeInTime for
        /// this call.
        /// </summary>
        public void SetActive(float customFadeIn = 0f)
        {
            // Does nothing if already active, so repeated calls don't restart the fades.
            if (_active) return;
            _active = true;
            
            _starField.gameObject.SetActive(true);
            // Kills any tween on the sprite, such as a fade-out still running from SetNotActive,
            // before starting the new fade.
            var tweens = DOTween.TweensByTarget(_aryishPlanet);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _aryishPlanet.DOFade(1, customFadeIn > 0f ? customFadeIn : _fadeInTime);
            tweens = DOTween.TweensByTarget(_aryishOrbitalLine1);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            // Fades to the value saved in Awake, not to 1.
            _aryishOrbitalLine1.DOFade(_originalOrbitalFade1, customFadeIn > 0f ? customFadeIn : _fadeInTime);
            tweens = DOTween.TweensByTarget(_aryishOrbitalLine2);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _aryishOrbitalLine2.DOFade(_originalOrbitalFade2, customFadeIn > 0f ? customFadeIn : _fadeInTime);
            
            tweens = DOTween.TweensByTarget(_yeladPlanet);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _yeladPlanet.DOFade(1, customFadeIn > 0f ? customFadeIn : _fadeInTime);
            tweens = DOTween.TweensByTarget(_yeladOrbitalLine);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _yeladOrbitalLine.DOFade(_originalYeladOrbitalLine, customFadeIn > 0f ? customFadeIn : _fadeInTime);
            tweens = DOTween.TweensByTarget(_edenPlanet);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _edenPlanet.DOFade(1, customFadeIn > 0f ? customFadeIn : _fadeInTime);
            tweens = DOTween.TweensByTarget(_edenOrbitalLine);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _edenOrbitalLine.DOFade(_originalEdenOrbitalLine, customFadeIn > 0f ? customFadeIn : _fadeInTime);
            
            tweens = DOTween.TweensByTarget(_noak);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _noak.DOFade(1, customFadeIn > 0f ? customFadeIn : _fadeInTime);
            tweens = DOTween.TweensByTarget(_noakOrbitalLine);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _noakOrbitalLine.DOFade(_originalNoakOrbitalFade, customFadeIn > 0f ? customFadeIn : _fadeInTime);
        }

        /// <summary>
        /// Hides the star field at once, fades every sprite to 0 over _fadeOutTime and turns every
        /// text list off. It has no early return, so each call restarts the fade-outs.
        /// </summary>
        public void SetNotActive()
        {
            // Set first so later Update calls skip motion while sprites are fading out.
            _active = false;
            
            // Hidden at once rather than faded, unlike the sprites below.
            _starField.gameObject.SetActive(false);
            var tweens = DOTween.TweensByTarget(_aryishPlanet);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _aryishPlanet.DOFade(0, _fadeOutTime);
            tweens = DOTween.TweensByTarget(_aryishOrbitalLine1);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _aryishOrbitalLine1.DOFade(0, _fadeOutTime);
            tweens = DOTween.TweensByTarget(_aryishOrbitalLine2);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _aryishOrbitalLine2.DOFade(0, _fadeOutTime);
            
            tweens = DOTween.TweensByTarget(_yeladPlanet);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _yeladPlanet.DOFade(0, _fadeOutTime);
            tweens = DOTween.TweensByTarget(_yeladOrbitalLine);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _yeladOrbitalLine.DOFade(0, _fadeOutTime);
            tweens = DOTween.TweensByTarget(_edenPlanet);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _edenPlanet.DOFade(0, _fadeOutTime);
            tweens = DOTween.TweensByTarget(_edenOrbitalLine);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _edenOrbitalLine.DOFade(0, _fadeOutTime);
            
            tweens = DOTween.TweensByTarget(_noak);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _noak.DOFade(0, _fadeOutTime);
            tweens = DOTween.TweensByTarget(_noakOrbitalLine);
            if (tweens != null)
                foreach (var tween in tweens)
                    tween.Kill();
            _noakOrbitalLine.DOFade(0, _fadeOutTime);
            
            // Called on every text regardless of its state; the Move methods use Disable(false),
            // while this uses Disable(true).
            foreach (var text in _aryishText) text.Disable(true);
            foreach (var text in _noakText) text.Disable(true);
            foreach (var text in _yeladText) text.Disable(true);
            foreach (var text in _edenText) text.Disable(true);
        }
    }
}
