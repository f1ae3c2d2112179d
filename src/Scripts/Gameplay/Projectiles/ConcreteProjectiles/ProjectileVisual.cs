/*
 * Abstract hooks that Projectile drives: BeginVisual on Fire, UpdateVisual each Update, EndVisual
 * on hit and ResetVisual in OnReset.
 */
namespace RALRENOR.Projectiles
{
    using UnityEngine;

    public abstract class ProjectileVisual : MonoBehaviour
    {
        public abstract void BeginVisual(Projectile parent);
        public abstract void UpdateVisual(float deltaTime);
        public abstract void EndVisual();
        public abstract void ResetVisual();
    }
}
