// Stand-in for the on-screen DebugConsole script: its messages go to the Unity console.
using UnityEngine;

public class DebugConsole : MonoBehaviour
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }
}
