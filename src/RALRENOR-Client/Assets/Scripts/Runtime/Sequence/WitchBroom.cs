/*
 * Sends the broom off on AmbientFlightMovement toward a point RANGE units away in a random
 * horizontal direction and RANGE units up, destroys it after Lifetime seconds, and spawns a
 * scene-surviving explosion wherever it is when destroyed.
 */
using System;

using UnityEngine;

public class WitchBroom : MonoBehaviour
{
    public float Lifetime = 5.0f;
    public float FlySpeed = 10.0f;
    public ParticleSystem BroomTrail;
    public AmbientFlightMovement FlightMovement;
    public Explosion BroomExplosion;

    private Vector3 m_targetPos;
    private const float RANGE = 10.0f;

    private void Start()
    {
        var start = transform.position;

        var x = UnityEngine.Random.Range(-1.0f, 1.0f);
        var z = UnityEngine.Random.Range(-1.0f, 1.0f);
        var direction = new Vector3(x, 0.0f, z);
        // Normalizing fixes the horizontal distance at RANGE; x 0.6 and z 0.8 already have length
        // 1 and land 10 units out.
        direction = direction.normalized;

        var end = direction * RANGE;

        FlightMovement.Speed = FlySpeed;

        end += start;
        end.y += RANGE;

        m_targetPos = end;

        FlightMovement.SetWayPoint(end);

        Destroy(gameObject, Lifetime);
    }

    public void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(m_targetPos, 0.5f);
    }

    public void OnDestroy()
    {
        if (BroomExplosion)
        {
            var exp = Instantiate(BroomExplosion, transform.position, Quaternion.identity);
            DontDestroyOnLoad(exp);
        }
    }
}
