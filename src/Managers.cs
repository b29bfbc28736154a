using UnityEngine;

/// <summary> Game object kept as a single instance; any duplicate is destroyed immediately.</summary>
public class Managers : MonoBehaviour
{
	public static Managers instance;

	void Awake()
	{
		if ( instance != null )
		{
			DestroyImmediate( gameObject );
			return;
		}

		instance = this;
	}

	void OnDestroy()
	{
		// Only the kept instance clears the static reference, so a destroyed duplicate leaves it
		// in place.
		if ( instance == this )
			instance = null;
	}
}
