using UnityEngine;

/// <summary>
/// Holds the weapon on its mount bone while the IK is active, so it turns with its owner.
/// </summary>
public class WeaponIK : MonoBehaviour
{
    public Weapon weapon;
    public bool ikActive;

    void LateUpdate()
    {
        if (!ikActive || !weapon || !weapon.targetBone)
            return;

        weapon.cachedTransform.position = weapon.targetBone.position;
        weapon.cachedTransform.rotation = weapon.targetBone.rotation;
    }
}
