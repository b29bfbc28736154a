using UnityEngine;

// Plays a particle effect when your character moves.
public class TrailEffect : NGBehaviour
{
    public ParticleSystem trailEffect;
    public Transform[] emitters;
    public float emitDistance = 0.25f;

    private Vector3 lastPosition;

    void Start()
    {
        // Starts the distance check from the spawn point, so nothing is emitted on the first
        // frame.
        lastPosition = cachedTransform.position;

        // With no particle system or no emitters Update would have nothing to do, so the component
        // switches itself off.
        if (!trailEffect || emitters == null || emitters.Length == 0)
            enabled = false;
    }

    void Update()
    {
        // Only emit dust when moving far enough on the X/Z plane. Ignore the Y axis.
        if (ToolKit.Distance2D(lastPosition, cachedTransform.position) > emitDistance)
        {
            // Reset only after the threshold is passed, so with emitDistance 0.25 one particle per
            // emitter comes out about every 0.25 units travelled.
            lastPosition = cachedTransform.position;

            // Emit from all the emitter positions with a 'random' rotation. For prettiness.
            for (int i = 0; i < emitters.Length; ++i)
            {
                Transform t = emitters[i];
                // Destroyed or unassigned emitter slots are skipped rather than aborting the loop.
                if (!t) continue;

                ParticleSystem.EmitParams ep = new ParticleSystem.EmitParams();
                ep.position = t.position;
                ep.rotation = t.rotation.eulerAngles.y + ToolKit.GaussianRandom(0.0f, 30.0f);
                
                trailEffect.Emit(ep, 1);
            }
        }
    }
}
