/*
 * Hides its own GameObject through NGUI when DisableGameObject is called.
 */
using UnityEngine;

public class BattleSupplyDoubledAnimRemoveTrigger : MonoBehaviour {
	public void DisableGameObject() {
		if (this.gameObject != null && this.gameObject != null) {
			NGUITools.SetActive(gameObject, false);
		}
	}
}
