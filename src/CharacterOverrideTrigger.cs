/*
 * Holds inspector-set movement overrides for a character: curve-based walk settings with their
 * Spine animations and speed, a flag that forbids jumping, and a hard-fall flag with its
 * animation. The class has no methods, so it only stores these values for other code to read.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class CharacterOverrideTrigger : MonoBehaviour
    {
        [Header("Curve Based Walk Parameters")]
        [SerializeField] public bool CurveWalk;
        [SerializeField] public bool WarmupAnimation;
        [SerializeField] public AnimationCurve CurveBasedWalkCurve;
        [SerializeField] public AnimationCurve CurveBasedWalkStartCurve;
        [SerializeField] public Spine.Unity.AnimationReferenceAsset CurveBasedWalkAnimation;
        [SerializeField] public Spine.Unity.AnimationReferenceAsset CurveBasedWalkStartAnimation;
        [SerializeField] public Spine.Unity.AnimationReferenceAsset CurveBasedWalkIdleAnimation;
        [SerializeField] public Spine.Unity.AnimationReferenceAsset CurveBasedWalkIdleStartedAnimation;
        [SerializeField] public Spine.Unity.AnimationReferenceAsset CurveBaseFlipAnimation;
        /// <summary>
        /// Starts at 1 when the component is first added.
        /// </summary>
        [SerializeField] public float CurveBasedWalkSpeed = 1.0f;
        [Header("Force No Jump Parameters")]
        [SerializeField] public bool ForceNoJump;
        [Header("Hard Fall Parameters")]
        [SerializeField] public bool HardFall;
        [SerializeField] public Spine.Unity.AnimationReferenceAsset HardFallAnimation;
    }
}
