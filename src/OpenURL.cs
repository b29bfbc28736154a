/*
 * Opens the configured address in the system browser when clicked.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour {

	public string URL = "http://crosspromo.example";

	void OnClick()
	{
		Application.OpenURL(URL);
	}
}
