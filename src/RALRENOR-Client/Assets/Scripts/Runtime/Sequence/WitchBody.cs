/*
 * Tosses the witch body from its spawn point toward a random nav mesh spot within TossRange,
 * spinning it about its right axis. On collision it spawns a scene-surviving dust cloud at the
 * first contact, stands upright at that point, triggers the "Land" animation, removes its
 * rigidbody and schedules its own destruction after Lifetime seconds.
 */
using RALRENOR.Entities;
using RALRENOR.Projectiles;

using UnityEngine;

public class WitchBody : MonoBehaviour
{
    public Rigidbody WitchRigid;
    public Explosion DustCloud;
    public float Lifetime = 3.0f;
    public float Torque = 5.0f;
    public float TossRange = 1.5f;

    private const int MAX_TRIES = 5;

    public void Start()
    {
        var x = Random.Range(-1.0f, 1.0f);
        var z = Random.Range(-1.0f, 1.0f);
        var start = transform.position;

        var end = EntityUtil.RandomSpotOnNavMesh(start, TossRange);
        if (end == null)
            end = Vector3.zero;

        var velocity = ProjectileManager.CalculateBestProjectileVelocity(start, end.Value, 0.5f, false);
        WitchRigid.velocity = velocity;

        // Facing along the velocity first makes transform.right perpendicular to the flight, so
        // the torque spins the body forward along its path.
        transform.forward = velocity.normalized;

        WitchRigid.AddTorque(transform.right * Torque, ForceMode.VelocityChange);
    }

    public void OnCollisionEnter(Collision collision)
    {
        var normal = Vector3.up;
        var location = transform.position;

        if (collision.contacts.Length > 0)
            location = collision.contacts[0].point;

        if (DustCloud)
        {
            var cloud = Instantiate(DustCloud, location, Quaternion.identity);
            DontDestroyOnLoad(cloud);
        }

        transform.up = normal;
        transform.position = location;

        var anim = GetComponent<Animator>();
        if (anim)
            anim.SetTrigger("Land");

        Destroy(gameObject, Lifetime);
        // Removing the rigidbody stops physics, leaving the body resting where it landed.
        Destroy(WitchRigid);
    }
}
