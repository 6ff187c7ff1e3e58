/*
 * Marker on a virtual camera that parallax elements look up; its flag gates their edit-mode
 * movement.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class ParallaxCamera : MonoBehaviour
    {
        public bool MoveParallax = true;
    }
}
