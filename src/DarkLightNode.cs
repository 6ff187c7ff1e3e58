/*
 * A pooled trail node, used with DarkLightAgent and DarkLightSpawner, that slides to a shifted
 * position after spawning and links into a father/children tree. OnEnable resets it for reuse, and
 * StartToLive binds it to its grid cell, agent and spawner. Contact with a light-layer collider
 * kills its subtree and makes the agent check its trail. KillChildren recursively kills the
 * subtree and hands each node back to the spawner, at once or after _deathTime. An
 * AlternativeFireExplosion event kills the agent when this node is on camera and not invincible.
 */
using MoreMountains.Tools;
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D), typeof(DarkLightNodeVisualEffects))]
    public class DarkLightNode : MonoBehaviour, MMEventListener<GameEvents.AlternativeFireExplosion>
    {

        /// <summary>
        /// Parent in the trail tree; KillNode clears it before the node returns to the pool.
        /// </summary>
        public DarkLightNode FatherNode { get; private set; }
        public bool Alive { get; private set; }
        public List<DarkLightNode> ChildrenNodes { get; private set; }
        public string DarkNodeID { get; private set; }
        /// <summary>
        /// Target that ShiftPosition slides the node toward from OriginalPosition.
        /// </summary>
        public Vector2 ShiftedPosition { get; private set; }
        public Vector2 OriginalPosition { get; private set; }

        [SerializeField]
        [Tooltip("The layer of the light zone.")]
        private LayerMask _lightLayerMask;
        [SerializeField]
        [Tooltip("The particle systems of the visual effects will start after this number of seconds from the node activation.")]
        private float _delayStartParticles = 0.5f;
        /// <summary>
        /// Delay between a non-instant kill and the return to the pool; during it the spawner lists
        /// the node as abandoned.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        [Tooltip("When the node collides with a light zone collider, Alive is set to false and after this amount of time the object is given back to the pooler.")]
        private float _deathTime;
        [SerializeField]
        [Tooltip("The time to move the node to its shifted position.")]
        private float _shiftTime = 3f;

        private DarkLightSpawner _spawner;
        private DarkLightAgent _darkAgent;
        private GridNode _gridNode;
        private Collider2D _collider;
        private DarkLightNodeVisualEffects _visualEffects;
        private WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();

        private Coroutine _startParticleCoroutine;
        private Coroutine _shiftNodeCoroutine;
        private Coroutine _killNodeCoroutine;
        private bool _invincible;

        [SerializeField]
        private ParticleSystem _flashSmokeParticles;

        private void Awake()
        {
            DarkNodeID = GetComponent<UUID>().ID;
            _collider = GetComponent<Collider2D>();
            _visualEffects = GetComponent<DarkLightNodeVisualEffects>();
        }

        /// <summary>
        /// Runs on each reuse from the pool: clears the tree links and subscribes to explosion
        /// events, which OnDisable undoes.
        /// </summary>
        private void OnEnable()
        {
            Alive = false;
            ChildrenNodes = new List<DarkLightNode>();

            this.MMEventStartListening<GameEvents.AlternativeFireExplosion>();
        }

        private void OnDisable()
        {
            this.MMEventStopListening<GameEvents.AlternativeFireExplosion>();
        }

        /// <summary>
        /// Records the current position as OriginalPosition and starts the slide; particles start
        /// after _delayStartParticles only when requested.
        /// </summary>
        public void StartToLive(GridNode node, DarkLightNode father, DarkLightSpawner spawner,
            DarkLightAgent agent, Vector2 shiftedPosition, bool playParticles, bool invincible = false)
        {
            Alive = true;
            _gridNode = node;
            FatherNode = father;
            _spawner = spawner;
            _darkAgent = agent;
            OriginalPosition = transform.position;
            ShiftedPosition = shiftedPosition;

            if (playParticles)
            {
                _startParticleCoroutine = StartCoroutine(StartParticlesWithDelay(_delayStartParticles));
            }
            _shiftNodeCoroutine = StartCoroutine(ShiftPosition());

            _invincible = invincible;
            _visualEffects.SetInvicibility(_invincible);
        }

        /// <summary>
        /// Sets the visual direction from the father to the new child, or from this node to the
        /// child when this node is the root.
        /// </summary>
        public void AddChild(DarkLightNode child)
        {
            ChildrenNodes.Add(child);
            if (FatherNode == null)
            {
                _visualEffects.SetDirection((child.transform.position - transform.position).normalized);
            }
            else
            {
                _visualEffects.SetDirection((child.transform.position - FatherNode.transform.position).normalized);
            }
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            // The mask is unchanged by adding the layer's bit only if that layer is already in it;
            // for example, layer 8 is bit 256. Only a living node reacts.
            if (_lightLayerMask == (_lightLayerMask | (1 << other.gameObject.layer)) && Alive)
            {
                KillChildren(false);

                _darkAgent.CheckNodeAlive();
                _darkAgent.FlashOnCut();
                _flashSmokeParticles.Play();
            }
        }

        /// <summary>
        /// Unregisters the grid cell once, since clearing _gridNode prevents a repeat, and disables
        /// the collider so no further hits arrive. It then kills the children and detaches from a
        /// living father. A non-instant kill waits in the spawner's abandoned list until
        /// KillNodeWithDelay returns it.
        /// </summary>
        public void KillChildren(bool instantly)
        {
            if (_gridNode != null)
            {
                _darkAgent.RemoveNode(_gridNode);
                _gridNode = null;
            }

            Alive = false;
            _collider.enabled = false;

            foreach (DarkLightNode darkLightChild in ChildrenNodes)
            {
                darkLightChild.KillChildren(instantly);
            }

            // The father is dead while it is iterating its own children, so those children skip
            // RemoveChild and the list is not changed during its foreach; Equals(null) also
            // catches a destroyed Unity object.
            if (FatherNode != null && !FatherNode.Equals(null) && FatherNode.Alive)
            {
                FatherNode.RemoveChild(this);
            }

            ChildrenNodes.Clear();

            _visualEffects.KillNode();

            if (_killNodeCoroutine != null)
            {
                StopCoroutine(_killNodeCoroutine);
            }

            if (instantly)
            {
                KillNode();
            }
            else
            {
                _spawner.AddAbandonedNode(this);
                _killNodeCoroutine = StartCoroutine(KillNodeWithDelay());
            }
        }

        private void RemoveChild(DarkLightNode child)
        {
            ChildrenNodes.Remove(child);
        }

        /// <summary>
        /// Stops the coroutines and re-enables the collider so the pooled object is ready for
        /// StartToLive again.
        /// </summary>
        private void KillNode()
        {
            _visualEffects.ResetAndStopParticleSystems();

            if (_shiftNodeCoroutine != null)
            {
                StopCoroutine(_shiftNodeCoroutine);
            }
            if (_startParticleCoroutine != null)
            {
                StopCoroutine(_startParticleCoroutine);
            }
            FatherNode = null;
            _collider.enabled = true;

            _spawner.GiveBackDarkLightNode(this);
            _spawner.RemoveAbandonedNode(this);
        }

        private IEnumerator KillNodeWithDelay()
        {
            yield return new WaitForSeconds(_deathTime);
            KillNode();
        }

        private IEnumerator StartParticlesWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            _visualEffects.StartParticles();
        }

        /// <summary>
        /// Moves linearly along the line from OriginalPosition toward ShiftedPosition over
        /// _shiftTime seconds; with a distance of 2 and 3 s, the node is 1 unit along after 1.5 s.
        /// </summary>
        private IEnumerator ShiftPosition()
        {
            float timer = 0f;
            while (timer < _shiftTime)
            {
                float difference = Mathf.Lerp(0f,
                    Vector2.Distance(OriginalPosition, ShiftedPosition), timer / _shiftTime);
                timer += Time.deltaTime;
                transform.position = OriginalPosition +
                    ((ShiftedPosition - OriginalPosition).normalized * difference);

                yield return _waitForEndOfFrame;
            }
        }

        private bool IsOnCamera(bool withBounds = false)
        {
            if (withBounds)
            {
                return GeometryUtility.TestPlanesAABB(CameraManager.Instance.StoredCameraInfo.Planes, _collider.bounds);
            }
            else
            {
                var viewportPos = CameraManager.Instance.CameraMain.WorldToViewportPoint(transform.position);

                return viewportPos.x >= 0f && viewportPos.x <= 1f && viewportPos.y >= 0f && viewportPos.y <= 1f;
            }
        }

        /// <summary>
        /// The agent is killed only if this node is not invincible, its collider is inside the
        /// camera frustum and the agent still exists.
        /// </summary>
        public void OnMMEvent(GameEvents.AlternativeFireExplosion eventType)
        {
            if (!_invincible && IsOnCamera(true) &&
                _darkAgent != null && !_darkAgent.Equals(null))
            {
                _darkAgent.KillDarkLight();
            }
        }

        /// <summary>
        /// Returns null when no agent has been assigned.
        /// </summary>
        public ParticleSystemForceField GetForceFieldAgent()
        {
            if (_darkAgent != null)
            {
                return _darkAgent.GetParticleSystemForceFieldDeath();
            }
            return null;
        }
    }
}
