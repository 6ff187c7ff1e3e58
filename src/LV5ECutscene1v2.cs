using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelveRa;
using SelveRa.EvbeLia;
using UnityEngine.UI;
using DG.Tweening;
using static SelveRa.EvbeLia.GameEvents;
using Cinemachine;

// Cutscene principal de la LV5 al cruzar la entrada del nucleo del arma (CyberCore)

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Cutscene at the weapon core entrance. Collision with the playable character starts a
    /// coroutine that idles until the element is activated, then runs the walk, three visions and
    /// the core entry in a fixed order.
    /// </summary>
    public class LV5ECutscene1v2 : InteractiveElement
    {
        #region VARIABLES

        // REFERENCIAS PARA ANIMACION
        [SerializeField] private Animator _cutsceneAnimator;
        [SerializeField] private Collider2D _tutorialTrigger;
        [SerializeField] private Collider2D _saveTriggerCollider;

        // REFERENCIAS PARA POSICIONES
        [Space]
        [SerializeField] private Transform _sevenAscentionPosition;
        [SerializeField] private Transform _leftActivatePosition;
        [SerializeField] private Transform _rightActivatePosition;
        [SerializeField] private Transform _firstVisionPosition;
        [SerializeField] private Transform _sevenPositionDuringVisions;
        [SerializeField] private Transform _midVisionsPosition;
        [SerializeField] private Transform _startEnterCorePosition;
        [SerializeField] private Transform _lastSevenPosition;

        // REFERENCIAS DE CAMARAS PARA LA CUTSCENE
        [Space]
        [SerializeField] private CinemachineVirtualCamera _midAscentionsCamera;
        [SerializeField] private CinemachineVirtualCamera _visionGoliathCamera;
        [SerializeField] private CinemachineVirtualCamera _visionFourCamera;
        [SerializeField] private CinemachineVirtualCamera _visionSixCamera;
        [SerializeField] private CinemachineVirtualCamera _lastAscentionCamera;
        [SerializeField] private CinemachineVirtualCamera _lastCamera;

        // PARAMETROS PARA SEVEN
        [SerializeField] private float _walkVelocity = 2f;
        [Space]
        [SerializeField] private float _firstAscentionDelay = 1.5f;
        [SerializeField] private float _firstAscentionDuration = 7f;
        [SerializeField] private AnimationCurve _firstAscentionCurve = new();
        [SerializeField] private float _midAscentionsDuration = 5f;
        [SerializeField] private AnimationCurve _midAscentionsCurve = new();
        [SerializeField] private float _enterCoreDuration = 8f;
        [SerializeField] private AnimationCurve _enterCoreCurve = new();

        // CONSTANTES PARA ANIMATOR
        private const string _ANIMATOR_BASE_LAYER = "Base Layer";
        private const string _ANIMATOR_PULSES_LAYER = "Pulses Layer";
        private const string _PRE_PULSES = "StartPulses";
        private const string _SHOW_BEAM_CORE = "ShowBeamCore";
        private const string _START_ASCENSION = "StartAscension";
        private const string _PLAY_FIRST_VISION = "PlayFirstVision";
        private const string _END_FIRST_VISION = "EndFirstVision";
        private const string _PLAY_SECOND_VISION = "PlaySecondVision";
        private const string _END_SECOND_VISION = "EndSecondVision";
        private const string _PLAY_THIRD_VISION = "PlayThirdVision";
        private const string _END_THIRD_VISION = "EndThirdVision";
        private const string _ENTER_CORE = "EnterCore";
        private const string _CLOSE_GROUND = "CloseGround";
        private const string _FINISH = "Finish";
        private const string _STOP = "Stop";
        private const string _TRACTOR_BEAM_SHOWED_TAG = "BeamVisible";

        private const float _MIN_DISTANCE_DESTINATION = 0.1f;

        [Space]
        [SerializeField, Min(0)] private float _firstVisionDuration = 5f;
        [SerializeField, Min(0)] private float _secondVisionDuration = 5f;
        [SerializeField, Min(0)] private float _thirdVisionDuration = 5f;
        [Space]
        [SerializeField] private float _fadeWhiteEaseTime = 1f;
        [SerializeField] private float _fadeWhiteDuration = 0.5f;
        
        // REFERENCIAS Y VARIABLES INTERNAS
        private Coroutine _cutsceneCoroutine;
        private Character _seven;
        private DriveGunCompanion _companion;
        private int _animatorBaseLayerIndex;
        private float _startSevenPosition;
        private DG.Tweening.Sequence _dotweenSequence;
        private WaitForSeconds _waitForQuarterOfSecond = new(0.25f);

        // SFX
        [Header("Sounds")]
        [FMODUnity.EventRef] public string _cutsceneSound = "";

        #endregion


        #region EVENTS

        private void OnCollisionEnter2D(Collision2D collision) {

            // Starts only once: the null check on _cutsceneCoroutine blocks a second start, and
            // Active blocks a start after the scene has already been played.
            if (!Active && collision.gameObject.layer == GameLayersAndTags.L_PLAYABLE_CHARACTER && _cutsceneCoroutine == null) {
                _seven = collision.gameObject.GetComponent<Character>();
                // The cast assumes the character's equipment is a DriveGunEquipment; the companion
                // is moved with the hero on each teleport below.
                _companion = ((DriveGunEquipment)_seven.GetEquipment()).GetCompanion();
                _cutsceneCoroutine = StartCoroutine(PlayCutscene());
            }

        }


        /// <summary>
        /// Se usa este metodo para activar la cutscene al llegar al punto indicado (para la entrada del nucleo del arma).
        /// </summary>
        /// <param name="activator"></param> El parametro se pasa al metodo base.
        public override void Activate(Character activator)
        {
            // Activation counts only while the hero stands strictly between the left and right
            // activate points, and only after the collision has stored _seven; otherwise the call
            // is ignored and the coroutine keeps waiting.
            if (_seven != null && _seven.transform.position.x > _leftActivatePosition.position.x && _seven.transform.position.x < _rightActivatePosition.position.x)
            {
                base.Activate(activator);
                // Switches Active, which releases the wait loop in PlayCutscene.
                Activate();
            }
        }

        #endregion

        #region CUTSCENE

        private IEnumerator PlayCutscene()
        {
            // SE ACTIVA EL ANIMATOR Y LAS PULSACIONES QUE TIENEN QUE HABER ANTES DE ACTIVAR LA CUTSCENE
            if (_cutsceneAnimator.enabled == false) {
                _cutsceneAnimator.enabled = true;
            }

            _cutsceneAnimator.SetTrigger(_PRE_PULSES);
            // The layer index is read here so the tag check on the beam state uses the same layer
            // later.
            _animatorBaseLayerIndex = _cutsceneAnimator.GetLayerIndex(_ANIMATOR_BASE_LAYER);

            // SE ESPERA A QUE SE ACTIVE EL ELEMENTO PARA EMPEZAR LA CUTSCENE
            while (!Active) {
                // The pre-pulses animation plays while this loop runs, so the player can touch the
                // trigger without the cutscene starting yet.
                yield return null;
            }

            // SE EMPIEZA LA CUTSCENE
            UIEvents.CutsceneStart.Trigger();
            InputDeviceManager.Instance.HideCursorForCutscene();
            FMODUnity.RuntimeManager.PlayOneShot(_cutsceneSound);

            // SE DESACTIVA EL COLLIDER DEL TUTORIAL DE LANZAR EL COMPANION DE LA LV5C
            _tutorialTrigger.enabled = false;

            // SEVEN ENTRA EN MODO SCRIPT (SOLO PARA ANIMACIONES!)
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;

            // SE ESPERA A UN FRAME PARA QUE SE ACTUALICE SEVEN (MODO SCRIPT)
            yield return null;

            // SE CALCULA LA DISTANCIA Y SE VE SI DEBE ANDAR O NO HASTA EL PUNTO DE ASCENSION
            float distanceToAscentionPoint = Mathf.Abs(_seven.transform.position.x - _sevenAscentionPosition.transform.position.x);

            // Faces the hero toward the ascension point before walking. If he stands exactly on
            // it, he faces right.
            if (_seven.transform.position.x > _sevenAscentionPosition.transform.position.x) {
                _seven.SetFlipScriptMode(-1, false);
            }
            else {
                _seven.SetFlipScriptMode(1, false);
            }

            _dotweenSequence = null;
            // Within 0.1 units no walk tween is built and _dotweenSequence stays null, so the wait
            // below is skipped. The walk time is distance over speed, so 5 units at 2 units per
            // second takes 2.5 seconds.
            if (distanceToAscentionPoint > _MIN_DISTANCE_DESTINATION) {
                _seven.NextAnimationDictionary[0].Clear();
                _seven.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WalkForward, true));

                _dotweenSequence = DG.Tweening.DOTween.Sequence();
                _dotweenSequence.Insert(0f, _seven.transform.DOMoveX(_sevenAscentionPosition.position.x, distanceToAscentionPoint / _walkVelocity));
            }

            // SE ESPERA A QUE SE COMPLETE LA SECUENCIA
            if (_dotweenSequence != null) {
                yield return _dotweenSequence.WaitForCompletion();
            }

            // SEVEN DEJA DE ANDAR
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true));

            _cutsceneAnimator.SetTrigger(_SHOW_BEAM_CORE);
            // PRIMERA VIBRACION
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationPulse(
                            InputStatus.VibrationPulseType.HighFineImpact,
                            InputStatus.VibrationPriority.Cutscene, 1f);
            // Polled every quarter second instead of every frame. The ascension must not start
            // before the beam state is tagged as visible.
            while (!_cutsceneAnimator.GetCurrentAnimatorStateInfo(_animatorBaseLayerIndex).IsTag(_TRACTOR_BEAM_SHOWED_TAG)) {
                yield return _waitForQuarterOfSecond;
            }
            InputDeviceManager.Instance.DeviceFXManager.SetSimpleVibration(0, 0.2f, InputStatus.VibrationPriority.Cutscene);

            // SE ESPERA UN TIEMPO ANTES DE QUE EMPIECE LA ASCENSION
            yield return new WaitForSeconds(_firstAscentionDelay);

            // SEVEN INTERPLAY2 (SOLO LA ASCENSION Y LAS CARGAS)
            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.TeleportCoreStart, false));
            // The idle teleport request loops after the one-shot start request, so the hero holds
            // the floating pose for the rest of the ascent.
            _seven.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.TeleportCoreIdle, true, 0f, 1f, 0.2f, 1f, true));

            // YA EMPIEZA LA ASCENSION...
            _cutsceneAnimator.SetTrigger(_START_ASCENSION);
            // Camera follow stops so the tweened rise does not drag the camera;
            // StartFollowingTargetOnCamera turns it back on before the core entry.
            GameEvents.StopFollowingTargetOnCamera.Trigger();

            _dotweenSequence = DG.Tweening.DOTween.Sequence();
            _dotweenSequence.Insert(0f, _seven.transform.DOMoveY(_firstVisionPosition.position.y, _firstAscentionDuration).SetEase(_firstAscentionCurve));
            _dotweenSequence.Play();

            // ... Y SE ESPERA A QUE TERMINE
            yield return _dotweenSequence.WaitForCompletion();

            // COMIENZA LA PRIMERA ESCENA CINEMATOGRAFICA
            _cutsceneAnimator.SetTrigger(_PLAY_FIRST_VISION);
            // Whatever virtual camera is live is dropped to the disabled priority so the vision
            // camera wins the blend.
            CameraManager.Instance.CameraMain.GetComponent<CinemachineBrain>().ActiveVirtualCamera.Priority = CameraPriorityConstants.DISABLED;
            _visionGoliathCamera.Priority = CameraPriorityConstants.ACTIVE;
            _visionGoliathCamera.GetComponent<Collider2D>().enabled = true;

            // Each vision is split in two halves. The hero is moved to the vision spot halfway
            // through, while the vision camera hides him. With a duration of 5, the move happens
            // at 2.5 seconds.
            yield return new WaitForSeconds(_firstVisionDuration / 2f);
            _seven.transform.position = _sevenPositionDuringVisions.position;
            _companion.transform.position = _seven.transform.position;

            // SE ESPERA A QUE TERMINE LA MITAD RESTANTE DE LA PRIMERA VISION
            yield return new WaitForSeconds(_firstVisionDuration / 2f);

            // SE TERMINA LA PRIMERA VISION
            _cutsceneAnimator.SetTrigger(_END_FIRST_VISION);
            _visionGoliathCamera.Priority = CameraPriorityConstants.DISABLED;
            _midAscentionsCamera.Priority = CameraPriorityConstants.ACTIVE;


            // SE REINICIA LA SECUENCIA DE DOTWEEN PARA SEVEN Y LANZA LA SIGUIENTE ANIMACION
            _dotweenSequence = DG.Tweening.DOTween.Sequence();
            // Every mid ascent tweens Y to the same height. The hero is reset to the vision spot
            // during each vision, so each rise starts from there.
            _dotweenSequence.Insert(0f, _seven.transform.DOMoveY(_midVisionsPosition.position.y, _midAscentionsDuration).SetEase(_midAscentionsCurve));
            _dotweenSequence.Play();

            yield return _dotweenSequence.WaitForCompletion();

            // COMIENZA LA SEGUNDA VISION
            _cutsceneAnimator.SetTrigger(_PLAY_SECOND_VISION);
            _midAscentionsCamera.Priority = CameraPriorityConstants.DISABLED;
            _visionFourCamera.Priority = CameraPriorityConstants.ACTIVE;
            _visionFourCamera.GetComponent<Collider2D>().enabled = true;

            yield return new WaitForSeconds(_secondVisionDuration / 2f);
            _seven.transform.position = _sevenPositionDuringVisions.position;


            // SE ESPERA A QUE TERMINE LA MITAD RESTANTE DE LA SEGUNDA VISION
            yield return new WaitForSeconds(_secondVisionDuration / 2f);

            // SE TERMINA LA SEGUNDA VISION
            _cutsceneAnimator.SetTrigger(_END_SECOND_VISION);
            _visionFourCamera.Priority = CameraPriorityConstants.DISABLED;
            _midAscentionsCamera.Priority = CameraPriorityConstants.ACTIVE;

            // SE REINICIA LA SECUENCIA DE DOTWEEN PARA SEVEN Y LANZA LA SIGUIENTE ANIMACION
            _dotweenSequence = DG.Tweening.DOTween.Sequence();
            _dotweenSequence.Insert(0f, _seven.transform.DOMoveY(_midVisionsPosition.position.y, _midAscentionsDuration).SetEase(_midAscentionsCurve));
            _dotweenSequence.Play();

            yield return _dotweenSequence.WaitForCompletion();

            // COMIENZA LA TERCERA VISION
            _cutsceneAnimator.SetTrigger(_PLAY_THIRD_VISION);
            _midAscentionsCamera.Priority = CameraPriorityConstants.DISABLED;
            _visionSixCamera.Priority = CameraPriorityConstants.ACTIVE;
            _visionSixCamera.GetComponent<Collider2D>().enabled = true;

            yield return new WaitForSeconds(_thirdVisionDuration / 2f);
            _seven.transform.position = _sevenPositionDuringVisions.position;


            // SE ESPERA A QUE TERMINE LA MITAD RESTANTE DE LA TERCERA VISION
            yield return new WaitForSeconds(_thirdVisionDuration / 2f);

            // SE TERMINA LA TERCERA VISION
            _cutsceneAnimator.SetTrigger(_END_THIRD_VISION);
            _visionSixCamera.Priority = CameraPriorityConstants.DISABLED;
            _midAscentionsCamera.Priority = CameraPriorityConstants.ACTIVE;

            // SE REINICIA LA SECUENCIA DE DOTWEEN PARA SEVEN Y LANZA LA SIGUIENTE ANIMACION
            _dotweenSequence = DG.Tweening.DOTween.Sequence();
            _dotweenSequence.Insert(0f, _seven.transform.DOMoveY(_midVisionsPosition.position.y, _midAscentionsDuration).SetEase(_midAscentionsCurve));
            // The white fade is timed to end together with the last rise. With 5 seconds of rise
            // and 1 second of ease, it starts at 4 seconds. If the ease time is longer than the
            // rise, the insert time is negative.
            _dotweenSequence.InsertCallback(_midAscentionsDuration - _fadeWhiteEaseTime, () => { UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeToColor,Color.white, _fadeWhiteEaseTime) ; });
            _dotweenSequence.Play();

            yield return _dotweenSequence.WaitForCompletion();

            // COMIENZA LA ANIMACION FINAL PARA ENTRAR EN EL NUCLEO
            _cutsceneAnimator.SetTrigger(_ENTER_CORE);
            // The hero and companion jump to the core entry start while the screen is white, so
            // the cut is not seen.
            _seven.transform.position = _startEnterCorePosition.transform.position;
            _companion.transform.position = _seven.transform.position;
            _midAscentionsCamera.Priority = CameraPriorityConstants.DISABLED;
            _lastAscentionCamera.Priority = CameraPriorityConstants.ACTIVE;

            // SE VUELVE A ACTIVAR LA CAMARA PARA QUE SIGUIERA A SEVEN...
            GameEvents.StartFollowingTargetOnCamera.Trigger();

            // ...Y SE EMPIEZA A MOVER SEVEN HASTA EL PUNTO FINAL
            GameEvents.ChangeTargetOnCamera.Trigger(_seven.gameObject);
            _dotweenSequence = DG.Tweening.DOTween.Sequence();
            _dotweenSequence.Insert(0f, _seven.transform.DOMove(_lastSevenPosition.position, _enterCoreDuration).SetEase(_enterCoreCurve));
            // The fade back from white starts after _fadeWhiteDuration seconds of the move and
            // uses the same ease time as the fade to white.
            _dotweenSequence.InsertCallback(_fadeWhiteDuration, () => UIEvents.CameraFadeEvent.Trigger(UIEvents.UIEventTypes.FadeFromColor, Color.white, _fadeWhiteEaseTime));
            _dotweenSequence.Play();
            InputDeviceManager.Instance.DeviceFXManager.StartVibrationWave(
                InputStatus.VibrationWaveType.ConstantLow,
                InputStatus.VibrationPriority.Cutscene, duration: 2f);
            yield return _dotweenSequence.WaitForCompletion();

            // SE CAMBIA A LA ULTIMA CAMARA
            Vector3 lastCameraPosition = _lastCamera.transform.position;
            _lastAscentionCamera.Priority = CameraPriorityConstants.DISABLED;
            _lastCamera.Priority = CameraPriorityConstants.ACTIVE;

            // HACE UN MOVIMIENTO VERTICAL PARA SIMULAR UN DESCENSO HASTA LA POSICION DE COMIENZO
            var lastCameraFixedController = _lastCamera.GetComponent<CameraFixedController>();
            if (lastCameraFixedController != null) {
                // The fixed controller is turned off during the tween so it cannot snap the camera
                // back. It is turned on again only after the descent ends.
                lastCameraFixedController.enabled = false;
            }
            // The last camera starts where the main camera is now, so the switch has no visible
            // jump. The tween then drops it to its authored Y over 2 seconds.
            _lastCamera.transform.position = CameraManager.Instance.CameraMain.transform.position;

            _dotweenSequence = DG.Tweening.DOTween.Sequence();
            _dotweenSequence.Insert(0f, _lastCamera.transform.DOMoveY(lastCameraPosition.y, 2f));
            _dotweenSequence.Play();

            _cutsceneAnimator.SetTrigger(_CLOSE_GROUND);

            // The 3-second wait is longer than the 2-second tween, so the completion wait after it
            // usually returns at once. It gives the ground-closing animation time to play.
            yield return new WaitForSeconds(3.0f);

            yield return _dotweenSequence.WaitForCompletion();
            if (lastCameraFixedController != null) {
                lastCameraFixedController.enabled = true;
            }

            // EMPIEZA A SEGUIR OTRA VEZ A SEVEN
            GameEvents.ChangeTargetOnCamera.Trigger(_seven.gameObject);
            // Control goes back to the player only at the end. Until then the hero stays in Script
            // mode, set at the start.
            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Normal;
            // Turns off the save trigger collider once the scene has finished.
            _saveTriggerCollider.enabled = false;
            InputDeviceManager.Instance.DeviceFXManager.ResetVibration();

            UIEvents.CutsceneEnd.Trigger();
            InputDeviceManager.Instance.ShowCursorAfterCutscene();
        }
        #endregion


        #region GAME EVENTS

        protected override void ResetElement() {
            base.ResetElement();
            if (_cutsceneCoroutine != null) {
                StopCoroutine(_cutsceneCoroutine);
                _cutsceneCoroutine = null;
            }
            // The running coroutine is stopped and the animator is sent to its stopped state.
            // Changes already made to cameras, character mode and cursor are not undone here.
            _cutsceneAnimator.SetTrigger(_STOP);
        }

        public override void OnMMEvent(LoadGame eventType) {
            base.OnMMEvent(eventType);
            // An empty scene path counts as a load for every scene. Otherwise, loads for other
            // scenes are ignored.
            if (eventType.PathScene != "") {
                if (!eventType.PathScene.Equals(gameObject.scene.path)) {
                    return;
                }
            }
            // Si el script estaba activo en la partida guardada, se lleva la animación a su estado final.
            if (Active) {
                // A save taken after activation jumps the animator straight to its final state
                // without replaying the coroutine.
                _cutsceneAnimator.SetTrigger(_FINISH);
                return;
            }
            // Si el script no está activo, se detiene la cutscene y se resetea el animator.
            if (_cutsceneCoroutine != null) {
                StopCoroutine(_cutsceneCoroutine);
            }
            _cutsceneAnimator.SetTrigger(_STOP);
        }

        #endregion
    }

}
