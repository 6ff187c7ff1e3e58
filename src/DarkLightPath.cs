/*
 * Holds an ordered list of path nodes and a flag, both edited in the Inspector, and exposes them
 * through getters. GetNodes returns the list itself, so a caller's changes alter the path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class DarkLightPath : MonoBehaviour
    {
        [SerializeField]
        private bool _huntAtTheEnd;

        [System.Serializable]
        public struct DarkLightNode
        {
            public Transform Position;
            public float AgentMovementPauseTime;
            public float AgentMovementTime;
            public int NumberNodesPerMovement;
        }

        [SerializeField]
        private List<DarkLightNode> _pathNodes = new List<DarkLightNode>();

        public List<DarkLightNode> GetNodes() => _pathNodes;
        public bool CanHuntAtTheEnd() => _huntAtTheEnd;

        void OnDrawGizmos()
        {
            // Draws a blue sphere for each node and a purple line to the next one; every node
            // needs an assigned Transform.
            for (int i = 0; i < _pathNodes.Count; i++)
            {
                Gizmos.color = new Color(0, 0, 0.7f);
                Gizmos.DrawSphere(_pathNodes[i].Position.position, 0.3f);
                if (i + 1 < _pathNodes.Count)
                {
                    Gizmos.color = new Color(0.7f, 0, 0.7f);
                    Gizmos.DrawLine(_pathNodes[i].Position.position, _pathNodes[i + 1].Position.position);
                }
            }
        }
    }
}
