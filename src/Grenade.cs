/*
 * Grenade projectile that blows up when its object is destroyed. Hitting anything, or dropping to
 * height 0 or below, destroys the object, and OnDestroy then calls Explode, which spawns the
 * effect, plays a random clip and raises exploded. Explosions happen only while a MatchManager
 * exists and its match has started, so grenades torn down outside a match stay silent.
 */
using UnityEngine;

public class Grenade : NGBehaviour
{
    public GameObject explosionPrefab;
    public AudioClip[] explosionSounds;
    public Rigidbody rigidBody;
    public Transform grenadeTransform;

    /// <summary>
    /// raised with the explosion position after particles and sounds have been spawned
    /// </summary>
    public System.Action<Vector3> exploded;

    /// <summary>
    /// Any collision ends the grenade; the explosion itself is driven from OnDestroy.
    /// </summary>
    private void OnCollisionEnter(Collision collision) { Destroy(gameObject); }
    private void OnDestroy()
    {
        if (!MatchManager.instance || !MatchManager.instance.matchStarted) return;
        Explode();
    }

    /// <summary>
    /// spawns explosion particles, plays explosion sounds and raises the exploded event.
    /// by default, this is called right on the destroy function.
    /// </summary>
    public void Explode()
    {
        if (!MatchManager.instance || !MatchManager.instance.matchStarted) return;
        if (explosionPrefab)
        {
            GameObject explosion = Instantiate(explosionPrefab);
            explosion.transform.position = cachedTransform.position;
            ParticleSystem p = explosion.GetComponent<ParticleSystem>();
            if (p != null && !p.playOnAwake) p.Play();
            // The spawned effect is removed 5 seconds later, whether or not its particles have
            // finished.
            Destroy(explosion, 5.0f);
        }

        if (AudioManager.instance && explosionSounds != null && explosionSounds.Length > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so every index from 0 to
            // Length - 1 can be picked.
            AudioClip audioClip = explosionSounds[Random.Range(0, explosionSounds.Length)];
            if (audioClip)
            {
                AudioManager.instance.PlayOneShot(audioClip, cachedTransform.position);
            }
        }
        
        if (exploded != null)
        {
            exploded(cachedTransform.position);
        }
    }

    private void Update()
    {

        if (cachedTransform.position.y <= 0.0f)
        {
            Destroy(gameObject);
        }
        if (grenadeTransform && rigidBody)
        {
            Vector3 velocity = rigidBody.velocity;
            // A zero velocity has no direction for LookRotation, so the model keeps its last
            // facing while at rest.
            if (velocity.sqrMagnitude > 0)
                grenadeTransform.rotation = Quaternion.LookRotation(velocity, Vector3.up);
        }
    }
}
