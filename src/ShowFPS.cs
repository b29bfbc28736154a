/*
 * Draws the frame rate, plus the network round-trip time when a client exists, as a shadowed label
 * in the top right corner. The FPS figure is recomputed about once a second from rendered frames
 * over stopwatch time and redrawn on every GUI pass in between.
 */
using UnityEngine;

using UnityEngine.Networking;



using System.Diagnostics;


public class ShowFPS : MonoBehaviour
{

    private float lastUpdateFrame;

    private System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

    private int currentFPS;

    private System.Text.StringBuilder sb = new System.Text.StringBuilder(32, 32);

    internal void OnGUI()
    {
		const float screenWidth = 562.5f;
		const float screenHeight = 1000.5f;
        // Scales the GUI matrix so drawing coordinates use a 562.5 by 1000.5 layout stretched over
        // the real screen, keeping the label's size relative to the screen.
        var widthRatio = Screen.width / screenWidth;
        var heightRatio = Screen.height / screenHeight;
        
        Vector3 scale = new Vector3( widthRatio, heightRatio, 1.0f );
		GUI.matrix = Matrix4x4.TRS (Vector3.zero, Quaternion.identity, scale);
		

        // calculating FPS

        if (watch.ElapsedMilliseconds > 1000)
        {

            // Elapsed seconds with their fraction, so 1999 ms counts as 1.999.
            float watchFrameElapsedSec = watch.ElapsedMilliseconds / 1000f;

            var renderedFrames = (Time.renderedFrameCount - lastUpdateFrame);

            if (watchFrameElapsedSec > 0)
            {
                // For example 62 frames over 1.033 seconds rounds to 60.
                currentFPS = Mathf.RoundToInt(renderedFrames / watchFrameElapsedSec);
            }
            else
            {

                // Unreachable while the outer check requires more than 1000 ms, since the quotient
                // is then more than 1.
                currentFPS = 9999;

            }

            watch.Reset();

            watch.Start();

            lastUpdateFrame = Time.renderedFrameCount;

        }

        

        // draw text

        sb.Length = 0;
		sb.Append ("FPS: ");
        sb.AppendNumber(currentFPS);
		if (NetworkManager.singleton != null && NetworkManager.singleton.client != null) {
			sb.Append ("\nPing: ");
			sb.AppendNumber (NetworkManager.singleton.client.GetRTT ());
		}
        var text = sb.ToString();


        Vector2 size = GUI.skin.label.CalcSize(new GUIContent(text));
        size.x += 10.0f;

		// The black copy sits one unit right of and below the white one and is drawn first so the
		// white text paints over it; the extra 10 widens the box beyond the measured text.
		Rect shadowPosition = new Rect(screenWidth - size.x, 1.0f, size.x, size.y);
        Rect normalPosition = new Rect(screenWidth - 1.0f - size.x, 0.0f, size.x, size.y);


        GUI.contentColor = Color.black;
		GUI.Label (shadowPosition, text);
        GUI.contentColor = Color.white;
		GUI.Label (normalPosition, text);
    }

}
