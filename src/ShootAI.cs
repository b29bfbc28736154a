/*
 * Every frame, rescans all registered IHealth instances for the nearest living enemy within weapon
 * range, measured in 2D. When allowed, it fires through Character.Shoot or Building.Shoot. For
 * characters, UpdateCover manages one claimed CoverPoint slot: SetPoint(index, false) claims it
 * and SetPoint(index, true) releases it. While the slot is held, the character is steered toward
 * it. Firing waits until the character reaches cover.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Targeting for a character or a building: the nearest live enemy IHealth on the ground within
/// the weapon's range, fired at through the owner's Weapon. A squad leader standing with a target
/// near an Obstacle takes the free cover point on the side away from it.
/// </summary>
public class ShootAI : NGBehaviour
{
    public NGNetworkBehaviour currentTarget;
    public bool hasTarget;
    public bool canShootTarget;
    public bool rotateTowardsTarget = true;
    public bool targetLocked = true;

    Character character;
    Building building;
    CoverPoint cover;
    int coverIndex;
    float nextCoverSearch;

    void Awake()
    {
        character = GetComponent<Character>();
        building = GetComponent<Building>();
    }

    void Update()
    {
        // When an object has both components, the character takes priority everywhere in this
        // method.
        IHealth self = character ? (IHealth)character : building;
        WeaponModule.WeaponStat stats = character ? character.weaponStats : building ? building.weaponStats : null;
        // With neither component, self is null and the condition short-circuits before
        // building.team is read.
        currentTarget = self != null && self.isAlive && stats ? FindTarget(character ? character.team : building.team, stats.range) : null;
        hasTarget = currentTarget != null;
        if (character)
            UpdateCover(stats);

        // a character running for cover turns away from its target and holds fire until there
        canShootTarget = hasTarget && targetLocked && (!cover || character.isInCover);

        if (!canShootTarget)
            return;

        if (character)
            character.Shoot();
        else
            building.Shoot();
    }

    NGNetworkBehaviour FindTarget(int team, float range)
    {
        Vector3 pos = cachedTransform.position;
        // A negative team, or an owner raised above height 1, finds no target.
        if (team < 0 || pos.y > 1f)
            return null;

        NGNetworkBehaviour best = null;
        // Starting at range admits only units within range. With range 10, a unit at 10 qualifies
        // and one at 10.1 does not. Because the test uses <=, an equal distance goes to the later
        // unit in the list.
        float bestDistance = range;
        List<IHealth> all = InterfaceInstances.healthInstances;
        for (int i = 0; i < all.Count; i++)
        {
            NGNetworkBehaviour unit = all[i] as NGNetworkBehaviour;
            ITeam unitTeam = all[i] as ITeam;
            // Skips anything that is not a network behaviour, has no team, has a negative team, is
            // on the shooter's own team, or is dead.
            if (!unit || unitTeam == null || unitTeam.team < 0 || unitTeam.team == team || !all[i].isAlive)
                continue;

            Vector3 unitPos = unit.cachedTransform.position;
            float distance = ToolKit.Distance2D(pos, unitPos);
            if (unitPos.y <= 1f && distance <= bestDistance)
            {
                best = unit;
                bestDistance = distance;
            }
        }
        return best;
    }

    void UpdateCover(WeaponModule.WeaponStat stats)
    {
        // A move order is either pending waypoints or a wanted squad position, where Vector3.zero
        // means no position is set.
        bool ordered = character.movement.waypoints.Count > 0
            || (character.squadMovement && character.squadMovement.wantedSquadPosition != Vector3.zero);

        // Releasing frees the slot again, so other characters can claim it.
        if (cover && (ordered || !hasTarget))
        {
            cover.SetPoint(coverIndex, true);
            cover = null;
            character.isInCover = false;
        }

        if (cover)
        {
            Vector3 point = cover.coverPoints[coverIndex].position;
            // Within one unit of the point counts as in cover; otherwise the character keeps
            // walking there each frame.
            character.isInCover = ToolKit.Distance2D(cachedTransform.position, point) < 1f;
            if (!character.isInCover)
                character.movement.wantedPosition = point;
            return;
        }

        // Only a squad leader with authority searches, and at most once per second.
        if (!hasTarget || ordered || !character.isLeader || !character.hasAuthority || Time.time < nextCoverSearch)
            return;

        nextCoverSearch = Time.time + 1f;
        foreach (Obstacle obstacle in FindObjectsOfType<Obstacle>())
        {
            CoverPoint point;
            // Tested in order: the obstacle is within 10 units, it gives cover against the target,
            // it has a free slot, and that slot is within weapon range of the target. A failed
            // test leaves cover null, so a coverIndex from a rejected obstacle is never used.
            if (ToolKit.Distance2D(cachedTransform.position, obstacle.cachedTransform.position) < 10f
                && obstacle.TryGetCover(currentTarget.cachedTransform.position, out point)
                && (coverIndex = point.GetNextFreePoint()) >= 0
                && ToolKit.Distance2D(point.coverPoints[coverIndex].position, currentTarget.cachedTransform.position) <= stats.range)
            {
                cover = point;
                // Marked taken, so GetNextFreePoint will not hand the same slot to another
                // character.
                cover.SetPoint(coverIndex, false);
                return;
            }
        }
    }
}
