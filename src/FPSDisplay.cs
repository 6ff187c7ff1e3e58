/*
 * Shows the frame time in milliseconds and the frames per second in the screen's top-left corner.
 * It uses a smoothed, unscaled delta time.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public class FPSDisplay : MonoBehaviour
    {
        float deltaTime = 0.0f;

        void Update()
        {
            // Moves the average 10% toward each new frame's delta, a moving average that damps
            // single-frame spikes.
            deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        }

        void OnGUI()
        {
            int w = Screen.width, h = Screen.height;

            GUIStyle style = new GUIStyle();

            // Label height and font size are 2% of the screen height, computed with integers: 1080
            // * 2 / 100 = 21 px.
            Rect rect = new Rect(0, 0, w, h * 2 / 100);
            style.alignment = TextAnchor.UpperLeft;
            style.fontSize = h * 2 / 100;
            style.normal.textColor = new Color(1, 1, 1, 1);
            float msec = deltaTime * 1000.0f;
            float fps = 1.0f / deltaTime;
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
            GUI.Label(rect, text, style);
        }
    }
}
