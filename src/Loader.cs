/*
 * Bootstrap singleton that holds shared tuning values such as speeds, highlight curves and colors,
 * and energy timing. It sets up process-wide state in Awake and then loads the Lobby scene in
 * Start. Only the first instance survives; later ones destroy themselves before touching any
 * state, and OnDestroy clears the static reference only when it points at this object.
 */
using UnityEngine;

using UnityEngine.SceneManagement;
using UnityEngine.CrashLog;

public class Loader : MonoBehaviour
{
    public static Loader instance = null;
    
    public bool linearSpaceGamma = false;

    [Tooltip("Squad rotation speed factor curve. 1.0 = forward 0.0 = left/right -1.0 = backward")]
    public AnimationCurve squadRotationCurve = null;
    public float maxSpeed = 5.0f;
    public float dragSpeedMultiplier = 4.0f;
    public float characterRotationSpeed = 5.0f;
    public AnimationCurve characterHighlightCurve = null;
    public Color characterHighlightColorDamage = Color.red;
    public Color characterHighlightColorHeal = Color.green;
    [Tooltip("How long it takes for energy to accumulate from 0.0 to 1.0 in seconds")]
    public float energyAccumulationTime = 15.0f;

    public static string _TenjinAPIKey = "YOUR_TENJIN_API_KEY";

    internal void Awake()
    {

        if (instance != null)
        {
            DestroyImmediate(gameObject);
            // Returning here keeps a duplicate from rerunning the setup below on an object that is
            // already destroyed.
            return;
        }

		Debug.SetupExceptionHandling ();

        if (characterHighlightCurve == null)
        {
            // The default highlight curve maps 0 to 0 and 1 to 1 in a straight line.
            characterHighlightCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
        }

        if (squadRotationCurve == null)
        {
            // The default is flat at 1 across the whole -1 to 1 range, so moving direction gives
            // no speed penalty.
            squadRotationCurve = AnimationCurve.Linear(-1.0f, 1.0f, 1.0f, 1.0f);
        }

        instance = this;

        CrashReporting.Init("YOUR_CRASH_REPORTING_PROJECT_ID");
        if (linearSpaceGamma)
        {
            Shader.EnableKeyword("LINEAR_ON");
        }
        else {
            Shader.DisableKeyword("LINEAR_ON");
        }

        Application.targetFrameRate = 60;

        if (Camera.main)
        {
            // An event mask of 0 makes the camera send mouse events to no layer; the UI camera
            // below gets the same mask.
            Camera.main.eventMask = 0;
        }
        UICamera uiCam = FindObjectOfType<UICamera>();
        if (uiCam)
        {
            uiCam.cachedCamera.eventMask = 0;
        }
	}

    void Start()
    {
        Tenjin.getInstance (_TenjinAPIKey).Connect ();
        SceneManager.LoadScene("Lobby");
    }

    internal void OnDestroy() {
        if (instance == this)
            instance = null;
    }

    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus == true)  // if application paused 
        {
        }
        else
        {
            // application unpaused
            Tenjin.getInstance (_TenjinAPIKey).Connect ();
        }
    }
}
