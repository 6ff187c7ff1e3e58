/*
 * Holds an ordered node list and a looping flag that describe a platform route, answers
 * nearest-node queries, and draws the route in the editor. On Start it turns each node's next-node
 * and previous-node transforms to face their neighbours, hiding the outward ones at the ends of an
 * open path. MovingPlatform reads Nodes and LoopingPath to walk the route.
 */
using System.Collections.Generic;
using SubjectNerd.Utilities;
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class MovingPlatformPath : MonoBehaviour
    {
        /// <summary>
        /// When true, the last node links back to the first; when false, platforms reverse at
        /// either end.
        /// </summary>
        public bool LoopingPath;
        [Reorderable]
        public List<MovingPlatformPathNode> Nodes;

        // The platform nodes are correctly oriented.
        private void Start()
        {
            // The orientation is computed once, so nodes moved afterwards keep their start-time
            // angles.
            SetPathNodes();
        }

        // Get the nearest node from the platform position.
        public MovingPlatformPathNode GetNearestNode(Vector3 position)
        {
            // Needs at least one node. The strict comparison keeps the earliest node when two are
            // equally near.
            MovingPlatformPathNode nearestNode = Nodes[0];
            float distance = Vector3.Distance(Nodes[0].transform.position, position);
            foreach (MovingPlatformPathNode node in Nodes)
            {
                float nodeDistance = Vector3.Distance(node.transform.position, position);
                if (nodeDistance < distance)
                {
                    nearestNode = node;
                    distance = nodeDistance;
                }
            }
            return nearestNode;
        }

        public int GetNearestNodeIndex(Vector3 position)
        {
            // Same search as GetNearestNode, but it returns the index, counted by hand alongside
            // foreach; ties also keep the lowest index.
            int nearestNode = 0;
            float distance = Vector3.Distance(Nodes[0].transform.position, position);
            int i = 0;
            foreach (MovingPlatformPathNode node in Nodes)
            {
                float nodeDistance = Vector3.Distance(node.transform.position, position);
                if (nodeDistance < distance)
                {
                    nearestNode = i;
                    distance = nodeDistance;
                }
                i++;
            }
            return nearestNode;
        }

        // Show the path of the platform.
        private void OnDrawGizmos()
        {
            // For a looping path the walk starts at the last node, so the closing segment back to
            // node 0 is drawn. An open path starts at zero, which the check below treats as no
            // previous node, so the first node gets no incoming line.
            Vector3 lastPosition = Vector3.zero;

            if (LoopingPath)
            {
                lastPosition = Nodes[Nodes.Count - 1].transform.position;
            }

            foreach (MovingPlatformPathNode node in Nodes)
            {
                // Stop nodes are drawn cyan and other nodes magenta.
                if (node.Stop) { Gizmos.color = Color.cyan; } else { Gizmos.color = Color.magenta; }
                Gizmos.DrawSphere(node.transform.position, .3f);
                Gizmos.color = Color.white;

                if (!lastPosition.Equals(Vector3.zero))
                {
                    Gizmos.color = Color.gray;
                    Gizmos.DrawLine(lastPosition, node.transform.position);
                }

                lastPosition = node.transform.position;
            }
        }

        // Rotate the platform nodes particles to the direction of the platform path.
        private void SetPathNodes()
        {
            // Each angle is the acos of the x difference over the distance, in [0°, 180°], negated
            // when the node is above its neighbour. From (0,0) to (0,2) the angle is acos(0) =
            // 90°; to (0,-2) it is -90°. The first node reads Nodes[i + 1], so the path needs at
            // least two nodes.
            float angle;
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (i == 0)
                {
                    // An open path has no node before the first, so the first node's previous-node
                    // effect is hidden.
                    if (LoopingPath)
                    {
                        angle = Mathf.Acos((Nodes[Nodes.Count - 1].transform.position.x - Nodes[i].transform.position.x)
                        / Vector3.Distance(Nodes[i].transform.position, Nodes[Nodes.Count - 1].transform.position));
                        if (Nodes[i].transform.position.y > Nodes[Nodes.Count - 1].transform.position.y) { angle *= -1; }
                        Nodes[i].PreviousNodeTransform.transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, new Vector3(0f, 0f, 1f));
                    }
                    else
                    {
                        Nodes[i].PreviousNodeTransform.gameObject.SetActive(false);
                    }

                    angle = Mathf.Acos((Nodes[i + 1].transform.position.x - Nodes[i].transform.position.x)
                        / Vector3.Distance(Nodes[i].transform.position, Nodes[i + 1].transform.position));
                    if (Nodes[i].transform.position.y > Nodes[i + 1].transform.position.y) { angle *= -1; }
                    Nodes[i].NextNodeTransform.transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, new Vector3(0f, 0f, 1f));
                }
                else if (i == Nodes.Count - 1)
                {
                    // The last node of an open path hides its next-node effect; on a looping path
                    // that effect points at node 0.
                    if (LoopingPath)
                    {
                        angle = Mathf.Acos((Nodes[0].transform.position.x - Nodes[i].transform.position.x)
                        / Vector3.Distance(Nodes[i].transform.position, Nodes[0].transform.position));
                        if (Nodes[i].transform.position.y > Nodes[0].transform.position.y) { angle *= -1; }
                        Nodes[i].NextNodeTransform.transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, new Vector3(0f, 0f, 1f));
                    }
                    else
                    {
                        Nodes[i].NextNodeTransform.gameObject.SetActive(false);
                    }

                    angle = Mathf.Acos((Nodes[i - 1].transform.position.x - Nodes[i].transform.position.x)
                    / Vector3.Distance(Nodes[i].transform.position, Nodes[i - 1].transform.position));
                    if (Nodes[i].transform.position.y > Nodes[i - 1].transform.position.y) { angle *= -1; }
                    Nodes[i].PreviousNodeTransform.transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, new Vector3(0f, 0f, 1f));
                }
                else
                {
                    angle = Mathf.Acos((Nodes[i + 1].transform.position.x - Nodes[i].transform.position.x)
                        / Vector3.Distance(Nodes[i].transform.position, Nodes[i + 1].transform.position));
                    if (Nodes[i].transform.position.y > Nodes[i + 1].transform.position.y) { angle *= -1; }
                    Nodes[i].NextNodeTransform.transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, new Vector3(0f, 0f, 1f));

                    angle = Mathf.Acos((Nodes[i - 1].transform.position.x - Nodes[i].transform.position.x)
                    / Vector3.Distance(Nodes[i].transform.position, Nodes[i - 1].transform.position));
                    if (Nodes[i].transform.position.y > Nodes[i - 1].transform.position.y) { angle *= -1; }
                    Nodes[i].PreviousNodeTransform.transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, new Vector3(0f, 0f, 1f));
                }
            }
        }
    }
}
