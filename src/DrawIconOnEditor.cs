/*
 * Draws the IconName gizmo icon, unscaled, at the object's position shifted by Offset.
 */
using UnityEngine;

namespace SelveRa.EvbeLia {
public class DrawIconOnEditor : MonoBehaviour {
    public Vector2 Offset = Vector2.zero;

    public string IconName;
    void OnDrawGizmos() {
        Gizmos.DrawIcon(transform.position + (Vector3)Offset, IconName, false);    
    }
}
}
