/*
 * Drives a character's death, alert, target-marker and hide-zone back-light visuals. Death effects
 * are started from outside through the public methods, and most of them run as coroutines. A
 * typical death waits a configured delay, plays particle systems, hides the meshes, disables the
 * collider, then emits one "head" particle and makes an eye sprite follow it. The target marker is
 * driven by CharacterObservationEvent messages: each matching event stamps the current frame, and
 * one coroutine watches that stamp to show, lock or hide the marker. Collisions with light and
 * dark zone layers fade the back lights, and ResetCharacterVisualEffects puts the death visuals
 * back for another playthrough.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using DG.DeExtensions;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// The component subscribes to observation events in OnEnable and unsubscribes in OnDisable, so
    /// it only receives events while enabled.
    /// </summary>
    [RequireComponent(typeof(Character))]
    [RequireComponent(typeof(CharacterPhysicsController))]
    [RequireComponent(typeof(Collider2D))]
    public class CharacterVisualEffects : MonoBehaviour, MMEventListener<GameEvents.CharacterObservationEvent>
    {
        /// <summary>
        /// Cached in Awake; supplies the collider, equipment, CharacterID and current mode that the
        /// effects read.
        /// </summary>
        private Character _character;
        #region dissolve
        [Header("Dissolve Effect")]
        [SerializeField]
        private Shader _dissolveShader;
        /// <summary>
        /// Length in seconds of the dissolve-amount tween, used by both DissolveCharacter and
        /// MaterializeCharacter.
        /// </summary>
        [SerializeField]
        [Range(0, 10)]
        private float _dissolveTime = 3;

        /// <summary>
        /// Every death effect hides these meshes, and the dissolve methods replace their materials.
        /// </summary>
        [SerializeField]
        private List<MeshRenderer> _partialCharacterMeshes = new List<MeshRenderer>();
        /// <summary>
        /// Holds textures in mesh order, then slot order, as read in Awake. The dissolve methods
        /// index it with a counter that runs across all meshes, so each mesh must keep the slot
        /// count it had in Awake.
        /// </summary>
        private List<Texture> _originalCharacterTextureList = new List<Texture>();
        /// <summary>
        /// Scratch list, rebuilt for each mesh inside the dissolve methods.
        /// </summary>
        private List<Material> _currentMaterials = new List<Material>();
        /// <summary>
        /// Filled in Awake with each mesh's material instances, in the same order as the texture
        /// list.
        /// </summary>
        private List<Material> _originalMaterials = new List<Material>();

        [Header("Dissolve Particles Effect")]
        [SerializeField]
        private List<ParticleSystem> _dissolveParticleSystems = new List<ParticleSystem>();

        [Header("Melee Particles Effect")]
        [SerializeField]
        private List<ParticleSystem> _meleeParticleSystemsLeft = new List<ParticleSystem>();
        [SerializeField]
        private List<ParticleSystem> _meleeParticleSystemsRight = new List<ParticleSystem>();

        [Header("Explosion")]
        [SerializeField]
        private ParticleSystem _explosionHeadParticle;
        [SerializeField]
        private List<ParticleSystem> _suicideExplosionParticles = new List<ParticleSystem>();
        /// <summary>
        /// Seconds the suicide coroutine waits before anything becomes visible.
        /// </summary>
        [SerializeField]
        private float _suicideExplosionDelay = 1;
        [SerializeField]
        private List<ParticleSystem> _mineExplosionParticles = new List<ParticleSystem>();
        /// <summary>
        /// Seconds the mine coroutine waits before anything becomes visible.
        /// </summary>
        [SerializeField]
        private float _mineExplosionDelay = 1;
        [SerializeField]
        private List<ParticleSystem> _explosionEquipmentParticles = new List<ParticleSystem>();
        [Space]
        [SerializeField]
        private SpriteRenderer _explosionEye;
        [SerializeField]
        private float _eyeFlashTime = 0.25f;
        [SerializeField]
        private float _eyeFlashDelay = 3f;
        /// <summary>
        /// The flash fade tween repeats 2 × this count times. With the defaults that is 4 repeats
        /// of 0.25 s, so the flashing lasts 1 s.
        /// </summary>
        [SerializeField]
        private int _eyeNumberFlashes = 2;
        /// <summary>
        /// Duration of the last fade-out after the flashes, shaped by _eyeSwitchOffCurve.
        /// </summary>
        [SerializeField]
        private float _eyeSwichOffTime = 0.5f;
        [SerializeField]
        private AnimationCurve _eyeSwitchOffCurve = new AnimationCurve();

        [SerializeField]
        private ParticleSystem _fragmentationHeadParticle;
        [SerializeField]
        private float _fragmentationDelay = 1;
        [SerializeField]
        private List<ParticleSystem> _fragmentationParticles = new List<ParticleSystem>();
        [SerializeField]
        private ParticleSystem _fragmentationDriveGun;
        /// <summary>
        /// Follows the single particle emitted by _fragmentationHeadParticle, the same way the
        /// explosion eye follows its head particle.
        /// </summary>
        [SerializeField]
        private SpriteRenderer _fragmentationEye;

        [Header("AI Alert")]
        [SerializeField]
        private ParticleSystem _pulseAlert;
        [Space]
        [SerializeField]
        private SpriteRenderer _alertFlareSprite;
        /// <summary>
        /// The delays in this group are absolute insert times in the alert sequence, counted in
        /// seconds from its start, not offsets from one another.
        /// </summary>
        [SerializeField]
        private float _alertFlareMaxAlpha = 1;
        [SerializeField]
        private float _alertFlareFadeInTime = 0.05f;
        [SerializeField]
        private float _alertFlareFadeOutTime = 0.1f;
        [SerializeField]
        private float _alertFlareFadeInDelay = 0.3f;
        [SerializeField]
        private float _alertFlareScaleDelay = 0.3f;
        [SerializeField]
        private float _alertFlareXMaxScale = 0.4f;
        [SerializeField]
        private float _alertFlareXScaleTime = 0.05f;
        [SerializeField]
        private float _alertFlareYMinScale = 0.5f;
        [SerializeField]
        private float _alertFlareYScaleOutTime = 0.4f;
        [SerializeField]
        private float _alertFlareYScaleOutDelay = 0.4f;
        [SerializeField]
        private float _alertFlareTime = 0.2f;
        [Space]
        [SerializeField]
        private SpriteRenderer _alertFlareHalo;
        [SerializeField]
        private float _alertFlareHaloMaxAlpha = 0.4f;
        [SerializeField]
        private float _alertFlareHaloFadeInDelay = 0.4f;
        [SerializeField]
        private float _alertFlareHaloFadeInTime = 0.1f;
        [SerializeField]
        private float _alertFlareHaloFadeOutDelay = 0.5f;
        [SerializeField]
        private float _alertFlareHaloFadeOutTime = 0.3f;
        [Space]
        [SerializeField]
        private SpriteRenderer _alertFlareReverberation;
        [SerializeField]
        private float _alertFlareReverberationMaxAlpha = 0.6f;
        [SerializeField]
        private float _alertFlareReverberationFadeInDelay = 0.4f;
        [SerializeField]
        private float _alertFlareReverberationFadeInTime = 0.1f;
        [SerializeField]
        private float _alertFlareReverberationFadeOutDelay = 0.5f;
        [SerializeField]
        private float _alertFlareReverberationFadeOutTime = 0.3f;
        /// <summary>
        /// Rebuilt on every PlayAlertEffect call; its total duration sets how long the flare is
        /// held upright.
        /// </summary>
        private Sequence _alertSequence;
        /// <summary>
        /// Time accumulated by PlayAlertRotation, compared against the alert sequence's duration.
        /// </summary>
        private float _alertTimer;

        [Header("Target effect")]
        [SerializeField]
        private Transform _targetTransformContainer;
        [SerializeField]
        private Transform _targetTransform;
        [SerializeField]
        private Animator _targetAnimator;
        [SerializeField]
        private Light2D _targetLight;
        /// <summary>
        /// ManageTargetEffect ends after 2 × this many seconds of counted unobserved time.
        /// </summary>
        [SerializeField]
        private float _targetDeactivationTime = 1;

        /// <summary>
        /// Frame number of the last observation event for this character. The character counts as
        /// observed while the current frame is at most 2 frames past it.
        /// </summary>
        private int _lastFrameObservationEvent;
        /// <summary>
        /// Guard that lets only one ManageTargetEffect coroutine run at a time; it is cleared when
        /// that coroutine ends or on reset.
        /// </summary>
        private bool _targetCoroutineStarted = false;
        private Coroutine _targetCoroutine;

        [Header("Back Light Effect")]
        [SerializeField]
        private List<SpriteRenderer> _backLights;
        /// <summary>
        /// Only collisions with objects on these layers change the zone flags and back lights.
        /// </summary>
        [SerializeField]
        private LayerMask _hideZoneMask;
        [Header("Dark light effects")]
        [SerializeField]
        private List<Transform> _darkLightDeathSprites = new List<Transform>();
        /// <summary>
        /// Total length of the dark-light death motion: the first half moves down, the second half
        /// moves back. The inspector enforces a minimum of 0.4 s.
        /// </summary>
        [SerializeField]
        [Min(0.4f)]
        private float _darkLightDeathTime = 3;
        [SerializeField]
        private Transform _darkLightDeathDriveGun;
        [SerializeField]
        private float _darkLightDeathDelay;
        /// <summary>
        /// Kept so a new dark-light death or a reset can stop the coroutine already running.
        /// </summary>
        private Coroutine _darkLightDeathCorutine;
        /// <summary>
        /// Kept so it can be killed before a new one is built or on reset.
        /// </summary>
        private Sequence _darkLightDeathSequence;

        [Header("Melee Attack Effect")]
        [SerializeField]
        private List<SpriteRenderer> _meleeFlashSprite;
        /// <summary>
        /// Speed written to the melee flash particles' x velocity over lifetime. It is positive
        /// when the killer is to the right, negative otherwise.
        /// </summary>
        [SerializeField]
        private float _meleeFlashHorizontalVelocity = 1;
        [SerializeField]
        private ParticleSystem _meleeFlashParticles;

        private Coroutine _alertCoroutine;

        private Vector3 _initialAlertRollerScale;
        /// <summary>
        /// Captured in Awake and restored by ResetAlertEffect after every alert.
        /// </summary>
        private Vector3 _initialAlertFlareScale;
        /// <summary>
        /// The reverberation sprite is detached during the alert; this parent and the local
        /// position below are used to put it back.
        /// </summary>
        private Transform _alertReverberationParent;
        private Vector3 _initialAlertReverberationPosition;

        /// <summary>
        /// Both zone flags can be true at once. Back lights show only when the character is in a
        /// dark zone and not in a light zone, so light wins.
        /// </summary>
        private bool _isInLightZone;
        private bool _isInDarkZone;

        /// <summary>
        /// Back-light alpha used while the character is in a dark zone only.
        /// </summary>
        private const float FADE_IN_VALUE = 0.31f;
        /// <summary>
        /// Local Z where the dark-light sprites start and end; they tween to 0 and back to this
        /// value.
        /// </summary>
        private const float DARKLIGHT_START_Z_POSITION = 0.99999f;

        /// <summary>
        /// One yield instruction reused by the per-frame loops, so a new one is not allocated each
        /// frame.
        /// </summary>
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
        /// <summary>
        /// Template material from which every dissolve slot material is copied.
        /// </summary>
        private Material _dissolveMaterial;

        /// <summary>
        /// Caches components, records the alert rest state, hides the back lights and melee
        /// flashes, records the original textures, and parks the target marker hidden at its
        /// container.
        /// </summary>
        private void Awake()
        {
            _character = GetComponent<Character>();

            // A template material is built from the dissolve shader, and each slot gets its own copy of it.
            _dissolveMaterial = new Material(_dissolveShader);

            // The rest transforms are recorded only when both the flare and the reverberation
            // sprites are assigned.
            if (_alertFlareSprite != null && _alertFlareReverberation != null)
            {
                _initialAlertFlareScale = _alertFlareSprite.transform.localScale;
                _alertReverberationParent = _alertFlareReverberation.transform.parent;
                _initialAlertReverberationPosition = _alertFlareReverberation.transform.localPosition;
            }

            foreach (SpriteRenderer backLight in _backLights)
            {
                // Any running fade is killed first so it cannot later overwrite the zero alpha.
                backLight.DOKill();
                backLight.SetAlpha(0);
            }

            foreach (var mesh in _partialCharacterMeshes)
            {
                // Reading materials gives this renderer's own instances; their textures are stored
                // in slot order for the dissolve methods.
                foreach (var material in mesh.materials)
                {
                    _originalMaterials.Add(material);
                    _originalCharacterTextureList.Add(material.mainTexture);
                }
            }

            foreach (var sprite in _meleeFlashSprite)
            {
                sprite.SetAlpha(0);
            }

            // The marker starts attached at the container origin with both animator flags cleared,
            // so it begins hidden.
            _targetTransform.parent = _targetTransformContainer;
            _targetTransform.localPosition = Vector3.zero;
            _targetAnimator.SetBool("Visible", false);
            _targetAnimator.SetBool("Locked", false);

            _targetCoroutineStarted = false;

            if (_targetLight != null) _targetLight.enabled = false;
        }

        /// <summary>
        /// Resets all effects that kills character (only needed for subsequent playthrough)
        /// </summary>
        public void ResetCharacterVisualEffects()
        {
            // Shows the meshes again, which every death effect had hidden.
            foreach (var mesh in _partialCharacterMeshes)
            {
                mesh.enabled = true;
            }
            if (_explosionEye != null) _explosionEye.SetAlpha(0);
            if (_fragmentationEye != null) _fragmentationEye.SetAlpha(0);

            // Stopping the coroutine and clearing the guard lets the next observation event start
            // a fresh target coroutine.
            if (_targetCoroutine != null) StopCoroutine(_targetCoroutine);
            _targetCoroutine = null;
            _targetTransform.parent = _targetTransformContainer;
            _targetTransform.localPosition = Vector3.zero;
            _targetAnimator.SetBool("Visible", false);
            _targetAnimator.SetBool("Locked", false);

            _targetCoroutineStarted = false;

            if (_targetLight != null) _targetLight.enabled = false;

            // The dark-light sequence and coroutine are stopped before their sprites are hidden,
            // so their callbacks and completion wait do not run after the reset.
            if (_darkLightDeathSequence != null) DG.Tweening.TweenExtensions.Kill(_darkLightDeathSequence);
            if (_darkLightDeathCorutine != null) StopCoroutine(_darkLightDeathCorutine);
            foreach (var sprite in _darkLightDeathSprites)
            {
                sprite.gameObject.SetActive(false);
            }
            if (_darkLightDeathDriveGun != null) _darkLightDeathDriveGun.gameObject.SetActive(false);
            foreach (SpriteRenderer backLight in _backLights)
            {
                backLight.DOKill();
                backLight.SetAlpha(0);
            }
        }

        private void OnEnable()
        {
            this.MMEventStartListening();
        }

        private void OnDisable()
        {
            // The marker may be detached in world space while locked. It is re-attached here so it
            // does not stay behind when this component is disabled.
            _targetTransform.parent = _targetTransformContainer;
            this.MMEventStopListening();
        }

        public void DissolveCharacter()
        {
            // The counter runs across all meshes. For meshes with 2 and 3 slots, the first uses
            // textures 0–1 and the second uses 2–4.
            int materialCount = 0;
            foreach (var mesh in _partialCharacterMeshes)
            {
                // Copying the array only supplies the slot count; each slot is then replaced with
                // a new dissolve material.
                _currentMaterials = new List<Material>(mesh.materials);
                for (int i = 0; i < _currentMaterials.Count; i++)
                {
                    //Sets the new material with the dissolve shader
                    _currentMaterials[i] = new Material(_dissolveMaterial);
                    // Each new material keeps the original texture and starts fully visible at
                    // amount 0, then tweens to 1 over _dissolveTime.
                    _currentMaterials[i].mainTexture = _originalCharacterTextureList[materialCount];
                    _currentMaterials[i].SetFloat(MaterialsNames.DISSOLVE_DISSOLVE_AMOUNT, 0);
                    _currentMaterials[i].DOFloat(1, MaterialsNames.DISSOLVE_DISSOLVE_AMOUNT, _dissolveTime);
                    materialCount++;
                }
                // Assigning the array back is what puts the new materials on the renderer; editing
                // the list alone would not.
                mesh.materials = _currentMaterials.ToArray();
            }
        }

        /// <summary>
        /// Mirror of DissolveCharacter: each slot starts fully dissolved at amount 1 and tweens to
        /// 0 over _dissolveTime.
        /// </summary>
        public void MaterializeCharacter()
        {
            int materialCount = 0;
            foreach (var mesh in _partialCharacterMeshes)
            {
                _currentMaterials = new List<Material>(mesh.materials);
                for (int i = 0; i < _currentMaterials.Count; i++)
                {
                    //Sets the new material with the dissolve shader
                    _currentMaterials[i] = new Material(_dissolveMaterial);
                    _currentMaterials[i].mainTexture = _originalCharacterTextureList[materialCount];
                    _currentMaterials[i].SetFloat(MaterialsNames.DISSOLVE_DISSOLVE_AMOUNT, 1);
                    _currentMaterials[i].DOFloat(0, MaterialsNames.DISSOLVE_DISSOLVE_AMOUNT, _dissolveTime);
                    materialCount++;
                }
                mesh.materials = _currentMaterials.ToArray();
            }
        }

        /// <summary>
        /// Waits for delay seconds, then hides the equipment sprites and meshes, plays the dissolve
        /// particles and disables the collider.
        /// </summary>
        public void DissolveParticlesCharacter(float delay = 0)
        {
            StartCoroutine(DissolveParicleCharacterCoroutine(delay));
        }

        public void StartMeleeEffects(Vector2 killerPosition)
        {
            // The module struct is a handle, so writing its x value changes the particle system
            // itself.
            var particleVelocityOverlifetimeModule = _meleeFlashParticles.velocityOverLifetime;
            if (killerPosition.x > transform.position.x)
            {
                foreach (ParticleSystem particleSystem in _meleeParticleSystemsLeft)
                {
                    particleSystem.Play();
                }
                particleVelocityOverlifetimeModule.x = _meleeFlashHorizontalVelocity;

            }
            else
            {
                foreach (ParticleSystem particleSystem in _meleeParticleSystemsRight)
                {
                    particleSystem.Play();
                }
                particleVelocityOverlifetimeModule.x = -_meleeFlashHorizontalVelocity;
            }

            foreach (var sprite in _meleeFlashSprite)
            {
                // Places the flash at half the offset toward the killer. A killer at (4, 0) and
                // this character at (0, 0) give a local position of (2, 0).
                sprite.transform.localPosition = (killerPosition - (Vector2)transform.position) / 2;
                sprite.SetAlpha(1);
                // Each flash sprite appears at full alpha and fades to 0 over 0.2 s.
                sprite.DOFade(0, 0.2f);
            }
            _meleeFlashParticles.transform.localPosition = (killerPosition - (Vector2)transform.position) / 2;
            _meleeFlashParticles.Play();
        }

        public void ExplodeSuicide(bool hasEquipment)
        {
            StartCoroutine(ExplodeSuicideCoroutine(hasEquipment));
        }

        public void FragmentationDeath(Vector2 killerPosition, bool hasEquipment)
        {
            StartCoroutine(FragmentationDeathCoroutine(killerPosition, hasEquipment));
        }

        public void ExplodeMine(bool hasEquipment)
        {
            StartCoroutine(ExplodeMineCoroutine(hasEquipment));
        }

        /// <summary>
        /// Runs the delayed steps that DissolveParticlesCharacter requests.
        /// </summary>
        private IEnumerator DissolveParicleCharacterCoroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (_character.HasEquipment()) _character.GetEquipment().DisableSprites();
            foreach (ParticleSystem particleSystem in _dissolveParticleSystems)
            {
                particleSystem.Play();
            }

            foreach (var mesh in _partialCharacterMeshes)
            {
                mesh.enabled = false;
            }

            _character.GetCharacterCollider().enabled = false;

            yield return null;
        }

        /// <summary>
        /// After _suicideExplosionDelay, plays the explosion, hides the body and collider, shows
        /// the equipment burst if the character has equipment, then makes the eye follow the head
        /// particle.
        /// </summary>
        private IEnumerator ExplodeSuicideCoroutine(bool hasEquipment)
        {
            // One-element buffer; GetParticles fills it with the head particle's current state.
            ParticleSystem.Particle[] particle = new ParticleSystem.Particle[1];
            yield return new WaitForSeconds(_suicideExplosionDelay);

            foreach (ParticleSystem particleSystem in _suicideExplosionParticles)
            {
                particleSystem.Play();
            }

            foreach (var mesh in _partialCharacterMeshes)
            {
                mesh.enabled = false;
            }
            _character.GetCharacterCollider().enabled = false;

            if (hasEquipment)
            {
                _character.GetEquipment().DisableSprites();
                foreach (ParticleSystem particleSystem in _explosionEquipmentParticles)
                {
                    particleSystem.Play();
                }
            }

            // Emits exactly one head particle for the eye to follow.
            _explosionHeadParticle.Emit(1);

            yield return null;

            _explosionHeadParticle.GetParticles(particle);
            // Only the alpha changes; the eye keeps its colour and becomes fully opaque.
            _explosionEye.color = new Color(_explosionEye.color.r, _explosionEye.color.g, _explosionEye.color.b, 1);
            Sequence eyeSequence = DOTween.Sequence();
            // Flashing starts at _suicideExplosionDelay + _eyeFlashDelay in the new sequence. With
            // the defaults that is 1 + 3 = 4 s.
            eyeSequence.Insert(_suicideExplosionDelay + _eyeFlashDelay, _explosionEye.DOFade(0, _eyeFlashTime).SetLoops(2 * _eyeNumberFlashes));
            // Duration(true) includes the loops, so the switch-off is placed after the flashes: 4
            // + 4 × 0.25 = 5 s, ending at 5.5 s.
            eyeSequence.Insert(eyeSequence.Duration(true), _explosionEye.DOFade(0, _eyeSwichOffTime).SetEase(_eyeSwitchOffCurve));


            // The eye copies the particle's position and negated 3D rotation each frame while
            // remainingLifetime is above zero.
            while (particle[0].remainingLifetime > 0)
            {
                _explosionHeadParticle.GetParticles(particle);
                _explosionEye.transform.position = particle[0].position;
                _explosionEye.transform.rotation = Quaternion.Euler(-particle[0].rotation3D);
                yield return null;
            }
        }

        /// <summary>
        /// Same steps as the suicide explosion, but it waits _mineExplosionDelay and plays the mine
        /// particle list.
        /// </summary>
        private IEnumerator ExplodeMineCoroutine(bool hasEquipment)
        {
            ParticleSystem.Particle[] particle = new ParticleSystem.Particle[1];
            yield return new WaitForSeconds(_mineExplosionDelay);


            foreach (ParticleSystem particleSystem in _mineExplosionParticles)
            {
                particleSystem.Play();
            }

            foreach (var mesh in _partialCharacterMeshes)
            {
                mesh.enabled = false;
            }
            _character.GetCharacterCollider().enabled = false;

            if (hasEquipment)
            {
                _character.GetEquipment().DisableSprites();
                foreach (ParticleSystem particleSystem in _explosionEquipmentParticles)
                {
                    particleSystem.Play();
                }
            }

            _explosionHeadParticle.Emit(1);

            yield return null;

            _explosionHeadParticle.GetParticles(particle);
            _explosionEye.color = new Color(_explosionEye.color.r, _explosionEye.color.g, _explosionEye.color.b, 1);
            Sequence eyeSequence = DOTween.Sequence();
            // The eye timing uses the same offsets as the suicide explosion.
            eyeSequence.Insert(_suicideExplosionDelay + _eyeFlashDelay, _explosionEye.DOFade(0, _eyeFlashTime).SetLoops(2 * _eyeNumberFlashes));
            eyeSequence.Insert(eyeSequence.Duration(true), _explosionEye.DOFade(0, _eyeSwichOffTime).SetEase(_eyeSwitchOffCurve));

            while (particle[0].remainingLifetime > 0)
            {
                _explosionHeadParticle.GetParticles(particle);
                _explosionEye.transform.position = particle[0].position;
                _explosionEye.transform.rotation = Quaternion.Euler(-particle[0].rotation3D);
                yield return null;
            }
        }

        /// <summary>
        /// After _fragmentationDelay, points all fragmentation particles along the line from the
        /// killer to the character, hides the body, and makes _fragmentationEye follow the head
        /// particle.
        /// </summary>
        private IEnumerator FragmentationDeathCoroutine(Vector2 killerPosition, bool hasEquipment)
        {
            ParticleSystem.Particle[] particle = new ParticleSystem.Particle[1];
            yield return new WaitForSeconds(_fragmentationDelay);
            // Angle between +x and the direction from the killer to the collider centre, from 0 to
            // 180 degrees. A killer at (0, 0) and a centre at (3, 4) give acos(3 / 5) ≈ 53.13°.
            float absoluteZRotation = Mathf.Acos((_character.GetCharacterCollider().bounds.center.x - killerPosition.x) / Vector2.Distance(killerPosition, _character.GetCharacterCollider().bounds.center)) * Mathf.Rad2Deg;
            //if it's lower than, then the angle must be negative, if euler z would be anything else
            if (_character.GetCharacterCollider().bounds.center.y - killerPosition.y < 0)
            {
                // A centre at (3, −4) gives −53.13°, so the z rotation covers the lower half as
                // well.
                absoluteZRotation *= -1;
            }
            foreach (ParticleSystem particleSystem in _fragmentationParticles)
            {
                // Every fragment system, the drive gun and the head particle use the same z
                // rotation, so all of them point away from the killer.
                particleSystem.transform.rotation = Quaternion.Euler(0, 0, absoluteZRotation);
                particleSystem.Play();
            }

            foreach (var mesh in _partialCharacterMeshes)
            {
                mesh.enabled = false;
            }
            _character.GetCharacterCollider().enabled = false;

            if (hasEquipment)
            {
                _character.GetEquipment().DisableSprites();
                // The drive-gun particle is emitted only when the character has equipment and the
                // drive gun is assigned.
                if (_fragmentationDriveGun != null)
                {
                    _fragmentationDriveGun.transform.rotation = Quaternion.Euler(0, 0, absoluteZRotation);
                    _fragmentationDriveGun.Emit(1);
                }

            }
            _fragmentationHeadParticle.transform.rotation = Quaternion.Euler(0, 0, absoluteZRotation);
            _fragmentationHeadParticle.Emit(1);

            yield return null;

            _fragmentationHeadParticle.GetParticles(particle);
            _fragmentationEye.color = new Color(_fragmentationEye.color.r, _fragmentationEye.color.g, _fragmentationEye.color.b, 1);
            Sequence eyeSequence = DOTween.Sequence();
            // The eye timing uses the same offsets as the suicide explosion.
            eyeSequence.Insert(_suicideExplosionDelay + _eyeFlashDelay, _fragmentationEye.DOFade(0, _eyeFlashTime).SetLoops(2 * _eyeNumberFlashes));
            eyeSequence.Insert(eyeSequence.Duration(true), _fragmentationEye.DOFade(0, _eyeSwichOffTime).SetEase(_eyeSwitchOffCurve));

            while (particle[0].remainingLifetime > 0)
            {
                _fragmentationHeadParticle.GetParticles(particle);
                _fragmentationEye.transform.position = particle[0].position;
                _fragmentationEye.transform.rotation = Quaternion.Euler(-particle[0].rotation3D);
                yield return null;
            }
        }

        /// <summary>
        /// Plays the alert effect with the pulse and the flare
        /// </summary>
        public void PlayAlertEffect()
        {
            //start the sequence of alert (itn has flare and pulse particles)
            _alertSequence = DOTween.Sequence();

            // With the defaults: the flare widens at 0.3–0.35 s, fades in at 0.3–0.35 s, fades out
            // at 0.5–0.6 s, and shrinks in Y at 0.4–0.8 s.
            _alertSequence.Insert(_alertFlareScaleDelay, _alertFlareSprite.transform.DOScaleX(_alertFlareXMaxScale, _alertFlareXScaleTime));
            _alertSequence.Insert(_alertFlareFadeInDelay, _alertFlareSprite.DOFade(_alertFlareMaxAlpha, _alertFlareFadeInTime));
            _alertSequence.Insert(_alertFlareFadeInDelay + _alertFlareTime, _alertFlareSprite.DOFade(0, _alertFlareFadeOutTime));
            _alertSequence.Insert(_alertFlareYScaleOutDelay, _alertFlareSprite.transform.DOScaleY(_alertFlareYMinScale, _alertFlareYScaleOutTime));

            // With the defaults the halo fades in at 0.4–0.5 s and out at 0.5–0.8 s, so the whole
            // sequence lasts 0.8 s.
            _alertSequence.Insert(_alertFlareHaloFadeInDelay, _alertFlareHalo.DOFade(_alertFlareHaloMaxAlpha, _alertFlareHaloFadeInTime));
            _alertSequence.Insert(_alertFlareHaloFadeOutDelay, _alertFlareHalo.DOFade(0, _alertFlareHaloFadeOutTime));

            _alertSequence.InsertCallback(_alertFlareReverberationFadeInDelay, () =>
            {
                // NOTE If you want to alert the reverberation visuals wouldn't shake
                _alertFlareReverberation.transform.rotation = Quaternion.Euler(0, 0, 0);
                // The reverberation is detached with its world position kept, so it stays where
                // the alert happened while the character moves.
                _alertFlareReverberation.transform.SetParent(null, true);
            });
            _alertSequence.Insert(_alertFlareReverberationFadeInDelay, _alertFlareReverberation.DOFade(_alertFlareReverberationMaxAlpha, _alertFlareReverberationFadeInTime));
            _alertSequence.Insert(_alertFlareReverberationFadeOutDelay, _alertFlareReverberation.DOFade(0, _alertFlareReverberationFadeOutTime));

            // ResetAlertEffect re-attaches the reverberation and restores the flare's scale when
            // the sequence finishes.
            _alertSequence.OnComplete(ResetAlertEffect);

            _alertSequence.Play();
            _pulseAlert.Play();

            // Any earlier rotation coroutine is stopped; the new one runs for the sequence's full
            // duration, 0.8 s with the defaults.
            if (_alertCoroutine != null) StopCoroutine(_alertCoroutine);
            _alertCoroutine = StartCoroutine(PlayAlertRotation(_alertSequence.Duration(true)));
        }

        /// <summary>
        /// Counters the character rotation effect until the alert is over
        /// </summary>
        /// <param name="totalTime"> The total time to keep the rotation</param>
        private IEnumerator PlayAlertRotation(float totalTime)
        {
            // Sets the flare's world rotation to identity at the end of every frame until
            // totalTime has passed, so it stays upright while the character rotates.
            _alertTimer = 0;

            while (_alertTimer < totalTime)
            {
                _alertFlareSprite.transform.rotation = Quaternion.Euler(0, 0, 0);
                _alertTimer += Time.deltaTime;
                yield return _waitForEndOfFrame;
            }
        }

        private void ResetAlertEffect()
        {
            // Restores the rest state recorded in Awake, then stops the rotation coroutine started
            // with this alert.
            _alertFlareSprite.transform.localScale = _initialAlertFlareScale;
            _alertFlareReverberation.transform.SetParent(_alertReverberationParent);
            _alertFlareReverberation.transform.localPosition = _initialAlertReverberationPosition;
            _alertFlareReverberation.transform.rotation = Quaternion.Euler(0, 0, 0);

            if (_alertCoroutine != null) StopCoroutine(_alertCoroutine);
            _alertCoroutine = null;
        }

        public void OnMMEvent(GameEvents.CharacterObservationEvent eventType)
        {
            // Events for other characters are ignored. A matching event only stamps the frame and
            // starts the coroutine if none is running.
            if (_character.CharacterID.Equals(eventType.ObservedUUID))
            {
                _lastFrameObservationEvent = Time.frameCount;
                if (!_targetCoroutineStarted)
                {
                    _targetCoroutineStarted = true;
                    _targetCoroutine = StartCoroutine(ManageTargetEffect());
                }
            }
        }

        private IEnumerator ManageTargetEffect()
        {

            // Counts unobserved time. Any observation resets it to 0.
            float timer = 0;
            if (_targetLight != null)
            {
                _targetLight.enabled = true;
                _targetLight.intensity = 0;
            }
            // With the default _targetDeactivationTime of 1, the loop ends after 2 s of counted
            // time. Time is only counted while the character is unobserved and no AI is hunting,
            // unable to reach, or searching.
            while (timer < _targetDeactivationTime * 2)
            {
                // An event within the last 2 frames counts as observed, which tolerates events
                // that arrive every other frame.
                if (Time.frameCount - _lastFrameObservationEvent <= 2)
                {
                    if (_targetLight != null && _targetLight.intensity < 1)
                    {
                        DOTween.To(() => _targetLight.intensity, (float x) => _targetLight.intensity = x, 1, 0.2f);
                    }
                    if (_targetAnimator.GetBool("Visible") == false)
                    {
                        // The marker is made visible only from the Invisible animator state and
                        // only while the character is not dead.
                        if (_targetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Invisible") &&
                            _character.CharacterMode.CurrentState != CharacterStatus.CharacterModes.Dead)
                        {
                            _targetAnimator.SetBool("Visible", true);
                            _targetAnimator.SetBool("Locked", false);
                        }
                    }

                    // A detached marker means it is still locked from an earlier loss of sight, so
                    // it is told to hide; it re-attaches once it reaches Invisible.
                    if (_targetTransform.parent == null)
                    {
                        if (!_targetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Invisible"))
                        {
                            _targetAnimator.SetBool("Visible", false);
                            _targetAnimator.SetBool("Locked", false);
                        }
                    }
                    timer = 0;
                }

                if (Time.frameCount - _lastFrameObservationEvent > 2)
                {
                    if (_targetLight != null && _targetLight.intensity > 0)
                    {
                        DOTween.To(() => _targetLight.intensity, (float x) => _targetLight.intensity = x, 0, 0.2f);
                    }
                    if (_targetAnimator.GetBool("Visible"))
                    {
                        // When sight is lost while the marker is visible, the marker is detached
                        // in world space and locked, so it stays where the character was last
                        // seen.
                        _targetTransform.parent = null;
                        _targetAnimator.SetBool("Locked", true);
                    }

                    //if the target is coming after you, let it be visible.
                    //if the target has given up to find you and you walked away before it can go invivisble again, let's make sure it goes back
                    if (SoundManager.Instance.AISoundManager.AIsHunting < 1 && SoundManager.Instance.AISoundManager.AIsCannotReach < 1 && SoundManager.Instance.AISoundManager.AIsSearching < 1) //< 1 not != 1 in the contingency that the disable AI had to deduct and this sound manager bit didn't fire off/register.
                    {
                        // With no AI hunting, unable to reach, or searching, the marker is hidden
                        // and the deactivation timer advances.
                        _targetAnimator.SetBool("Visible", false);
                        _targetAnimator.SetBool("Locked", false);
                        timer += Time.deltaTime;
                    }
                }

                // A dead character's marker is hidden on every frame, whatever the observation
                // state.
                if (_character.CharacterMode.CurrentState == CharacterStatus.CharacterModes.Dead)
                {
                    _targetAnimator.SetBool("Visible", false);
                    _targetAnimator.SetBool("Locked", false);
                }

                // In the Invisible or Turn Visible states the marker is re-attached at the
                // container origin, so it follows the character again.
                if (_targetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Invisible")
                    || _targetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Turn Visible"))
                {
                    _targetTransform.parent = _targetTransformContainer;
                    _targetTransform.localPosition = Vector3.zero;
                }

                yield return _waitForEndOfFrame;
            }
            // After the timer runs out, turns the light off, hides the marker and clears the
            // guard, so the next matching event starts a new coroutine.
            if (_targetLight != null)
            {
                _targetLight.enabled = false;
                _targetLight.intensity = 0;
            }
            _targetAnimator.SetBool("Visible", false);
            _targetAnimator.SetBool("Locked", false);
            _targetCoroutineStarted = false;
            yield return null;
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            // Tests the object's layer bit against the mask. Layer 8, for example, is tested with
            // 1 << 8 = 256.
            if ((_hideZoneMask & (1 << other.gameObject.layer)) != 0)
            {
                // Entering a light zone while in a dark zone fades the back lights out, because
                // light overrides dark.
                if (other.gameObject.layer == GameLayersAndTags.L_LIGHT_ZONE)
                {
                    _isInLightZone = true;

                    if (_isInDarkZone)
                    {
                        foreach (SpriteRenderer backLight in _backLights)
                        {
                            backLight.DOKill();
                            backLight.DOFade(0, 0.5f);
                        }
                    }
                }

                // Entering a dark zone fades the back lights in to FADE_IN_VALUE, but only when
                // the character is not also in a light zone.
                if (other.gameObject.layer == GameLayersAndTags.L_DARK_ZONE)
                {
                    _isInDarkZone = true;
                    if (!_isInLightZone)
                    {
                        foreach (SpriteRenderer backLight in _backLights)
                        {
                            backLight.DOKill();
                            backLight.DOFade(FADE_IN_VALUE, 0.5f);
                        }
                    }
                }

            }
        }


        private void OnCollisionExit2D(Collision2D other)
        {
            if ((_hideZoneMask & (1 << other.gameObject.layer)) != 0)
            {
                // Leaving a light zone while still in a dark zone fades the back lights back in.
                if (other.gameObject.layer == GameLayersAndTags.L_LIGHT_ZONE)
                {
                    _isInLightZone = false;

                    if (_isInDarkZone)
                    {
                        foreach (SpriteRenderer backLight in _backLights)
                        {
                            backLight.DOKill();
                            backLight.DOFade(FADE_IN_VALUE, 0.5f);
                        }
                    }
                }
                // Leaving a dark zone while outside any light zone fades the back lights out. Each
                // fade kills the previous one first.
                if (other.gameObject.layer == GameLayersAndTags.L_DARK_ZONE)
                {
                    _isInDarkZone = false;
                    if (!_isInLightZone)
                    {
                        foreach (SpriteRenderer backLight in _backLights)
                        {
                            backLight.DOKill();
                            backLight.DOFade(0, 0.5f);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Restarts the effect, stopping any earlier coroutine, after _darkLightDeathDelay.
        /// </summary>
        public void PlayDarkLightDeathEffect()
        {
            if (_darkLightDeathCorutine != null) StopCoroutine(_darkLightDeathCorutine);
            _darkLightDeathCorutine = StartCoroutine(PlayDarkLightDeathEffectAsync(_darkLightDeathDelay));
        }
        private IEnumerator PlayDarkLightDeathEffectAsync(float delayStart)
        {
            yield return new WaitForSeconds(delayStart);

            if (_darkLightDeathSequence != null) DG.Tweening.TweenExtensions.Kill(_darkLightDeathSequence);
            _darkLightDeathSequence = DOTween.Sequence();

            // Animation and physics are frozen before the sprites appear; animation is unfrozen
            // only after the sequence completes.
            _character.FreezeAnimation();
            _character.ResetPhysics();

            foreach (var item in _darkLightDeathSprites)
            {
                // With the default time of 3 s, each sprite moves from the start Z to 0 over 0–1.5
                // s, back over 1.5–3 s, and is hidden at 3.1 s.
                item.localPosition = item.localPosition.SetZ(DARKLIGHT_START_Z_POSITION);
                item.gameObject.SetActive(true);
                _darkLightDeathSequence.Insert(0, item.DOLocalMoveZ(0, _darkLightDeathTime / 2));
                _darkLightDeathSequence.Insert(_darkLightDeathTime / 2, item.DOLocalMoveZ(DARKLIGHT_START_Z_POSITION, _darkLightDeathTime / 2));
                _darkLightDeathSequence.InsertCallback(_darkLightDeathTime + 0.1f, () =>
                {
                    item.gameObject.SetActive(false);
                });
            }
            // At the halfway point, when the sprites reach Z 0, the meshes are hidden and the
            // collider is disabled.
            _darkLightDeathSequence.InsertCallback(_darkLightDeathTime / 2, () =>
                {
                    foreach (var mesh in _partialCharacterMeshes)
                    {
                        mesh.enabled = false;
                    }
                    _character.GetCharacterCollider().enabled = false;
                });
            // The drive gun follows the same Z path and timing as the sprites, but only when the
            // character has equipment at the start.
            if (_character.HasEquipment())
            {
                _darkLightDeathDriveGun.localPosition = _darkLightDeathDriveGun.localPosition.SetZ(DARKLIGHT_START_Z_POSITION);
                _darkLightDeathDriveGun.gameObject.SetActive(true);
                _darkLightDeathSequence.Insert(0, _darkLightDeathDriveGun.DOLocalMoveZ(0, _darkLightDeathTime / 2));
                _darkLightDeathSequence.Insert(_darkLightDeathTime / 2, _darkLightDeathDriveGun.DOLocalMoveZ(DARKLIGHT_START_Z_POSITION, _darkLightDeathTime / 2));
                _darkLightDeathSequence.InsertCallback(_darkLightDeathTime / 2, () =>
                {
                    // Equipment is checked again when the callback runs, because it may have
                    // changed since the sequence was built.
                    if (_character.HasEquipment()) _character.GetEquipment().DisableSprites();
                });
                _darkLightDeathSequence.InsertCallback(_darkLightDeathTime + 0.1f, () =>
                {
                    _darkLightDeathDriveGun.gameObject.SetActive(false);
                });
            }

            _darkLightDeathSequence.Play();
            yield return _waitForEndOfFrame;
            // The coroutine waits for the whole sequence, including the 0.1 s hide callbacks,
            // before unfreezing animation.
            yield return _darkLightDeathSequence.WaitForCompletion();

            _character.UnfreezeAnimation();
            yield return null;
        }

        private void OnDestroy()
        {
            // The marker may be detached from this object, so it is destroyed explicitly rather
            // than left in the scene.
            Destroy(_targetTransform.gameObject);
        }
        #endregion
    }
}
