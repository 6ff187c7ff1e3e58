// Stand-in for Spine (spine-unity components): SkeletonRenderer, SkeletonAnimation, SkeletonDataAsset,
// AnimationReferenceAsset, SkeletonUtilityBone, BoneFollower, WaitForSpineAnimationComplete. Nothing is drawn;
// every enabled SkeletonAnimation advances its AnimationState each frame (EngineLoop.PostUpdate).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>The skeleton data of a character (an asset). GetSkeletonData gives an empty data set if none was loaded.</summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        public float defaultMix;

        SkeletonData skeletonData;
        AnimationStateData stateData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            // Nothing is read from a skeleton file or atlas, so the data has no bones, skins or
            // animations until code adds them. Spine-unity loads the data from the asset's files
            // instead and gives null when they are missing.
            if (skeletonData == null) skeletonData = new SkeletonData { Name = name };
            return skeletonData;
        }

        public AnimationStateData GetAnimationStateData()
        {
            // Only DefaultMix is set here. Spine-unity also fills the state data with the per-pair
            // mix durations listed on the asset.
            if (stateData == null || stateData.SkeletonData != GetSkeletonData(true))
                stateData = new AnimationStateData(GetSkeletonData(true)) { DefaultMix = defaultMix };
            return stateData;
        }
    }

    /// <summary>Names one animation of a SkeletonDataAsset. Its Animation (default duration 1 s) is created on first use.</summary>
    public class AnimationReferenceAsset : ScriptableObject
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string animationName;

        Animation animation;

        public Animation Animation
        {
            get
            {
                if (animation == null) Initialize();
                return animation;
            }
            set => animation = value;
        }

        public void Initialize()
        {
            string n = string.IsNullOrEmpty(animationName) ? name : animationName;
            SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(true) : null;
            animation = data?.FindAnimation(n);
            if (animation != null) return;
            // Spine-unity's AnimationReferenceAsset leaves the animation null and logs a warning
            // when the name is not found. Here a 1-second animation is made instead and added to
            // the data if there is any.
            animation = new Animation(n, 1f);
            data?.Animations.Add(animation);
        }

        public static implicit operator Animation(AnimationReferenceAsset asset) => asset?.Animation;
    }

    /// <summary>Holds the Skeleton of its skeletonDataAsset (built on first use or by Initialize).</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonRenderer : MonoBehaviour
    {
        // Runtime state per component instance (not copied when the component is cloned).
        internal sealed class Runtime
        {
            internal bool valid;
            internal Skeleton skeleton;
            internal AnimationState state;
        }

        static readonly ConditionalWeakTable<SkeletonRenderer, Runtime> s_Runtime = new ConditionalWeakTable<SkeletonRenderer, Runtime>();

        public SkeletonDataAsset skeletonDataAsset;

        internal Runtime R => s_Runtime.GetValue(this, _ => new Runtime());

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

        public bool valid => R.valid;

        public Skeleton skeleton
        {
            get
            {
                InitializeIfNeeded();
                return R.skeleton;
            }
            set => R.skeleton = value;
        }

        public Skeleton Skeleton => skeleton;

        internal void InitializeIfNeeded()
        {
            if (!R.valid) Initialize(false);
        }

        public virtual void Initialize(bool overwrite, bool quiet = false)
        {
            Runtime r = R;
            if (r.valid && !overwrite) return;
            // Without a skeletonDataAsset, an empty skeleton is built and the component becomes
            // valid. Spine-unity logs an error in that case and leaves the component invalid.
            SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(quiet) : new SkeletonData { Name = name };
            r.skeleton = new Skeleton(data);
            r.valid = true;
            InitializeState(r, data);
        }

        internal virtual void InitializeState(Runtime r, SkeletonData data)
        {
        }

        public virtual void LateUpdate()
        {
            if (R.valid) R.skeleton.UpdateWorldTransform();
        }
    }

    /// <summary>A skeleton with an AnimationState; AnimationName/loop set track 0; timeScale scales its time.</summary>
    public class SkeletonAnimation : SkeletonRenderer
    {
        static readonly List<SkeletonAnimation> s_Live = new List<SkeletonAnimation>();
        static bool s_Hooked;

        [SerializeField] protected string _animationName;
        public bool loop;
        public float timeScale = 1f;

        public SkeletonAnimation()
        {
            Hook();
            s_Live.Add(this);
        }

        static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.PostUpdate += TickAll;
            EngineLoop.OnReset += () => s_Live.Clear();
        }

        // Advances every enabled skeleton animation by this frame's deltaTime.
        static void TickAll()
        {
            s_Live.RemoveAll(a => a == null);
            foreach (SkeletonAnimation a in s_Live.ToArray())
            {
                if (a == null || !a.isActiveAndEnabled) continue;
                try { a.Update(Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public AnimationState state
        {
            get
            {
                InitializeIfNeeded();
                return R.state;
            }
        }

        public AnimationState AnimationState => state;

        public string AnimationName
        {
            get
            {
                if (!valid) return _animationName;
                TrackEntry entry = R.state.GetCurrent(0);
                return entry == null ? null : entry.Animation.Name;
            }
            set
            {
                InitializeIfNeeded();
                if (_animationName == value)
                {
                    TrackEntry entry = R.state.GetCurrent(0);
                    if (entry != null && entry.Loop == loop && entry.Animation.Name == value) return;
                }
                _animationName = value;
                if (string.IsNullOrEmpty(value)) R.state.ClearTrack(0);
                else R.state.SetAnimation(0, value, loop);
            }
        }

        internal override void InitializeState(Runtime r, SkeletonData data)
        {
            AnimationStateData stateData = skeletonDataAsset != null ? skeletonDataAsset.GetAnimationStateData() : new AnimationStateData(data);
            r.state = new AnimationState(stateData);
            if (!string.IsNullOrEmpty(_animationName)) r.state.SetAnimation(0, _animationName, loop);
        }

        /// <summary>Advances the AnimationState by deltaTime * timeScale (the engine calls it each frame while enabled).</summary>
        public virtual void Update(float deltaTime)
        {
            InitializeIfNeeded();
            // No Apply is called, so animations never pose the bones. Spine-unity's
            // SkeletonAnimation applies the state to the skeleton before it updates world
            // transforms.
            R.state.Update(deltaTime * timeScale);
            R.skeleton.UpdateWorldTransform();
        }
    }

    public static class SkeletonExtensions
    {
        public static Vector3 GetWorldPosition(this Bone bone, Transform spineGameObjectTransform)
            => spineGameObjectTransform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0f));
    }

    /// <summary>A transform bound to a bone of the SkeletonRenderer above it: it follows the bone (Follow) or drives it (Override, by overrideAlpha).</summary>
    public class SkeletonUtilityBone : MonoBehaviour
    {
        public enum Mode { Follow, Override }

        public string boneName;
        public Mode mode;
        public bool position = true, zPosition = true;
        public float overrideAlpha = 1f;

        SkeletonRenderer Renderer => GetComponentInParent<SkeletonRenderer>();

        void LateUpdate()
        {
            SkeletonRenderer renderer = Renderer;
            if (renderer == null || string.IsNullOrEmpty(boneName)) return;
            Skeleton skeleton = renderer.skeleton;
            Bone b = skeleton.FindBone(boneName);
            if (b == null || !position) return;

            // Only position is followed or overridden here. Spine-unity's SkeletonUtilityBone can
            // also follow and override rotation and scale.
            if (mode == Mode.Follow)
            {
                Vector3 p = b.GetWorldPosition(renderer.transform);
                transform.position = zPosition ? p : new Vector3(p.x, p.y, transform.position.z);
            }
            else if (overrideAlpha > 0f)
            {
                Vector3 local = renderer.transform.InverseTransformPoint(transform.position);
                float dx = (local.x - b.WorldX) * overrideAlpha, dy = (local.y - b.WorldY) * overrideAlpha;
                if (skeleton.ScaleX != 0) b.X += dx / skeleton.ScaleX;
                if (skeleton.ScaleY != 0) b.Y += dy / skeleton.ScaleY;
                skeleton.UpdateWorldTransform();
            }
        }
    }

    /// <summary>Moves its transform to a bone of skeletonRenderer each frame.</summary>
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;
        public bool followXYPosition = true;
        public bool followZPosition = true;

        /// <summary>The followed bone (null when the skeleton has no bone of that name).</summary>
        public Bone bone => skeletonRenderer == null || string.IsNullOrEmpty(boneName) ? null : skeletonRenderer.skeleton.FindBone(boneName);

        public bool SetBone(string name)
        {
            boneName = name;
            return bone != null;
        }

        public void HandleRebuildRenderer(SkeletonRenderer skeletonRenderer) => Initialize();

        public void Initialize()
        {
            skeletonRenderer?.InitializeIfNeeded();
        }

        public void LateUpdate()
        {
            Bone b = bone;
            if (b == null || !followXYPosition) return;
            Vector3 p = b.GetWorldPosition(skeletonRenderer.transform);
            transform.position = followZPosition ? p : new Vector3(p.x, p.y, transform.position.z);
        }
    }

    /// <summary>Waits until the entry's Complete event (or its End too, with includeEndEvent).</summary>
    public class WaitForSpineAnimationComplete : CustomYieldInstruction
    {
        bool done;

        public WaitForSpineAnimationComplete(TrackEntry trackEntry, bool includeEndEvent = false)
        {
            if (trackEntry == null)
            {
                done = true;
                return;
            }
            trackEntry.Complete += _ => done = true;
            if (includeEndEvent) trackEntry.End += _ => done = true;
        }

        public override bool keepWaiting => !done;
    }
}

namespace Spine.Unity.Examples
{
    /// <summary>Combines the skins named in skinsToCombine into one skin set on the skeleton of its object (at Start).</summary>
    public class CombinedSkin : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public List<string> skinsToCombine = new List<string>();

        Skin combinedSkin;

        void Start()
        {
            if (skeletonRenderer == null) skeletonRenderer = GetComponent<SkeletonRenderer>();
            if (skeletonRenderer == null) return;
            Skeleton skeleton = skeletonRenderer.skeleton;
            combinedSkin = combinedSkin ?? new Skin("combined");
            combinedSkin.Clear();
            foreach (string skinName in skinsToCombine)
            {
                Skin skin = skeleton.Data.FindSkin(skinName);
                if (skin != null) combinedSkin.AddSkin(skin);
            }
            skeleton.SetSkin(combinedSkin);
            skeleton.SetToSetupPose();
        }
    }
}
