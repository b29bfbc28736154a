/*
 * Draws straight lines with Unity's immediate-mode GUI and adds a keyboard control for starting
 * and stopping networking. Every DrawLine overload ends in the Vector2 version, which stretches
 * and rotates a 1 by 1 white texture, so callers must be inside an OnGUI pass. NetworkManagerHUD2
 * reads keys each frame and drives the NetworkManager on the same object.
 */
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Networking;

public class Drawing  
{

    private static Texture2D lineTex;
    public static Texture2D LineTex
    {
        get {
            // Created lazily and created again if the texture has been destroyed, since a
            // destroyed Unity object tests false.
            if(!lineTex)
            {
                lineTex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                lineTex.SetPixel(0, 0, Color.white);
                lineTex.Apply();
            }
            return lineTex;
        }
    }

    public static void DrawLine(Camera cam, Vector3 pointA, Vector3 pointB)
    {
        // Overloads without colour or width use GUI.contentColor and a width of 1.
        DrawLine(cam, pointA, pointB, GUI.contentColor, 1);
    }
    public static void DrawLine(Camera cam, Vector3 pointA, Vector3 pointB, Color color)
    {
        DrawLine(cam, pointA, pointB, color, 1);
    }
    public static void DrawLine(Camera cam,Vector3 pointA, Vector3 pointB, float width)
    {
        DrawLine(cam, pointA, pointB, GUI.contentColor, width);
    }
    public static void DrawLine(Camera cam,Vector3 pointA, Vector3 pointB, Color color, float width)
    {
        Vector3 ptA = cam.WorldToScreenPoint(pointA);
        Vector3 ptB = cam.WorldToScreenPoint(pointB);

        // Screen points have y growing upward from the bottom while GUI coordinates grow down from
        // the top, so y is flipped before drawing.
        ptA.y = Screen.height - ptA.y;
        ptB.y = Screen.height - ptB.y;

        DrawLine(new Vector2(ptA.x, ptA.y), new Vector2(ptB.x, ptB.y), color, width);
    }

    public static void DrawLine(Rect rect)
    {
        DrawLine(rect, GUI.contentColor, 1);
    }
    public static void DrawLine(Rect rect, Color color)
    {
        DrawLine(rect, color, 1);
    }
    public static void DrawLine(Rect rect, float width)
    {
        DrawLine(rect, GUI.contentColor, width);
    }
    public static void DrawLine(Rect rect,Color color, float width)
    {
        // Draws the diagonal from the rectangle's top-left corner to its opposite corner.
        DrawLine(new Vector2(rect.x, rect.y), new Vector2(rect.x + rect.width, rect.y + rect.height), color, width);
    }

    public static void DrawLine(Vector2 pointA, Vector2 pointB)
    {
        DrawLine(pointA, pointB, GUI.contentColor, 1);
    }
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color)
    {
        DrawLine(pointA, pointB, color, 1);
    }
    public static void DrawLine(Vector2 pointA, Vector2 pointB, float width)
    {
        DrawLine(pointA, pointB, GUI.contentColor, width);
    }
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width)
    {
        // Coordinates are truncated to whole numbers before the angle and length are computed.
        pointA.x = (int)pointA.x;
        pointA.y = (int)pointA.y;
        pointB.x = (int)pointB.x;
        pointB.y = (int)pointB.y;

        Color savedColor = GUI.color;
        GUI.color = color;

        Matrix4x4 savedMatrix = GUI.matrix;
        // For A at (0,0) and B at (10,10) the angle is 45 degrees and the length about 14.14, so a
        // 14.14 by width strip is drawn and turned around A.
        float angle = Mathf.Atan2(pointB.y - pointA.y, pointB.x - pointA.x) * 180f / Mathf.PI;
        float length = (pointA - pointB).magnitude;

        GUIUtility.RotateAroundPivot(angle, pointA);
        GUI.DrawTexture(new Rect(pointA.x, pointA.y, length, width), LineTex);

        // Restores the matrix and tint so later GUI calls are not rotated or coloured by this
        // line.
        GUI.matrix = savedMatrix;
        GUI.color = savedColor;
    }
}

namespace UnityEngine.Networking
{
    [AddComponentMenu("Network/NetworkManagerHUD2")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class NetworkManagerHUD2 : MonoBehaviour
    {
        public NetworkManager manager;
        [SerializeField] public int offsetX;
        [SerializeField] public int offsetY;
        [SerializeField] public bool showGUI = true;

        bool showServer;

        void Awake()
        {
            // Replaces any NetworkManager assigned in the inspector with the one on this object.
            manager = GetComponent<NetworkManager>();
        }

        void Update()
        {
            if (!showGUI)
                return;

            // S, H and C act only while nothing is running and no matchmaker is set; X stops
            // networking only in host mode, when server and client are both active.
            if (!NetworkClient.active && !NetworkServer.active && manager.matchMaker == null)
            {
                if (Input.GetKeyDown(KeyCode.S))
                {
                    manager.StartServer();
                }
                if (Input.GetKeyDown(KeyCode.H))
                {
                    manager.StartHost();
                }
                if (Input.GetKeyDown(KeyCode.C))
                {
                    manager.StartClient();
                }
            }
            if (NetworkServer.active && NetworkClient.active)
            {
                if (Input.GetKeyDown(KeyCode.X))
                {
                    manager.StopHost();
                }
            }
        }
    }
};
