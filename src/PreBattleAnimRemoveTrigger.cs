/*
 * Hides its own object and tells the match manager to stop the pre-battle animation.
 */
using UnityEngine;

public class PreBattleAnimRemoveTrigger : MonoBehaviour {

    public void DisableGameObject()
    {
        if(gameObject != null)
            NGUITools.SetActive(gameObject, false);

        if (MatchManager.instance)
            MatchManager.instance.StopPrebattleAnim();
    }
}
