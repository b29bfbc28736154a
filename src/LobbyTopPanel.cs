using UnityEngine;

/// <summary>
/// Placeholder lobby panel; Start and Update are empty and do nothing.
/// </summary>
public class LobbyTopPanel : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

}
