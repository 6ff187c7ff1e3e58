/*
 * Trail node tree for DarkLightAgentV2, one node per grid cell the agent has entered. Each node
 * knows its father, children and agent; killing a node recursively kills its subtree and removes
 * each node from the agent's cell dictionary. A light collision kills the subtree and sends the
 * agent back along the trail, while an alternative-fire hit kills the agent itself.
 */
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class DarkLightNodeSupport
    {
        private DarkLightAgentV2 _darkAgent;

        public bool Alive { get; private set; }
        public DarkLightNodeSupport FatherNode { get; private set; }
        public List<DarkLightNodeSupport> ChildrenNodes { get; private set; }
        public GridNode GridNode { get; private set; }
        /// <summary>
        /// The agent's world scale at the moment this node was created.
        /// </summary>
        public Vector3 AgentScale { get; private set; }

        public DarkLightNodeSupport(GridNode node, DarkLightNodeSupport father, DarkLightAgentV2 agent)
        {
            Alive = true;
            GridNode = node;
            FatherNode = father;
            AgentScale = agent.transform.lossyScale;

            _darkAgent = agent;

            ChildrenNodes = new List<DarkLightNodeSupport>();
        }

        public void AddChild(DarkLightNodeSupport child)
        {
            ChildrenNodes.Add(child);
        }

        /// <summary>
        /// Kills this subtree with a delay, then lets the agent retreat to the nearest living
        /// ancestor.
        /// </summary>
        public void CollisionWithLight()
        {
            KillChildren(false);

            _darkAgent.CheckNodeAlive();
        }

        public void CollisionWithAlternativeFire()
        {
            if (_darkAgent != null && !_darkAgent.Equals(null))
                _darkAgent.KillDarkLight();
        }

        /// <summary>
        /// Alive is set false before recursing, so children skip RemoveChild and the list being
        /// enumerated is not modified; only the top node of the kill detaches itself from a living
        /// father.
        /// </summary>
        public void KillChildren(bool instantly)
        {
            _darkAgent.RemoveNode(this, instantly);
            Alive = false;

            foreach (DarkLightNodeSupport darkLightChild in ChildrenNodes)
            {
                darkLightChild.KillChildren(instantly);
            }

            if (FatherNode != null && !FatherNode.Equals(null) && FatherNode.Alive)
            {
                FatherNode.RemoveChild(this);
            }
        }

        private void RemoveChild(DarkLightNodeSupport child)
        {
            ChildrenNodes.Remove(child);
        }
    }
}
