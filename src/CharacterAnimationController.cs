/*
 * Holds a character's shared animation state: the aim direction and point taken from input, flip
 * flags, and a lookup of child bone controllers keyed by object name. Awake caches sibling
 * components and builds the bone lookup. Start then sets the aim direction to zero and only after
 * that reports AnimationInitialized. Processing, reset, skeleton, freeze and stop-aim methods are
 * empty in the base and left to subclasses, so SetAimDirection is the only method here that
 * changes state after start-up.
 */
using Spine.Unity;
using UnityEngine;
using System.Collections.Generic;

namespace SelveRa.EvbeLia
{
    public class CharacterAnimationController : MonoBehaviour
    {
        #region Variables
        public Dictionary<string, CharacterBoneController> OverridenBones { get; protected set; }
        public bool AnimationInitialized { get { return _animationInitialized; } }
        [HideInInspector] public int FlipVariableScriptMode;
        [HideInInspector] public bool FlipTiredScriptMode;
        [HideInInspector] public bool FlipCurveMode;
        public int AimDirection { get; protected set; }
        public Vector2 AimPoint { get; protected set; }
        public bool AnimationFlip { get; protected set; }
        public bool IsFlipping { get; protected set; }

        protected Character _character;
        protected AIBrain _brain;
        protected CharacterInputController _characterInputController;
        protected CharacterPhysicsController _characterPhysicsController;
        protected CharacterSFXController _characterSFXController;

        protected bool _animationInitialized;

        private bool _isAiming;

        public bool Debugging;

        #endregion

        #region Base Methods

        //Automatiza la inicializacion dependiendo del monobehaviour que sea
        private void Awake()
        {
            Initialization();
        }

        protected virtual void Start()
        {
            LateInitialization();
        }

        protected virtual void Initialization()
        {
            //variables
            _character = GetComponent<Character>();
            _brain = GetComponent<AIBrain>();
            _characterInputController = GetComponent<CharacterInputController>();
            _characterPhysicsController = GetComponent<CharacterPhysicsController>();
            _characterSFXController = GetComponent<CharacterSFXController>();

            //Overriden bones
            OverridenBones = new Dictionary<string, CharacterBoneController>();
            CharacterBoneController[] boneControllers = GetComponentsInChildren<CharacterBoneController>();
            // Keys are GameObject names, so two bone controllers with the same name under this
            // object make Dictionary.Add throw ArgumentException during Awake.
            foreach (CharacterBoneController j in boneControllers)
            {
                OverridenBones.Add(j.name, j);
            }
        }

        protected virtual void LateInitialization()
        {
            AimDirection = 0;

            _animationInitialized = true;
        }

        #endregion

        #region Animations

        public virtual void ProcessAnimation()
        {
        }

        public virtual void ResetAnimations()
        {
        }

        #endregion

        /// <summary>
        /// The minimum and middle lengths form two rings around the character, and _isAiming
        /// remembers whether the aim last went past the middle ring. That keeps the direction while
        /// the point is pulled back between the rings. Example with min 0.3 and middle 1: (-2, 0.5)
        /// has length about 2.06, giving -1; (0.5, 0.2), length about 0.54, then gives 1 while
        /// still aiming; (0.1, 0) sets 0 and ends aiming.
        /// </summary>
        public void SetAimDirection(float minAimLength, float middleAimLength, Vector2 aimPoint)
        {
            AimPoint = aimPoint;
            //Viene con input
            if (aimPoint.magnitude > middleAimLength)
            {
                // Mathf.Sign returns 1 for zero, so a point with x equal to 0 counts as facing
                // right.
                AimDirection = (int)Mathf.Sign(aimPoint.x);
                _isAiming = true;
            }
            //Viene saliendo del radio de INPUT
            else if (aimPoint.magnitude < middleAimLength && aimPoint.magnitude > minAimLength && _isAiming)
            {
                AimDirection = (int)Mathf.Sign(aimPoint.x);
            }
            // Esta dentro de la narizota
            else if (aimPoint.magnitude <= minAimLength)
            {
                AimDirection = 0;
                _isAiming = false;
            }
            // A length exactly equal to the middle value, or one between the rings without earlier
            // aiming, matches no branch and leaves the direction as it was.
            return;
        }

        public virtual void ForceStopAimThisFrame()
        {
            return;
        }

        public virtual void EnableSkeleton()
        {
            return;
        }

        public virtual void DisableSkeleton()
        {
            return;
        }

        public virtual void FreezeAnimation()
        {
            return;
        }

        public virtual void UnfreezeAnimation()
        {
            return;
        }
    }
}
