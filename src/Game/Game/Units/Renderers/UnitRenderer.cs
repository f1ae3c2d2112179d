/*
 * An abstract MonoBehaviour that declares the whole IUnitRenderer surface as abstract members, so
 * every concrete renderer is a component on a GameObject. It also adds RegisterForAnimationChange,
 * which DummyUnitRenderer does not implement, so that call is reachable only through a
 * UnitRenderer reference and not through IUnitRenderer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR.Units.Renderers
{
	public abstract class UnitRenderer : MonoBehaviour, IUnitRenderer
	{
        /// <summary>
        /// Handlers receive the hash of the animation being switched to, followed by the one being
        /// left.
        /// </summary>
        public delegate void AnimChangeHandler(int newAnimHash, int oldAnimHash);

        public abstract int GetCurrentAnim();
        public abstract int GetCurrentStateHash();

        public abstract void SetAnim(int animNameHashCode, float speed = 1, bool shouldForce = false);

        public abstract void AddAnimEventListener(string eventName, IAnimEventListener listener);
        public abstract void RemoveAnimEventListener(string eventName, IAnimEventListener listener);

        public abstract void HideHealthBar();
        public abstract void ShowHealthBar();

        public abstract void HideVisuals();
        public abstract void HideUnit();

        public abstract void ShowUnit();

        public abstract void SetLevel(int level);

        public abstract void ConfigureForGod(God god);

        public abstract void ManuallyTriggerAnimationEvent(string eventName);

        public abstract void Flash(Color color, float time);
        public abstract void ClearFlashes();

        public abstract Renderer[] GetRenderersToSwap();

        public abstract void PreventYClipSet();

        public abstract void CreateYClipMaterialInstance();

        public abstract void SetYClipMaterial(string shaderName);
        public abstract void ClearYClipMaterial();

        public abstract bool UsesYClip();
        public abstract bool IsScalingOut();
        public abstract void RevertColor();
        public abstract void PopOut(float time, AnimationCurve curve);

        public abstract string GetExplosionName();

        public abstract float GetMovementAnimationOffset(float overrideSpeed = 0);

        public abstract float GetExplosionScale();

        public abstract bool HasExplosionPrefab();

        public abstract void SetAnimationSpeed(float speed, bool freeze = false);

        public abstract float GetAnimationSpeed();

        /// <summary>
        /// Takes an AnimChangeHandler, whose arguments are the new hash first and then the old one.
        /// </summary>
        public abstract void RegisterForAnimationChange(AnimChangeHandler handler);
        public abstract void ShowSpawnEffect();

        public abstract void Freeze(bool freeze);
        public abstract void TriggerSmallBloodSplatter(Vector3 fromPos, bool isLaunched, Vector3 oldPos);

        public abstract void TriggerLargeBloodSplatter(Vector3 fromPos, bool isLaunched, Vector3 oldPos);

        public abstract Material GetSharedMaterial();
        public abstract void LockFlashes(bool locked);

        /// <summary>
        /// A normalizedStartTime of 0 starts the clip from its beginning, in Unity's normalized
        /// animator time.
        /// </summary>
        public abstract void InternalSetAnim(int animNameHashCode, float speed, bool shouldForce,
            float normalizedStartTime = 0);
        /// <summary>
        /// The speed default of 1 here differs from DummyUnitRenderer's 0. C# takes the default
        /// from the declared type used at the call.
        /// </summary>
        public abstract void InternalOverrideAnim(int animNameHashCode, float animStartTime = 0, float speed = 1);

        public abstract float GetDurationOfCurrentAnim();
        
        public abstract float GetCurrentAnimationTime();
    }
}
