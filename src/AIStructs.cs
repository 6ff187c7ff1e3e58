/*
 * Holds the serializable data of an AI path node: its transform, a list of node types, and fields
 * grouped under inspector headers for the Wait, Link and Search types and for a wait direction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [System.Serializable]
    public struct AIPathNode
    {
        public Transform NodeTransform;
        /// <summary>
        /// Because this is a list, one node can have several types at once, for example Wait and
        /// Search.
        /// </summary>
        public List<AIPathNodeType.NodeType> NodeTypes;
        [Header("Wait type")]
        public float WaitingTime;
        [Header("Link type")]
        public AIPath DestinationPath;
        public int IndexNode;
        [Header("Search type")]
        public bool Right;
        public bool Left;
        public bool Top;
        public bool Down;
        [Header("Wait direction")]
        public bool WaitLeft;
        public bool WaitRight;
        [Space]
        public AIPathNodeType.Direction Direction;
    }

    public static class AIPathNodeType
    {
        public enum NodeType
        {
            Basic,
            Wait,
            Interact,
            Link,
            Search,
        }
        public enum Direction
        {
            Both,
            Straight,
            Inverse
        }
    }
}
