/*
 * Positions and animates the visuals of a bridge: two containers, a start and an end emitter, a
 * line-renderer laser beam with a light and particles at its tip, smoke, idle lightning particles
 * and container light sprites. SetupElements mirrors these children along the local X axis and
 * places them from the plate count and plate size. OnDrawGizmos runs the same placement in the
 * editor, with values read from the Bridge component on the same object. ActivateBeam and
 * DeactivateBeam grow or shrink the beam between the origin and a computed tip with DOTween, and
 * swap the beam particles for the lightning. SwitchOnContainer and SwitchOffContainer fade the
 * container sprites, and each pair kills its shared stored sequence before starting a new one.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using System.Collections.Generic;
using DG.Tweening;
using DG.DeExtensions;
namespace SelveRa.EvbeLia
{
    /// <summary>
    /// ActivateBeam computes the beam tip from the start emitter's current local X, and the beam
    /// methods never move the emitters themselves. SetupElements, or the gizmo pass, should
    /// therefore already have placed them for the same direction and plate count.
    /// </summary>
    public class BridgeVisualEffects : MonoBehaviour
    {
        //MEMBERS --------------------------------
        [Header("Game object elements")]
        [SerializeField, Tooltip("The front container game object.")]
        GameObject _frontContainer;
        /// <summary>
        /// Applied as it is for a left-to-right bridge; for a right-to-left bridge its X is negated
        /// and its Z is set to 1.
        /// </summary>
        [SerializeField, Tooltip("The front container local position from the start point object.")]
        Vector2 _frontContainerLocalPosition = Vector2.zero;
        [SerializeField, Tooltip("The back container game object.")]
        GameObject _backContainer;
        /// <summary>
        /// Kept only while its X lies farther out than the front container X plus the plate stack.
        /// Otherwise SetupElements derives the back container X from the plate count and keeps only
        /// this Y.
        /// </summary>
        [SerializeField, Tooltip("The back container local positon from the start point object when there are few plates (otherwise the back container is moved on X axis).")]
        Vector2 _backContainerMinLocalPosition = Vector2.zero;
        [SerializeField, Tooltip("The start emitter game object.")]
        GameObject _startEmitter;
        /// <summary>
        /// Also sets the end emitter placement: the end emitter sits this far back from the far end
        /// of the plates, at the same Y.
        /// </summary>
        [SerializeField, Tooltip("The start emitter position from the start point object.")]
        Vector2 _startEmitterLocalPosition = Vector2.zero;
        [SerializeField, Tooltip("The end emitter game object.")]
        GameObject _endEmitter;
        [Header("Laser beam")]
        [SerializeField, Tooltip("The laser beam line renderer.")]
        LineRenderer _laserBeam;
        [SerializeField, Tooltip("The particles system of the start position of the laser beam.")]
        ParticleSystem _startParticles;
        [SerializeField, Tooltip("The light on the tip of the laser beam.")]
        Light2D _endLight;
        [SerializeField, Tooltip("The particles system on the tip of the laser beam.")]
        ParticleSystem _endParticles;
        [SerializeField, Tooltip("The small smoke particles system on the start position of the laser beam.")]
        ParticleSystem _smallSmoke;
        [SerializeField, Tooltip("The 'big' smoke particles system on the start position of the laser beam.")]
        ParticleSystem _bigSmoke;
        [Header("Particles when not active")]
        [SerializeField, Tooltip("The particles systems of lightining used when the bridge is closed.")]
        List<ParticleSystem> _lightining = new List<ParticleSystem>();
        /// <summary>
        /// Duration of the beam growth or retraction, and one of the two values whose maximum
        /// decides when the tip light starts fading out.
        /// </summary>
        [SerializeField, Tooltip("The time to reach the end emitter for the laser beam.")]
        float _laserTime = 2f;
        [SerializeField, Tooltip("The curve for the laser beam movement.")]
        AnimationCurve _laserCurve = new AnimationCurve();
        /// <summary>
        /// Duration of each tip-light intensity tween. A full beam animation lasts the longer of
        /// this and _laserTime, plus this again: 2 + 0.5 = 2.5 seconds with the defaults.
        /// </summary>
        [SerializeField, Tooltip("The time to turn on/off the end light of the laser beam.")]
        float _switchLightsTime = 0.5f;
        [SerializeField, Tooltip("The switch curve for end light.")]
        AnimationCurve _switchLightCurve = new AnimationCurve();
        [SerializeField, Tooltip("The lights of front and back containers.")]
        List<SpriteRenderer> _containerLights = new List<SpriteRenderer>();
        /// <summary>
        /// Alpha the container sprites reach when switched on, in both the fade and the instant
        /// path. The Range attribute keeps it between 0 and 1 in the inspector.
        /// </summary>
        [SerializeField, Range(0f, 1f), Tooltip("The alpha max values of container lights.")]
        float _containerLightsMaxValues = 1f;
        [SerializeField, Tooltip("The time to turn on/off the lights of containes.")]
        float _containerLightsSwitchTime = 1f;
        [SerializeField, Tooltip("The switch curve for containers lights.")]
        AnimationCurve _containerLightsCurve = new AnimationCurve();

        /// <summary>
        /// Current beam animation. ActivateBeam and DeactivateBeam kill it before replacing it, so
        /// only one beam animation writes to the beam, light and tip particles at a time.
        /// </summary>
        Sequence _beamSequence;
        /// <summary>
        /// Current container light fade. It is kept apart from _beamSequence so that switching the
        /// container lights never kills a beam animation, and the reverse.
        /// </summary>
        Sequence _containerSequence;



        //METHODS --------------------------------
        /// <summary>
        /// Setups the bridge visual elements.
        /// </summary>
        /// <param name="leftToRight">If setted to true the bridge will be to the right from start point.</param>
        /// <param name="numberPlates">The number of plates present in the scene.</param>
        /// <param name="colliderPlate">The collider of the plate.</param>
        /// <param name="offsetY">The offset distance between every plate</param>
        public void SetupElements(bool leftToRight, int numberPlates, BoxCollider2D colliderPlate, float offsetY)
        {
            // Left-to-right uses the configured local positions as they are. Right-to-left negates
            // every X and puts the front container, the start emitter and the minimum back
            // position at Z 1; the Vector2 assignments in this branch leave Z at 0.
            if (leftToRight == true)
            {
                //FRONT CONTAINER SETUP
                _frontContainer.transform.localPosition = _frontContainerLocalPosition;
                // X scale is forced to a positive magnitude with Mathf.Abs instead of being
                // negated, so repeated calls for the same direction never flip the sprite back.
                _frontContainer.transform.localScale = new Vector3(Mathf.Abs(_frontContainer.transform.localScale.x), _frontContainer.transform.localScale.y, _frontContainer.transform.localScale.z);
                //START EMITTER SETUP
                _startEmitter.transform.localPosition = _startEmitterLocalPosition;
                _startEmitter.transform.localScale = new Vector3(Mathf.Abs(_startEmitter.transform.localScale.x), _startEmitter.transform.localScale.y, _startEmitter.transform.localScale.z);
                //BACK CONTAINER SETUP
                if (Mathf.Abs(_backContainerMinLocalPosition.x) > Mathf.Abs(_frontContainerLocalPosition.x) + (numberPlates * offsetY))
                {
                    // Few plates: the configured back X is still farther out than the front X plus
                    // numberPlates * offsetY, so it is kept. For example, front X 1, minimum back
                    // X -3 and offset 0.5: with 2 plates, 3 > 1 + 1 takes this branch; with 6
                    // plates, 3 > 4 fails.
                    _backContainer.transform.localPosition = _backContainerMinLocalPosition;
                }
                else
                {
                    // The back container is shifted from the front container by the plate stack:
                    // in the 6-plate example, X = 1 - 3 = -2. The Vector3 with Z 0 also resets Z.
                    _backContainer.transform.localPosition = new Vector3(_frontContainerLocalPosition.x - (numberPlates * offsetY), _backContainerMinLocalPosition.y, 0f);
                }
                _backContainer.transform.localScale = new Vector3(Mathf.Abs(_backContainer.transform.localScale.x), _backContainer.transform.localScale.y, _backContainer.transform.localScale.z);
                //END EMITTER SETUP
                _endEmitter.transform.localPosition = new Vector2((numberPlates * colliderPlate.size.x) - _startEmitterLocalPosition.x, _startEmitterLocalPosition.y);
                // The end emitter was just placed at the plate run minus the start emitter offset.
                // For example, 4 plates of collider width 1.5 and a start X of 0.25 give 6 - 0.25
                // = 5.75.
                _endEmitter.transform.localScale = new Vector3(Mathf.Abs(_endEmitter.transform.localScale.x), _endEmitter.transform.localScale.y, _endEmitter.transform.localScale.z);
                //END PARTICLES SETUP
                _endParticles.transform.localScale = new Vector3(Mathf.Abs(_endParticles.transform.localScale.x), _endParticles.transform.localScale.y, _endParticles.transform.localScale.z);
            }
            else
            {
                //FRONT CONTAINER SETUP
                _frontContainer.transform.localPosition = new Vector3(-_frontContainerLocalPosition.x, _frontContainerLocalPosition.y, 1f);
                // X scale is forced negative with -Mathf.Abs, so this mirrors the sprite even if
                // it was already mirrored by an earlier call.
                _frontContainer.transform.localScale = new Vector3(-Mathf.Abs(_frontContainer.transform.localScale.x), _frontContainer.transform.localScale.y, _frontContainer.transform.localScale.z);
                //START EMITTER SETUP
                _startEmitter.transform.localPosition = new Vector3(-_startEmitterLocalPosition.x, _startEmitterLocalPosition.y, 1f);
                _startEmitter.transform.localScale = new Vector3(-Mathf.Abs(_startEmitter.transform.localScale.x), _startEmitter.transform.localScale.y, _startEmitter.transform.localScale.z);
                //BACK CONTAINER SETUP
                if (Mathf.Abs(_backContainerMinLocalPosition.x) > Mathf.Abs(_frontContainerLocalPosition.x) + (numberPlates * offsetY))
                {
                    // Mirror of the few-plates case: the minimum X is negated and placed at Z 1.
                    _backContainer.transform.localPosition = new Vector3(-_backContainerMinLocalPosition.x, _backContainerMinLocalPosition.y, 1f);
                }
                else
                {
                    // Mirror of the left-to-right shift: the front X is negated and the stack
                    // length added. In the 6-plate example this gives -1 + 3 = 2 instead of -2.
                    _backContainer.transform.localPosition = new Vector3(-_frontContainerLocalPosition.x + (numberPlates * offsetY), _backContainerMinLocalPosition.y, 0f);
                }
                _backContainer.transform.localScale = new Vector3(-Mathf.Abs(_backContainer.transform.localScale.x), _backContainer.transform.localScale.y, _backContainer.transform.localScale.z);
                //END EMITTER SETUP
                _endEmitter.transform.localPosition = new Vector2(-(numberPlates * colliderPlate.size.x) + _startEmitterLocalPosition.x, _startEmitterLocalPosition.y);
                // The end emitter was just placed at the mirrored far end: -6 + 0.25 = -5.75 in
                // the 4-plate example.
                _endEmitter.transform.localScale = new Vector3(-Mathf.Abs(_endEmitter.transform.localScale.x), _endEmitter.transform.localScale.y, _endEmitter.transform.localScale.z);
                //END PARTICLES SETUP
                _endParticles.transform.localScale = new Vector3(-Mathf.Abs(_endParticles.transform.localScale.x), _endParticles.transform.localScale.y, _endParticles.transform.localScale.z);
            }
            //LIGHTINING PARTICLES SETUP
            foreach (ParticleSystem lightning in _lightining)
            {
                // X is half the signed distance between the two emitters, and Y is the start
                // emitter height plus the laser beam's own local Y. For example, emitters at 0.25
                // and 5.75 give X 2.75; mirrored emitters at -0.25 and -5.75 give -2.75.
                lightning.transform.localPosition = new Vector2((_endEmitter.transform.localPosition.x - _startEmitter.transform.localPosition.x) / 2f, _startEmitter.transform.localPosition.y + _laserBeam.transform.localPosition.y);
                // The shape module is a struct whose setters write through to the particle system,
                // so assigning scale on this local copy changes the emitter.
                var shape = lightning.shape;
                // Shape width covers the whole gap between the emitters in either direction, 5.5
                // in the example above, while its Y and Z scale are kept.
                shape.scale = new Vector3(Mathf.Abs(_endEmitter.transform.localPosition.x - _startEmitter.transform.localPosition.x), shape.scale.y, shape.scale.z);
            }
        }

        /// <summary>
        /// Actives the laser beam of the bridge.
        /// </summary>
        /// <param name="leftToRight">If setted to true the bridge will be to the right from start point.</param>
        /// <param name="numberPlates">The number of plates present in the scene.</param>
        /// <param name="colliderPlate">The collider of the plate.</param>
        /// <param name="instantly">If setted to true the laser beam will activate instantly without animations.</param>
        public void ActivateBeam(bool leftToRight, int numberPlates, BoxCollider2D colliderPlate, bool instantly)
        {
            // Killing first stops a half-finished activation or deactivation from still writing to
            // the beam while this one runs. Kill without arguments does not complete the old
            // tweens, so they stay where they stopped.
            if (_beamSequence != null)
            {
                _beamSequence.Kill();
            }

            if (instantly == false)
            {
                // Every tween below is inserted at time 0, so they run in parallel. The light
                // rises to intensity 1 while the beam extends.
                _beamSequence = DOTween.Sequence();
                _beamSequence.Insert(0f, DOTween.To(() => _endLight.intensity, x => _endLight.intensity = x, 1f, _switchLightsTime).SetEase(_switchLightCurve));

                // The growth tween's getter returns this captured zero vector, so the beam always
                // regrows from the origin, whatever length a killed deactivation left behind.
                Vector3 beamPosition = new Vector3(0f, 0f, 0f);
                _laserBeam.SetPosition(0, beamPosition);
                if (_laserBeam.positionCount == 1)
                {
                    _laserBeam.SetPosition(1, beamPosition);
                }
                // The tip light starts on the beam's current second point before it is tweened
                // along X.
                _endLight.transform.localPosition = _laserBeam.GetPosition(1);

                // Tip X is the plate run minus twice the combined X of the start emitter and the
                // beam. With 4 plates of width 1.5, start emitter X 0.25 and beam X 0.1,
                // left-to-right gives 6 - 0.7 = 5.3. Because SetupElements negates the start
                // emitter X, right-to-left gives 6 + (-0.25 - 0.1) * 2, also 5.3.
                if (leftToRight == true)
                {
                    // The beam point, the light and the tip particles share one target, duration
                    // and curve, so light and particles stay on the tip throughout. The tween
                    // writes only to point 1.
                    _beamSequence.Insert(0f, DOTween.To(() => beamPosition, x => _laserBeam.SetPosition(1, x), new Vector3(numberPlates * colliderPlate.size.x - (_startEmitter.transform.localPosition.x + _laserBeam.transform.localPosition.x) * 2, 0f, 0f), _laserTime).SetEase(_laserCurve));
                    _beamSequence.Insert(0f, _endLight.transform.DOLocalMoveX(numberPlates * colliderPlate.size.x - (_startEmitter.transform.localPosition.x + _laserBeam.transform.localPosition.x) * 2, _laserTime).SetEase(_laserCurve));
                    _beamSequence.Insert(0f, _endParticles.transform.DOLocalMoveX(numberPlates * colliderPlate.size.x - (_startEmitter.transform.localPosition.x + _laserBeam.transform.localPosition.x) * 2, _laserTime).SetEase(_laserCurve));
                }
                else
                {
                    // The same three tweens for right-to-left, using the formula whose sign
                    // matches the mirrored start emitter.
                    _beamSequence.Insert(0f, DOTween.To(() => beamPosition, x => _laserBeam.SetPosition(1, x), new Vector3(numberPlates * colliderPlate.size.x + (_startEmitter.transform.localPosition.x - _laserBeam.transform.localPosition.x) * 2, 0f, 0f), _laserTime).SetEase(_laserCurve));
                    _beamSequence.Insert(0f, _endLight.transform.DOLocalMoveX(numberPlates * colliderPlate.size.x + (_startEmitter.transform.localPosition.x - _laserBeam.transform.localPosition.x) * 2, _laserTime).SetEase(_laserCurve));
                    _beamSequence.Insert(0f, _endParticles.transform.DOLocalMoveX(numberPlates * colliderPlate.size.x + (_startEmitter.transform.localPosition.x - _laserBeam.transform.localPosition.x) * 2, _laserTime).SetEase(_laserCurve));
                }

                // After the parallel inserts, the sequence length is the longer of _laserTime and
                // _switchLightsTime (2 seconds with the defaults). The fade to 0 therefore begins
                // only once the beam has arrived.
                float switchIn = _beamSequence.Duration(true);
                _beamSequence.Insert(switchIn, DOTween.To(() => _endLight.intensity, x => _endLight.intensity = x, 0f, _switchLightsTime).SetEase(_switchLightCurve));
                _beamSequence.Play();
            }
            else
            {
                // Clears any intensity that a killed sequence left on the tip light.
                _endLight.intensity = 0f;
                _laserBeam.SetPosition(0, Vector3.zero);
                // The instant path uses the same tip formula as the animation for each direction,
                // and puts no light at the tip.
                _laserBeam.SetPosition(1, new Vector3(leftToRight == true ? numberPlates * colliderPlate.size.x - (_startEmitter.transform.localPosition.x + _laserBeam.transform.localPosition.x) * 2 : numberPlates * colliderPlate.size.x + (_startEmitter.transform.localPosition.x - _laserBeam.transform.localPosition.x) * 2, 0f, 0f));
            }

            // Both paths start the smoke and beam particles and stop every idle lightning system
            // at once, so this swap happens at the start of an animated activation rather than at
            // its end.
            _smallSmoke.Play();
            _bigSmoke.Play();
            _endParticles.Play();
            _startParticles.Play();
            foreach (ParticleSystem lightning in _lightining)
            {
                lightning.Stop();
            }
        }

        /// <summary>
        /// Deactivates the laser beam of the bridge.
        /// </summary>
        /// <param name="leftToRight">If setted to true the bridge will be to the right from start point.</param>
        /// <param name="numberPlates">The number of plates present in the scene.</param>
        /// <param name="colliderPlate">The collider of the plate.</param>
        /// <param name="instantly">If setted to true the laser beam will deactivate instantly without animations.</param>
        public void DeactivateBeam(bool leftToRight, int numberPlates, BoxCollider2D colliderPlate, bool instantly)
        {
            // A deactivation killed midway never runs its OnComplete callback. The particle state
            // is then left to whichever call replaced it.
            if (_beamSequence != null)
            {
                _beamSequence.Kill();
            }

            if (instantly == false)
            {
                // The light is first snapped to the beam's current tip, so a beam interrupted
                // mid-growth retracts from where it stopped.
                _endLight.transform.localPosition = _laserBeam.GetPosition(1);
                _beamSequence = DOTween.Sequence();
                // The light rises to 1 while the beam retracts, mirroring the activation.
                _beamSequence.Insert(0f, DOTween.To(() => _endLight.intensity, x => _endLight.intensity = x, 1f, _switchLightsTime).SetEase(_switchLightCurve));
                // Unlike the activation, this getter reads the live second point, so the
                // retraction starts from the current length. It ends at the origin, and the light
                // and tip particles are pulled back to X 0 with the same time and curve.
                _beamSequence.Insert(0f, DOTween.To(() => _laserBeam.GetPosition(1), x => _laserBeam.SetPosition(1, x), new Vector3(0f, 0f, 0f), _laserTime).SetEase(_laserCurve));
                _beamSequence.Insert(0f, _endLight.transform.DOLocalMoveX(0f, _laserTime).SetEase(_laserCurve));
                _beamSequence.Insert(0f, _endParticles.transform.DOLocalMoveX(0f, _laserTime).SetEase(_laserCurve));

                // As in ActivateBeam, the fade-out starts after the longer of the retraction and
                // the light-up.
                float switchIn = _beamSequence.Duration(true);
                _beamSequence.Insert(switchIn, DOTween.To(() => _endLight.intensity, x => _endLight.intensity = x, 0f, _switchLightsTime).SetEase(_switchLightCurve));
                // The beam particles stop and the idle lightning resumes only after the whole
                // sequence, fade-out included, completes.
                _beamSequence.OnComplete(
                    () =>
                    {
                        _endParticles.Stop();
                        _startParticles.Stop();
                        _smallSmoke.Stop();
                        _bigSmoke.Stop();
                        foreach (ParticleSystem lightning in _lightining)
                        {
                            lightning.Play();
                        }
                    }
                );
                _beamSequence.Play();
                // Returning here keeps the instant shutdown below from also running and cutting
                // the animation short.
                return;
            }

            // Instant path: everything the animated path ends in is set at once, with both beam
            // points at the origin and the light off.
            _endLight.intensity = 0f;
            _laserBeam.SetPosition(0, Vector3.zero);
            _laserBeam.SetPosition(1, Vector3.zero);
            _endParticles.Stop();
            _startParticles.Stop();
            _smallSmoke.Stop();
            _bigSmoke.Stop();
            foreach (ParticleSystem lightning in _lightining)
            {
                lightning.Play();
            }
        }

        /// <summary>
        /// Actives the container lights of the bridge
        /// </summary>
        /// <param name="instantly">If setted to true the lights will active instantly without animations.</param>
        public void SwitchOnContainer(bool instantly)
        {
            // Killing a running fade stops quick on/off calls from fighting over sprite alpha. The
            // new fade starts from each sprite's current alpha.
            if (_containerSequence != null)
            {
                _containerSequence.Kill();
            }
            if (instantly == false)
            {
                _containerSequence = DOTween.Sequence();
                foreach (SpriteRenderer light in _containerLights)
                {
                    // Every sprite fades in parallel to _containerLightsMaxValues over the same
                    // time and curve. With an empty list, the sequence holds no tweens.
                    _containerSequence.Insert(0f, light.DOFade(_containerLightsMaxValues, _containerLightsSwitchTime).SetEase(_containerLightsCurve));
                }
                _containerSequence.Play();
                return;
            }
            foreach (SpriteRenderer light in _containerLights)
            {
                // The instant path sets alpha directly; the sequence killed above cannot overwrite
                // it afterwards.
                light.SetAlpha(_containerLightsMaxValues);
            }
        }

        /// <summary>
        /// Deactivates the container lights of the bridge
        /// </summary>
        /// <param name="instantly">If setted to true the lights will deactivate instantly without animations.</param>
        public void SwitchOffContainer(bool instantly)
        {
            // Mirror of SwitchOnContainer, with a target alpha of 0.
            if (_containerSequence != null)
            {
                _containerSequence.Kill();
            }
            if (instantly == false)
            {
                _containerSequence = DOTween.Sequence();
                foreach (SpriteRenderer light in _containerLights)
                {
                    _containerSequence.Insert(0f, light.DOFade(0f, _containerLightsSwitchTime).SetEase(_containerLightsCurve));
                }
                _containerSequence.Play();
                return;
            }
            foreach (SpriteRenderer light in _containerLights)
            {
                light.SetAlpha(0f);
            }
        }

        /// <summary>
        /// Draws the gizmos of the bridge.
        /// </summary>
        void OnDrawGizmos()
        {
            // Editor hook that repeats the SetupElements placement, except for the end particle
            // scale flip. It takes direction, plate count, stack offset and plate collider from
            // the Bridge component, so the layout follows those values in the scene view. It moves
            // the child transforms instead of drawing gizmos, and it calls GetComponent on every
            // draw.
            Bridge bridge = GetComponent<Bridge>();

            if (bridge.GetLeftToRight() == true)
            {
                //FRONT CONTAINER SETUP
                _frontContainer.transform.localPosition = _frontContainerLocalPosition;
                // As at runtime, Mathf.Abs forces the facing, so repeated editor redraws never
                // flip the sprites back and forth.
                _frontContainer.transform.localScale = new Vector3(Mathf.Abs(_frontContainer.transform.localScale.x), _frontContainer.transform.localScale.y, _frontContainer.transform.localScale.z);
                //START EMITTER SETUP
                _startEmitter.transform.localPosition = _startEmitterLocalPosition;
                _startEmitter.transform.localScale = new Vector3(Mathf.Abs(_startEmitter.transform.localScale.x), _startEmitter.transform.localScale.y, _startEmitter.transform.localScale.z);
                //BACK CONTAINER SETUP
                if (Mathf.Abs(_backContainerMinLocalPosition.x) > Mathf.Abs(_frontContainerLocalPosition.x) + (bridge.GetNumberPlates() * bridge.GetOffsetStackY()))
                {
                    // Same few-plates test as in SetupElements, with the offset taken from
                    // GetOffsetStackY.
                    _backContainer.transform.localPosition = _backContainerMinLocalPosition;
                }
                else
                {
                    _backContainer.transform.localPosition = new Vector3(_frontContainerLocalPosition.x - (bridge.GetNumberPlates() * bridge.GetOffsetStackY()), _backContainerMinLocalPosition.y, 0f);
                }
                _backContainer.transform.localScale = new Vector3(Mathf.Abs(_backContainer.transform.localScale.x), _backContainer.transform.localScale.y, _backContainer.transform.localScale.z);
                //END EMITTER SETUP
                _endEmitter.transform.localPosition = new Vector2((bridge.GetNumberPlates() * bridge.GetPlateCollider().size.x) - _startEmitterLocalPosition.x, _startEmitterLocalPosition.y);
                // The end emitter was placed using the width of the Bridge's plate collider,
                // matching the runtime placement.
                _endEmitter.transform.localScale = new Vector3(Mathf.Abs(_endEmitter.transform.localScale.x), _endEmitter.transform.localScale.y, _endEmitter.transform.localScale.z);
            }
            else
            {
                //FRONT CONTAINER SETUP
                _frontContainer.transform.localPosition = new Vector3(-_frontContainerLocalPosition.x, _frontContainerLocalPosition.y, 1f);
                _frontContainer.transform.localScale = new Vector3(-Mathf.Abs(_frontContainer.transform.localScale.x), _frontContainer.transform.localScale.y, _frontContainer.transform.localScale.z);
                //START EMITTER SETUP
                _startEmitter.transform.localPosition = new Vector3(-_startEmitterLocalPosition.x, _startEmitterLocalPosition.y, 1f);
                _startEmitter.transform.localScale = new Vector3(-Mathf.Abs(_startEmitter.transform.localScale.x), _startEmitter.transform.localScale.y, _startEmitter.transform.localScale.z);
                //BACK CONTAINER SETUP
                if (Mathf.Abs(_backContainerMinLocalPosition.x) > Mathf.Abs(_frontContainerLocalPosition.x) + (bridge.GetNumberPlates() * bridge.GetOffsetStackY()))
                {
                    // Mirrored minimum back position at Z 1, as at runtime.
                    _backContainer.transform.localPosition = new Vector3(-_backContainerMinLocalPosition.x, _backContainerMinLocalPosition.y, 1f);
                }
                else
                {
                    _backContainer.transform.localPosition = new Vector3(-_frontContainerLocalPosition.x + (bridge.GetNumberPlates() * bridge.GetOffsetStackY()), _backContainerMinLocalPosition.y, 0f);
                }
                _backContainer.transform.localScale = new Vector3(-Mathf.Abs(_backContainer.transform.localScale.x), _backContainer.transform.localScale.y, _backContainer.transform.localScale.z);
                //END EMITTER SETUP
                _endEmitter.transform.localPosition = new Vector2(-(bridge.GetNumberPlates() * bridge.GetPlateCollider().size.x) + _startEmitterLocalPosition.x, _startEmitterLocalPosition.y);
                _endEmitter.transform.localScale = new Vector3(-Mathf.Abs(_endEmitter.transform.localScale.x), _endEmitter.transform.localScale.y, _endEmitter.transform.localScale.z);
            }
            //LIGHTINING PARTICLES SETUP
            foreach (ParticleSystem lightning in _lightining)
            {
                // Lightning gets the same half-distance position and gap-wide shape as in
                // SetupElements, so the editor preview matches the runtime layout.
                lightning.transform.localPosition = new Vector2((_endEmitter.transform.localPosition.x - _startEmitter.transform.localPosition.x) / 2f, _startEmitter.transform.localPosition.y + _laserBeam.transform.localPosition.y);
                var shape = lightning.shape;
                shape.scale = new Vector3(Mathf.Abs(_endEmitter.transform.localPosition.x - _startEmitter.transform.localPosition.x), shape.scale.y, shape.scale.z);
            }
        }
    }
}
