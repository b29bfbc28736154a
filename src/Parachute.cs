/*
 * Drops a Character from a set height to ground level while the parachute model swings. Start
 * picks a start point above the character, shifted sideways by Gaussian random offsets. Update
 * eases along the line to the character's ground point, spins and rocks the model, and destroys it
 * on landing.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Parachute : NGNetworkBehaviour
{
    float _currentYaw;
    float _currentPitch;
    float _currentRoll;

    public float startHeight = 260f;
    public float fallTime = 2f;

    public float yawSpeed = 5f;
    public float pitchSpeed = 0.5f;
    public float rollSpeed = 0.5f;

    public float pitchAmount = 5f;
    public float rollAmount = 5f;

    internal Character parent;

    /// <summary>
    /// Progress per second: fallTime 2 gives 0.5, so step reaches 1 after about two seconds.
    /// </summary>
    float fallSpeed { get { return 1 / fallTime; } }

    Vector3 endPos;
    Vector3 startPos;
    float step;

    void Start()
    {
        if (parent)
        {
            endPos = parent.cachedTransform.position;
            endPos.y = 0;
            startPos = parent.cachedTransform.position;
            startPos.y = startHeight;

            startPos.x += ToolKit.GaussianRandom(0, 100);
            startPos.z += ToolKit.GaussianRandom(0, 100);

            step = 0;
            UpdateParent(startPos);
        }
    }

    void Update()
    {
        _currentYaw += Time.deltaTime * yawSpeed;
        if (_currentYaw > 360) _currentYaw -= 360;

        // Pitch and roll swing between plus and minus their amounts over time, while yaw keeps
        // turning and wraps past 360.
        _currentPitch = Mathf.Sin(Time.time * pitchSpeed) * pitchAmount;
        _currentRoll = Mathf.Cos(Time.time * rollSpeed) * rollAmount;

        cachedTransform.rotation = Quaternion.Euler(_currentPitch, _currentYaw, _currentRoll);

        step += Time.deltaTime * fallSpeed;

        Vector3 newPos = Vector3.Lerp(startPos, endPos, Mathf.SmoothStep(0, 1, step));
        // Once past the end, the height is forced to 0. Destroy takes effect after this frame, so
        // the UpdateParent call below still places the character on the ground.
        if (step > 1)
        {
            newPos.y = 0;
            Destroy(gameObject);
        }

        UpdateParent(newPos);
    }

    void UpdateParent(Vector3 pos)
    {
        // Only the side with authority over the character moves it; Warp moves the NavMeshAgent to
        // the same point as the transform.
        if (parent && parent.hasAuthority)
        {
            parent.cachedTransform.position = pos;

            if (parent.navAgent)
            {
                parent.navAgent.Warp(pos);
            }
        }
    }
    #region UNET VERSION
    void UNetVersion() { }

    /// <summary>
    /// Adds no fields of its own and only forwards to the base serialization.
    /// </summary>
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
