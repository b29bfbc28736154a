using UnityEngine;



/// <summary>
/// Configures the build. Right now it sets up references to external services based on the build config.
/// </summary>
public class BuildConfig : MonoBehaviour
{
	public HockeyAppAndroid hockeyAndroidScript;
	public HockeyAppIOS hockeyiOSScript;
	public DeltaDNAConfig deltaDnaScript;

	void Awake ()
	{

		if ( hockeyAndroidScript != null )
		{
			Debug.Log ( "Version: RELEASE" );
			// Package ID comes from the application's bundle identifier at runtime.
			hockeyAndroidScript.packageID = Application.bundleIdentifier;
			hockeyAndroidScript.secret = string.Empty;
			hockeyAndroidScript.appID = "YOUR_HOCKEYAPP_APP_ID";
		}

		// Set whether or not the Android HockeyApp script is assigned.
		if ( deltaDnaScript != null )
			deltaDnaScript.ApiKey = "YOUR_DELTADNA_API_KEY";
	}
}
