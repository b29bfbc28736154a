/*
 * Lets a dead character linger for a fixed delay, then sinks its bone root downward each physics
 * step and destroys the object once it has sunk far enough. Start sets the deadline and destroys
 * any weapon held through WeaponIK. FixedUpdate records the start position when the wait ends and
 * then drives MoveUnitDown.
 */
using UnityEngine;

public class CharacterCleanup : MonoBehaviour {
	private static float waitingTime = 4;
	private static float sinkingSpeed = 0.02f;
	private static float sinkingTarget = 8;

	private bool waiting = true;
	private float timer = 0;

	private bool removing = false;

	private float colliderHeight = 1f;
	private float sinkingDistance = 0;
	private Vector3 originalPosition;

	internal Transform boneRoot;

	void Start () {
		
		if (this == null || boneRoot == null) return;

		timer = Time.timeSinceLevelLoad + waitingTime;

		WeaponIK weaponiK = GetComponent<WeaponIK>();
		if (weaponiK != null)
			Destroy(weaponiK.weapon.gameObject);

	}

	void FixedUpdate () {

		if (this == null || boneRoot == null) return;
		
		if (waiting) {
			if (timer < Time.timeSinceLevelLoad) {
				waiting = false;
				originalPosition = boneRoot.position;
			}
		} else {
			MoveUnitDown();
		}
		
	}
    
	/// <summary>
	/// With the fixed values, sinking 0.02 per physics step passes the target of 8 after roughly
	/// 400 steps, measured from the position captured when waiting ended.
	/// </summary>
	protected void MoveUnitDown () {
		if (boneRoot != null) {
			sinkingDistance += sinkingSpeed;
			boneRoot.position = originalPosition + Vector3.down * sinkingDistance;
			if (sinkingDistance > sinkingTarget) {
				RemoveUnit();
			}
		}
	}
	
	protected void RemoveUnit () {
		// The flag ensures Destroy is requested only once, even if this runs again before the
		// object is gone.
		if (removing) return;
		removing = true;
		if (gameObject != null) Destroy(gameObject);
	}

}
