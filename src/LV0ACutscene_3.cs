/*
 * Turns a pickup point into the drive gun acquisition scene. Collisions from masked layers record
 * the I0b character and fade in a button prompt. Activate(Character) then plays a coroutine that
 * walks that character to a mark, plays the pick-up, grants DriveGun equipment with a light bullet
 * and switches every attached element. Active keeps the scene from starting twice until
 * ResetElement clears it and shows the drive gun sprite again. _seven is set and cleared by the
 * collision handlers and driven by the coroutine, and the prompt only fades in while it is stored.
 */
using DG.DeExtensions;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class LV0ACutscene_3 : InteractiveElement
    {
        #region INNER STRUCTS
        /// <summary>
        /// Serializable pairing of a particle system with a 2D offset, so it can be set up in the
        /// inspector.
        /// </summary>
        [Serializable]
        public struct ParticleEffect
        {
            public ParticleSystem Particle;
            public Vector2 OffsetPosition;
        }
        #endregion INNER STRUCTS

        #region FIELDS AND PROPERTIES
        [SerializeField] private List<SpriteRenderer> _tutorialSprites = new List<SpriteRenderer>();
        [SerializeField] private List<TextMeshPro> _tutorialTexts = new List<TextMeshPro>();
        [SerializeField] private float _pressSpriteFadeTime = 0.5f;


        [Header("General")]
        [SerializeField] private LayerMask _activationMask;

        [Header("Seven")]
        [SerializeField] private float _walkVelocity = 2f;
        /// <summary>
        /// Timing of the pick-up: the pick-up wait, then the pull-out wait, then whatever remains
        /// of _totalAnimationTime measured from the pick-up start.
        /// </summary>
        [SerializeField] private float _pickUpDriveGunAnimationTime = 3f;
        [SerializeField] private float _pullDriveGunOutAnimationTime = 3f;
        [SerializeField] private float _totalAnimationTime = 2f;
        [Header("Drivegun")]
        [SerializeField] private GameObject _driveGunSprite;
        [SerializeField] private Transform _sevenPosition;

        [Header("Sounds")]
        [FMODUnity.EventRef]
        public string _soundEvent = "";

        private Character _seven;

        /// <summary>
        /// Horizontal gap in world units at or below which the character counts as already on its
        /// mark and does not walk.
        /// </summary>
        private const float _MIN_DISTANCE_DESTINATION = 0.1f;
        #endregion FIELDS AND PROPERTIES

        #region INITIALIZATION
        protected override void LateInitialization()
        {
            base.LateInitialization();

            foreach (var item in _tutorialSprites)
            {
                item.SetAlpha(0);
            }

            foreach (var item in _tutorialTexts)
            {
                item.SetAlpha(0);
            }
        }

        /// <summary>
        /// Parameterless activation only raises Active without starting the coroutine, so no
        /// character is moved and the drive gun stays visible.
        /// </summary>
        protected override void Activate()
        {
            if (!Active)
                Active = true;
        }

        protected override void ResetElement()
        {
            Active = false;
            // Restores the untaken state: sprite visible, prompts transparent, and Active cleared
            // so Activate(Character) can run again.
            _driveGunSprite.SetActive(true);

            foreach (var item in _tutorialSprites)
            {
                item.SetAlpha(0);
            }

            foreach (var item in _tutorialTexts)
            {
                item.SetAlpha(0);
            }
        }
        #endregion INITIALIZATION

        #region OCCURRANCES
        public override void Activate(Character activator)
        {
            if (!Active)
            {
                // The activator replaces any character stored by collisions. Active is raised
                // before the coroutine starts, so a second call during the scene is ignored.
                _seven = activator;
                Active = true;
                StartCoroutine(CutsceneCoroutine());
            }
        }

        private IEnumerator CutsceneCoroutine()
        {
            UIEvents.CutsceneStart.Trigger();
            InputDeviceManager.Instance.HideCursorForCutscene();
            HideIcon();

            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Script;

            //DISTANCE OF SEVEN FROM OUR WANTED PLACE
            float _stepLength = Mathf.Abs(_seven.transform.position.x - _sevenPosition.transform.position.x);

            //IF SEVEN IS FLIPPED WE FLIP HIM BACK TO HER LOOK TO US FROM THERE BEFORE MOVING TO PLACE (IF WE MOVE ON HIS FORWARD)
            if (_seven.transform.position.x > _sevenPosition.transform.position.x)
                _seven.SetFlipScriptMode(-1, false);
            else
                _seven.SetFlipScriptMode(1, false);

            var timeAnimation = 0f;

            //SEVEN DISTANCE WITH THE DRIVEGUN IF IT'S HIGHER THAN THE MIN DISTANCE WE MOVE HER TO THERE
            if (_stepLength > _MIN_DISTANCE_DESTINATION)
            {
                _seven.NextAnimationDictionary[0].Clear();
                _seven.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.WalkForward, true, 0f, 1f, 0.2f, 1f, false, false));

                // Walk time is distance over speed: 3 units at the default 2 units/s gives a 1.5 s
                // linear tween. The wait below uses the same value, so idle is queued as the move
                // ends. At 0.1 units or less the time stays 0 and no walk is queued.
                timeAnimation = _stepLength / _walkVelocity;
                _seven.transform.DOMoveX(_sevenPosition.position.x, timeAnimation).SetEase(Ease.Linear);
            }
            yield return new WaitForSeconds(timeAnimation);

            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.Idle, true, 0f, 1f, 0.2f, 1f, false, false));

            // Facing is set to +1 after the walk, whichever way the character moved.
            _seven.SetFlipScriptMode(1, false);

            FMODUnity.RuntimeManager.PlayOneShot(_soundEvent);

            yield return new WaitForEndOfFrame();
            // Marks the start of the timed section; the final wait subtracts the time elapsed
            // since here.
            var timerAnimation = Time.time;

            _seven.NextAnimationDictionary[0].Clear();
            _seven.NextAnimationDictionary[0].Add(new AnimationStructs.AnimationRequest(CharacterStatus.CharacterAnimationStates.PickUpDriveGun, false, 0f, 1f, 0.2f, 1f, false, false));

            yield return new WaitForSeconds(_pickUpDriveGunAnimationTime);

            _driveGunSprite.SetActive(false);

            // The equipment is added, then a frame passes before CurrentEquipment is read and cast
            // to DriveGunEquipment for the light bullet.
            _seven.AddEquipment(EquipmentAbility.InitialEquipmentType.DriveGun);

            yield return new WaitForEndOfFrame();
            (_seven.GetComponent<EquipmentAbility>().CurrentEquipment as DriveGunEquipment).TryAddNewLightBullet();
            _seven.SetAimPoint(0, 0, new Vector2(0, 0));

            // Every attached element is switched with this element as the source, before the
            // pull-out wait.
            foreach (var element in AttachedElements)
            {
                element.Switch(this);
            }

            yield return new WaitForSeconds(_pullDriveGunOutAnimationTime);

            _seven.GetComponentInChildren<DriveGunWeaklightModule>().PlayFirstEffect(null);

            // The remaining time is _totalAnimationTime minus the elapsed time. With the defaults,
            // at least 3 + 3 s have passed, so 2 - 6 is below zero and no further delay is added.
            yield return new WaitForSeconds(_totalAnimationTime - (Time.time - timerAnimation));

            _seven.NextCharacterMode = CharacterStatus.CharacterModes.Normal;

            yield return new WaitForEndOfFrame();

            // The aim point is set again with a small negative X, one frame after normal mode is
            // requested.
            _seven.SetAimPoint(0, 0, new Vector2(-.01f, 0));


            yield return new WaitForEndOfFrame();
            UIEvents.CutsceneEnd.Trigger();
            InputDeviceManager.Instance.ShowCursorAfterCutscene();

            yield return null;
        }

        #region BUTTON PROMMPT

        private void ShowIcon()
        {
            //IF SEVEN DOESN'T EXIST THEN THIS ELEMENT HAS BEEN SKIPPED IN CUTSCENE SO WE DONT NEED TO SHOW PROMPT
            if (_seven == null)
                return;

            foreach (var item in _tutorialSprites)
            {
                item.DOFade(1, _pressSpriteFadeTime);
            }

            foreach (var item in _tutorialTexts)
            {
                item.DOFade(1, _pressSpriteFadeTime);
            }

        }

        private void HideIcon()
        {
            foreach (var item in _tutorialSprites)
            {
                item.DOFade(0, _pressSpriteFadeTime);
            }

            foreach (var item in _tutorialTexts)
            {
                item.DOFade(0, _pressSpriteFadeTime);
            }
        }
        #endregion BUTTON PROMPT

        #endregion OCCURRANCES

        #region COLLISION/TRIGGER DETECTIONS
        private void OnCollisionEnter2D(Collision2D other)
        {
            // Layer test: the bit for the other object's layer must be set in _activationMask. For
            // example, layer 8 gives 256, which passes only if the mask contains 256.
            if (((1 << other.gameObject.layer) & _activationMask) == (1 << other.gameObject.layer))
            {
                //INTERACTION WITH CHARACTERS
                var _character = other.gameObject.GetComponent<Character>();
                if (_character != null)
                {
                    if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.I0b)
                    {
                        // Only a character of type I0b is stored, but any masked contact while not
                        // active can show the prompt if a character is already stored.
                        _seven = other.gameObject.GetComponent<Character>();
                    }
                }

                if (!Active)
                {
                    ShowIcon();
                }
            }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            if (((1 << other.gameObject.layer) & _activationMask) == (1 << other.gameObject.layer))
            {
                var _character = other.gameObject.GetComponent<Character>();
                if (_character != null)
                {
                    // The prompt is hidden only when the leaving character is I0b.
                    if (_character.GetCharacterType() == CharacterStatus.CharacterTypes.I0b)
                    {
                        HideIcon();
                    }
                }

                // Cleared on any masked exit while not active, not only the I0b one, so a later
                // cutscene needs a fresh contact.
                if (!Active)
                    _seven = null;
            }
        }
        #endregion COLLISION/TRIGGER DETECTIONS
    } 
}
