namespace RALRENOR.Projectiles
{
    using UnityEngine;

    /// <summary>
    /// Marks a collider that projectiles pass through (a shield bubble, a trigger volume): a projectile touching it
    /// neither hits nor stops.
    /// </summary>
    public class ProjectileShield : MonoBehaviour
    {
    }
}
