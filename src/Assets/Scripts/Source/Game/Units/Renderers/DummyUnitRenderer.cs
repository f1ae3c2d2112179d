using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR.Units.Renderers
{
    public class DummyUnitRenderer : IUnitRenderer
    {
        #region IUnitRenderer Implementation

        public int GetCurrentAnim() { return 0; }
        public void SetAnim(int animNameHashCode, float speed = 1, bool shouldForce = false) { }

        public void AddAnimEventListener(string eventName, IAnimEventListener listener) { }
        public void RemoveAnimEventListener(string eventName, IAnimEventListener listener) { }

        public void HideHealthBar() { }
        public void ShowHealthBar() { }

        public void HideVisuals() { }
        public void HideUnit() { }

        public void ShowUnit() { }

        public void PopOut(float time, AnimationCurve curve) { }

        public void ConfigureForGod(God god) { }

        public void SetLevel(int level) { }

        public void Flash(Color color, float time) { }

        public void ClearFlashes() { }

        public void RevertColor() { }

        public void ManuallyTriggerAnimationEvent(string eventName) { }

        /// <summary>
        /// Returns null rather than an empty string, which matches HasExplosionPrefab reporting
        /// false.
        /// </summary>
        public string  GetExplosionName()
        {
            return null;
        }

        public float GetExplosionScale()
        {
            return 0;
        }

        public bool HasExplosionPrefab()
        {
            return false;
        }

        /// <summary>
        /// Always 0, whatever overrideSpeed is passed.
        /// </summary>
        public float GetMovementAnimationOffset(float overrideSpeed = 0) { return 0; }

        public void ShowSpawnEffect() { }

        public void LockFlashes(bool locked) { }
        public float GetAnimationSpeed() { return 0; }
        public void SetAnimationSpeed(float speed, bool freeze = false) { }
        public void TriggerSmallBloodSplatter(Vector3 fromPos, bool isLaunched, Vector3 oldPos) { }

        public void TriggerLargeBloodSplatter(Vector3 fromPos, bool isLaunched, Vector3 oldPos) { }

        public void Freeze(bool freeze) { }

        public Material GetSharedMaterial()
        {
            return null;
        }

        /// <summary>
        /// The speed, force flag and normalizedStartTime are all ignored, so no animator state
        /// changes.
        /// </summary>
        public void InternalSetAnim(int animNameHashCode, float speed, bool shouldForce, float normalizedStartTime=0) { }

        public float GetDurationOfCurrentAnim()
        {
            return 0;
        }

        public void SetYClipMaterial(string shaderName) { }

        public void ClearYClipMaterial() { }

        public bool UsesYClip() { return false; }

        public void SetSinkMaterialPosition(float val) { }

        /// <summary>
        /// Returns a null array, not an empty one, so callers that loop over the result must check
        /// for null first.
        /// </summary>
        public Renderer[] GetRenderersToSwap()
        {
            return null;
        }

        public void CreateYClipMaterialInstance() { }

        public void PreventYClipSet() { }

        /// <summary>
        /// The speed default of 0 here applies only to calls made through a DummyUnitRenderer-typed
        /// reference, because C# takes optional defaults from the declared type of the call.
        /// </summary>
        public void InternalOverrideAnim(int animNameHashCode, float animStartTime=0, float speed=0) { }

        /// <summary>
        /// Returns -1, while GetCurrentAnim returns 0, so the two queries never report the same
        /// value.
        /// </summary>
        public int GetCurrentStateHash() { return -1; }
        public float GetCurrentAnimationTime() { return 0; }

        public bool IsScalingOut()
        {
            return false;
        }
        #endregion
    }
}
