// Stand-in for the HockeyApp Unity plug-in scripts: they keep the ids set on them.
using UnityEngine;

public class HockeyAppAndroid : MonoBehaviour
{
    public string appID;
    public string packageID;
    public string secret;
}

public class HockeyAppIOS : MonoBehaviour
{
}
