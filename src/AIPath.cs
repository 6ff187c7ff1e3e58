/*
 * Holds an ordered list of path nodes for AI movement and answers nearest-node queries with a
 * linear distance scan. The two lookup methods run the same scan, one returning the node and the
 * other its index. Both read Nodes[0] before looping, so the list must not be empty. OnDrawGizmos
 * walks the nodes in list order, carrying the previous position from one node to the next. For
 * each node it draws the type icons, a coloured sphere, the segment from the previous node, any
 * Link line and a head-direction marker.
 */
using System.Collections.Generic;
using SubjectNerd.Utilities;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    [RequireComponent(typeof(Collider2D))]
    public class AIPath : MonoBehaviour
    { 
        [Tooltip("If true, this path is taken only by the character that can fly. If false, this path is taken " +
                 "onlly by the character that can walk.")]
        public bool AirPath;
        /// <summary>
        /// In this class LoopingPath only changes the gizmo: it seeds the previous position with
        /// the last node, so a segment closes the loop back to the first node.
        /// </summary>
        public bool LoopingPath;
        /// <summary>
        /// Reorderable comes from the SubjectNerd utilities and lets the list be reordered in the
        /// inspector; list order is the order the gizmo connects nodes in.
        /// </summary>
        [Reorderable]
        public List<AIPathNode> Nodes;

        #region Gets

        /// <summary>
        /// Returns the node whose NodeTransform lies closest to position. Node 0 seeds the search,
        /// and the strict &lt; keeps the earliest node on ties; an empty Nodes list makes Nodes[0]
        /// throw.
        /// </summary>
        public AIPathNode GetNearestNode(Vector3 position)
        {
            AIPathNode nearestNode;
            nearestNode = Nodes[0];
            float distanceToNearestNode = Vector3.Distance(Nodes[0].NodeTransform.position, position);

            //For everye node, if the distance to nearestNode is greater than the distance to his, then this is the new nearestNode.
            foreach (AIPathNode node in Nodes)
            {
                float distance = Vector3.Distance(node.NodeTransform.position, position);

                if (distance < distanceToNearestNode)
                {
                    nearestNode = node;
                    distanceToNearestNode = distance;
                }
            }

            return nearestNode;
        }

        /// <summary>
        /// Same scan as GetNearestNode but returns the index, and the loop starts at 1 because
        /// index 0 is the seed. Example: with nodes at x 0, 3 and 3 and position x 3, the distances
        /// are 3, 0 and 0, so it returns 1, because the second 0 is not strictly smaller.
        /// </summary>
        public int GetNearestNodeIndex(Vector3 position)
        {
            int nearestNode;
            nearestNode = 0;
            float distanceToNearestNode = Vector3.Distance(Nodes[0].NodeTransform.position, position);

            for (int i = 1; i < Nodes.Count; i++)
            {
                float distance = Vector3.Distance(Nodes[i].NodeTransform.position, position);
                if (distance < distanceToNearestNode)
                {
                    nearestNode = i;
                    distanceToNearestNode = distance;
                }
            }

            return nearestNode;
        }

        #endregion Gets

        void OnDrawGizmos()
        {
            // The zero vector stands for "no previous node": the segment to the current node is
            // drawn only while lastPosition differs from Vector3.zero.
            Vector3 lastPosition = Vector3.zero;
            // With LoopingPath the last node acts as the first node's predecessor, so the first
            // pass draws the closing segment.
            if (LoopingPath) lastPosition = Nodes[Nodes.Count - 1].NodeTransform.position;

            foreach (AIPathNode node in Nodes)
            {
                // Centres the row of icons over the node, using integer division before negation
                // and adding 0.5 for even counts. Example: 3 types give offsets -1, 0 and 1; 4
                // types give -1.5, -0.5, 0.5 and 1.5.
                float i = - (node.NodeTypes.Count / 2);
                if (node.NodeTypes.Count % 2 == 0) i += 0.5f;
                for (int j = 0; j < node.NodeTypes.Count; j++)
                {
                    // Each matching type draws its named icon one unit above the node. Types with
                    // no icon here, such as Basic, still advance the offset and leave a gap in the
                    // row.
                    if (node.NodeTypes[j] == AIPathNodeType.NodeType.Interact)
                    {
                        Gizmos.DrawIcon(new Vector2(node.NodeTransform.position.x + i, node.NodeTransform.position.y + 1), "InteractNode");
                    }
                    if (node.NodeTypes[j] == AIPathNodeType.NodeType.Wait)
                    {
                        Gizmos.DrawIcon(new Vector2(node.NodeTransform.position.x + i, node.NodeTransform.position.y + 1), "WaitingNode");
                    }
                    if (node.NodeTypes[j] == AIPathNodeType.NodeType.Link)
                    {
                        Gizmos.DrawIcon(new Vector2(node.NodeTransform.position.x + i, node.NodeTransform.position.y + 1), "LinkNode");
                    }
                    if (node.NodeTypes[j] == AIPathNodeType.NodeType.Search)
                    {
                        Gizmos.DrawIcon(new Vector2(node.NodeTransform.position.x + i, node.NodeTransform.position.y + 1), "SearchingNode");
                    }

                    i++;
                }

                // NodeTypes[0] is read, so every node needs at least one type. A node whose first
                // type is Basic gets the paler colour; any other first type gets full blue for air
                // paths or full red for ground paths.
                if (node.NodeTypes[0].Equals(AIPathNodeType.NodeType.Basic))
                {
                    if (AirPath) Gizmos.color = new Color(0.4f, 0.4f, .9f);
                    else Gizmos.color = new Color(.9f, .4f, .4f);
                }
                else
                {
                    if (AirPath) Gizmos.color = Color.blue;
                    else Gizmos.color = Color.red;
                }

                //Node.
                Gizmos.DrawSphere(node.NodeTransform.position, .3f);

                //Lines.
                if (!lastPosition.Equals(Vector3.zero))
                {
                    if (AirPath)
                    {
                        Gizmos.color = Color.white;
                    }
                    else
                    {
                        Gizmos.color = Color.gray;
                    }
                    Gizmos.DrawLine(lastPosition, node.NodeTransform.position);
                }

                // A Link node draws a blue line to the node at IndexNode in DestinationPath, so
                // both DestinationPath and IndexNode must be set on Link nodes.
                if (node.NodeTypes.Contains(AIPathNodeType.NodeType.Link))
                {
                    Gizmos.color = Color.blue;
                    Gizmos.DrawLine(node.NodeTransform.position, node.DestinationPath.Nodes[node.IndexNode].NodeTransform.position);
                }

                //Head position indicators.
                if (node.Direction == AIPathNodeType.Direction.Straight)
                {
                    // The bar is 0.8 units wide and sits 0.25 above the node. With Straight, the
                    // arrowhead goes on the left end when the previous position lies to the left
                    // of this node, and on the right end otherwise; for the first node of a
                    // non-looping path the previous x is 0.
                    Gizmos.color = Color.white;
                    Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x - 0.4f, node.NodeTransform.position.y + 0.25f),
                        new Vector2(node.NodeTransform.position.x + 0.4f, node.NodeTransform.position.y + 0.25f));

                    if (lastPosition.x < node.NodeTransform.position.x)
                    {
                        Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x - 0.25f, node.NodeTransform.position.y + 0.13f),
                        new Vector2(node.NodeTransform.position.x - 0.4f, node.NodeTransform.position.y + 0.25f));
                        Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x - 0.25f, node.NodeTransform.position.y + 0.37f),
                        new Vector2(node.NodeTransform.position.x - 0.4f, node.NodeTransform.position.y + 0.25f));
                    }
                    else
                    {
                        Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x + 0.25f, node.NodeTransform.position.y + 0.13f),
                        new Vector2(node.NodeTransform.position.x + 0.4f, node.NodeTransform.position.y + 0.25f));
                        Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x + 0.25f, node.NodeTransform.position.y + 0.37f),
                        new Vector2(node.NodeTransform.position.x + 0.4f, node.NodeTransform.position.y + 0.25f));
                    }

                }
                else if (node.Direction == AIPathNodeType.Direction.Inverse)
                {
                    // Inverse mirrors Straight: the arrowhead goes on the right end when the
                    // previous position lies to the left of this node.
                    Gizmos.color = Color.white;
                    Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x - 0.4f, node.NodeTransform.position.y + 0.25f),
                        new Vector2(node.NodeTransform.position.x + 0.4f, node.NodeTransform.position.y + 0.25f));

                    if (lastPosition.x < node.NodeTransform.position.x)
                    {
                        Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x + 0.25f, node.NodeTransform.position.y + 0.13f),
                        new Vector2(node.NodeTransform.position.x + 0.4f, node.NodeTransform.position.y + 0.25f));
                        Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x + 0.25f, node.NodeTransform.position.y + 0.37f),
                        new Vector2(node.NodeTransform.position.x + 0.4f, node.NodeTransform.position.y + 0.25f));
                    }
                    else
                    {
                        Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x - 0.25f, node.NodeTransform.position.y + 0.13f),
                        new Vector2(node.NodeTransform.position.x - 0.4f, node.NodeTransform.position.y + 0.25f));
                        Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x - 0.25f, node.NodeTransform.position.y + 0.37f),
                        new Vector2(node.NodeTransform.position.x - 0.4f, node.NodeTransform.position.y + 0.25f));
                    }
                }
                else
                {
                    // Any other direction draws arrowheads on both ends of the bar.
                    Gizmos.color = Color.white;
                    Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x - 0.4f, node.NodeTransform.position.y + 0.25f),
                        new Vector2(node.NodeTransform.position.x + 0.4f, node.NodeTransform.position.y + 0.25f));
                    Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x + 0.25f, node.NodeTransform.position.y + 0.13f),
                        new Vector2(node.NodeTransform.position.x + 0.4f, node.NodeTransform.position.y + 0.25f));
                    Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x + 0.25f, node.NodeTransform.position.y + 0.37f),
                        new Vector2(node.NodeTransform.position.x + 0.4f, node.NodeTransform.position.y + 0.25f));
                    Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x - 0.25f, node.NodeTransform.position.y + 0.13f),
                        new Vector2(node.NodeTransform.position.x - 0.4f, node.NodeTransform.position.y + 0.25f));
                    Gizmos.DrawLine(new Vector2(node.NodeTransform.position.x - 0.25f, node.NodeTransform.position.y + 0.37f),
                        new Vector2(node.NodeTransform.position.x - 0.4f, node.NodeTransform.position.y + 0.25f));
                }

                // This position becomes the predecessor for the next node's segment and arrowhead
                // side.
                lastPosition = node.NodeTransform.position;
            }
        }
    }
}
