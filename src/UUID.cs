using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Names its object in the level save and in the events (spawners, elements, cameras,
    /// characters). An object placed in a scene keeps the ID serialized with it, so its entries in a
    /// save still match after a reload. A clone (a pooled enemy, a dark light agent, the spawned
    /// player) is given an ID of its own, because its copied ID is already taken: the spawners and
    /// the sound manager tell the spawned characters apart by it.
    /// </summary>
    public class UUID : MonoBehaviour
    {
        /// <summary>
        /// Read by other components in their Awake, which can run before this one's, so the ID is
        /// settled on first read.
        /// </summary>
        public string ID
        {
            get
            {
                Register();
                return _id;
            }
        }

        [SerializeField] private string _id = "";

        // The live object that owns each ID
        private static readonly Dictionary<string, UUID> _owners = new Dictionary<string, UUID>();

        private void Awake()
        {
            Register();
        }

        private void OnDestroy()
        {
            if (!string.IsNullOrEmpty(_id) && _owners.TryGetValue(_id, out UUID owner) && ReferenceEquals(owner, this))
            {
                _owners.Remove(_id);
            }
        }

        /// <summary>
        /// Keeps the serialized ID unless it is empty or owned by another live object (the original
        /// this one was cloned from); then a new one is made.
        /// </summary>
        private void Register()
        {
            if (!string.IsNullOrEmpty(_id) && _owners.TryGetValue(_id, out UUID owner))
            {
                if (ReferenceEquals(owner, this))
                {
                    return;
                }

                if (owner != null)
                {
                    _id = "";
                }
            }

            if (string.IsNullOrEmpty(_id))
            {
                _id = Guid.NewGuid().ToString();
            }

            _owners[_id] = this;
        }
    }
}
