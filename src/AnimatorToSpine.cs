using Spine.Unity;
using UnityEngine;

namespace SelveRa.EvbeLia {
/// <summary>
/// Watches public fields each frame and pushes only changed values into the SkeletonAnimation, or
/// all of them when UpdateState is toggled, so it can be keyed from an Animator or timeline.
/// </summary>
[RequireComponent(typeof(SkeletonAnimation))]
public class AnimatorToSpine : MonoBehaviour {

    [SerializeField]
    private SkeletonAnimation _skeletonAnimation;

    public int IndexAnimation;
    public bool Loop = true;
    public float TimeScale = 1f;

    public bool UpdateState;

    private int _oldIndex;
    private bool _oldLoop;
    private float _oldTimeScale;


    [SerializeField, HideInInspector]
    private int _maxIndex;

    private bool _oldUpdateState;

    public int MaxIndex
    {
        get
        {
            return _maxIndex;
        }
    }

    private void Start()
    {
        _oldIndex = IndexAnimation;
        _oldLoop = Loop;
        _oldTimeScale = TimeScale;

        _skeletonAnimation = GetComponent<SkeletonAnimation>();
    }

    private void Update()
    {
        // An out-of-range index or negative time scale reverts to the last applied value instead
        // of reaching the skeleton data.
        if (IndexAnimation > _maxIndex || IndexAnimation < 0)
        {
            IndexAnimation = _oldIndex;
        }

        if (TimeScale < 0)
        {
            TimeScale = _oldTimeScale;
        }

        // Toggling UpdateState in either direction marks the cached values as out of date, so the
        // current fields are applied below, also those keyed in the same frame.
        if (UpdateState != _oldUpdateState)
        {
            _oldUpdateState = UpdateState;
            _oldIndex = -1;
            _oldLoop = !Loop;
            _oldTimeScale = -1f;
        }

        if (_oldIndex != IndexAnimation)
        {
            _oldIndex = IndexAnimation;
            // The index selects from the skeleton data's animation list in its stored order, so
            // reordering animations changes what each index plays.
            _skeletonAnimation.AnimationName = _skeletonAnimation.SkeletonDataAsset.GetAnimationStateData().SkeletonData.Animations.Items[IndexAnimation].Name;
        }

        if (_oldLoop != Loop)
        {
            _oldLoop = Loop;
            _skeletonAnimation.loop = Loop;
        }

        if (_oldTimeScale != TimeScale)
        {
            _oldTimeScale = TimeScale;
            _skeletonAnimation.timeScale = TimeScale;
        }

    }
}
}
