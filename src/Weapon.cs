using UnityEngine;
using CharacterModule;
using WeaponModule;

/// <summary>
/// A gun mounted on a character or a building. Its WeaponStat gives the damage of a shot, the shots
/// in a burst, the seconds between bursts and the range; each burst hits the owner's ShootAI target
/// with the damage GameConfig.GetDamage gives for the two unit types.
/// </summary>
public class Weapon : NGBehaviour
{
    public string weaponName;
    public Transform leftHandPoint;
    public NGNetworkBehaviour owner;
    public WeaponStat stats;
    public Transform targetBone;

    float nextShotTime;

    public void Shoot()
    {
        if (!stats || !owner || Time.time < nextShotTime)
            return;

        ShootAI shootAI = owner.GetComponent<ShootAI>();
        IHealth target = shootAI ? shootAI.currentTarget as IHealth : null;
        if (target == null || !target.isAlive)
            return;

        nextShotTime = Time.time + stats.fire_interval;
        if (WeaponManager.instance)
            WeaponManager.instance.ShowMuzzleFlash(cachedTransform.position, cachedTransform.rotation, Vector3.zero, 0);
        target.TakeDamage(GetDamage(shootAI.currentTarget));
    }

    /// <summary>
    /// Damage of one burst against the target; buildings have no unit type, so they stay neutral.
    /// </summary>
    internal float GetDamage(NGNetworkBehaviour target)
    {
        return GameConfig.GetDamage(stats.damage * stats.burst_amount, TypeOf(owner), TypeOf(target));
    }

    static CharacterManager.CharacterTypes TypeOf(NGNetworkBehaviour unit)
    {
        Character c = unit as Character;
        return c ? c.characterType : CharacterManager.CharacterTypes.NONE;
    }
}
