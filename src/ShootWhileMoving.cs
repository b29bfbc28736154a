/*
 * Lets a character's ShootAI fire while walking. When the NavMeshAgent is moving, turning toward
 * the target is switched off; when it stops, the original turning setting comes back. On the side
 * with authority, a moving character locks its target only within fov degrees of the weapon's
 * forward direction.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ShootWhileMoving : NGNetworkBehaviour
{
    public Character character;
    public float fov = 70;
    public ShootAI shootAI;

    bool originalState;

    void Start()
    {
        if (character)
        {
            shootAI = character.shootAI;
            // Records the ShootAI's turning setting once so it can be restored after each stretch
            // of movement; false when there is no ShootAI.
            originalState = shootAI && shootAI.rotateTowardsTarget;
        }
    }

    void Update()
    {
        if (!character || !character.isAlive)
        {
            return;
        }

        if (!shootAI)
        {
            return;
        }

        if (character.navAgent && character.navAgent.velocity.magnitude > 0)
        {
            shootAI.rotateTowardsTarget = false;
        }
        else
        {
            shootAI.rotateTowardsTarget = originalState;
        }

        if (hasAuthority)
        {
            UpdateTargetLock();
        }
    }

    void UpdateTargetLock()
    {
        if (shootAI.hasTarget && character._weapon && character.navAgent && character.navAgent.velocity.magnitude > 0)
        {
            // Puts the target in the weapon's local space and drops its height, so the angle is
            // measured horizontally from the weapon's forward axis. With fov 70, a target 80
            // degrees to the side is not locked.
            Vector3 dir = character._weapon.cachedTransform.InverseTransformPoint(shootAI.currentTarget.transform.position);
            dir.y = 0;

            float angle = Vector3.Angle(Vector3.forward, dir);
            if (angle < fov)
            {
                shootAI.targetLocked = true;
            }
            else
            {
                shootAI.targetLocked = false;
            }
        }
        else
        {
            // With no target, no weapon, no agent or no motion, the lock is granted.
            shootAI.targetLocked = true;
        }
    }

    #region UNET VERSION
    void UNetVersion() { }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool wroteSomething = false;

        wroteSomething |= base.OnSerialize(writer, forceAll);

        return wroteSomething;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
    #endregion
}
