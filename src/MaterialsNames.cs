/*
 * Resolves shader property names to integer IDs once, when the class is first used, so material
 * calls can pass ints instead of hashing the name strings each time.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class MaterialsNames
    {
        public static int LASERBEAM_SCROLL_SPEED = Shader.PropertyToID("_scrollSpeed");
        public static int LASERBEAM_SCROLL_DIRECTION = Shader.PropertyToID("_scrollDirection");

        public static int DISSOLVE_DISSOLVE_AMOUNT = Shader.PropertyToID("_DissolveAmount");

        public static int DISSOLVE_MAIN_TEXTURE = Shader.PropertyToID("_MainTex");
        public static int DISSOLVE_EDGE_WIDTH = Shader.PropertyToID("_EdgeWidth");
    }
}
