using UnityEngine;

namespace RALRENOR.Units.Renderers
{
    /// <summary>
    /// The visuals of a unit as the unit and its goals drive them: animation and its named events, the health bar,
    /// hit flashes, blood, the spawn and y-clip (sinking) effects, the owner god's tint and level, and the death
    /// explosion. UnitRenderer is the MonoBehaviour one; DummyUnitRenderer stands in on units that have none.
    /// </summary>
    public interface IUnitRenderer
    {
        int GetCurrentAnim();
        int GetCurrentStateHash();

        void SetAnim(int animNameHashCode, float speed = 1, bool shouldForce = false);
        void InternalSetAnim(int animNameHashCode, float speed, bool shouldForce, float normalizedStartTime = 0);
        void InternalOverrideAnim(int animNameHashCode, float animStartTime = 0, float speed = 1);

        float GetAnimationSpeed();
        void SetAnimationSpeed(float speed, bool freeze = false);
        void Freeze(bool freeze);

        float GetDurationOfCurrentAnim();
        float GetCurrentAnimationTime();
        float GetMovementAnimationOffset(float overrideSpeed = 0);

        void AddAnimEventListener(string eventName, IAnimEventListener listener);
        void RemoveAnimEventListener(string eventName, IAnimEventListener listener);
        void ManuallyTriggerAnimationEvent(string eventName);

        void HideHealthBar();
        void ShowHealthBar();

        void HideVisuals();
        void HideUnit();
        void ShowUnit();
        void PopOut(float time, AnimationCurve curve);
        bool IsScalingOut();

        void ConfigureForGod(God god);
        void SetLevel(int level);

        void Flash(Color color, float time);
        void LockFlashes(bool locked);
        void ClearFlashes();
        void RevertColor();

        void ShowSpawnEffect();
        void TriggerSmallBloodSplatter(Vector3 fromPos, bool isLaunched, Vector3 oldPos);
        void TriggerLargeBloodSplatter(Vector3 fromPos, bool isLaunched, Vector3 oldPos);

        void CreateYClipMaterialInstance();
        void SetYClipMaterial(string shaderName);
        void ClearYClipMaterial();
        bool UsesYClip();
        void PreventYClipSet();

        Material GetSharedMaterial();
        Renderer[] GetRenderersToSwap();

        bool HasExplosionPrefab();
        string GetExplosionName();
        float GetExplosionScale();
    }
}
