/*
 * Fills the character field from the sibling Character component when it is unset.
 */
using UnityEngine;

public class CharacterAI : NGNetworkBehaviour 
{
	internal Character character;

	internal void Awake ()
	{
		if (!character)
			character = GetComponent<Character>();
	}

}
