/*
 * Drives a unit's visuals in Unity. It plays animations through an AnimInst component, a Unity
 * Animator, or both, applies team and status colours, and manages a health bar plus spawn, blood
 * and pop-out effects. Awake must run first: it caches the shared static animation hashes, finds
 * the Animator, turns AttackAnimNames into trigger hashes, collects renderers and creates the
 * health bar. Start then enables one rendering path and disables the other. SetAnim only filters
 * repeats and hands off to the Unit, while InternalSetAnim and InternalOverrideAnim switch
 * animations. Update ticks delayed pool frees, refreshes the health fraction and counts down
 * flashes.
 */
using Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using RALRENOR.Gfx;
using RALRENOR.Util;
using UnityEngine;

namespace RALRENOR.Units.Renderers
{
    /// <summary>
    /// Unit and AnimInst are fetched with GetComponent, so both are looked up on this renderer's
    /// own GameObject.
    /// </summary>
    public class BasicUnitRenderer : UnitRenderer
    {
        /// <summary>
        /// When non-empty, this replaces the SkinnedMeshRenderers found under SkinnedRoot as the
        /// renderers used for colour, hide/show and material swaps. It is read without a null
        /// check, so it must be assigned.
        /// </summary>
        public Renderer[] Visuals;
        public GameObject HealthBarPrefab;
        public Transform HealthBarPosition;

        public bool AttackAnimRandom = true;
        /// <summary>
        /// Hashed in order in Awake. Entries 0, 1 and 2 back Attack, Attack2 and Attack3, so a unit
        /// that plays Attack3 needs at least three names.
        /// </summary>
        public string[] AttackAnimNames;
        public GameObject ExplosionPrefab;
        public float ExplosionScale = 1.0f;
        /// <summary>
        /// The path speed at which the walk plays at normal rate. Zero turns scaling off, and
        /// GetMovementAnimationOffset then returns 1.
        /// </summary>
        public float WalkAnimationSpeedBaseline = 0.0f;
        public GameObject SpawnEffectPrefab;
        /// <summary>
        /// Seconds before the pooled spawn effect is returned to its pool.
        /// </summary>
        public float SpawnEffectTime = 1.0f;
        public GameObject PopOutEffectPrefab;

        public GameObject[] BloodSplattersSmall;
        public GameObject[] BloodSplattersLarge;
        public Vector2 HealthBarScale = new Vector2(1, 1);
        public bool UseYClipMaterial = false;
        /// <summary>
        /// When true, the skinned meshes and Animator stay active and AnimInst is disabled. Colour
        /// and material changes then go straight to m_meshRenderers instead of AnimInst properties.
        /// </summary>
        public bool DontUseAnimInstance = false;
        public GameObject SkinnedRoot;
        protected Unit m_unit;

        private Animator m_animator;

        /// <summary>
        /// The hash last started by InternalSetAnim or InternalOverrideAnim. -1 means none has been
        /// started yet.
        /// </summary>
        private int m_currentAnim = -1;
        /// <summary>
        /// The hash last requested through SetAnim. It is used only to drop repeated requests and
        /// can differ from m_currentAnim.
        /// </summary>
        private int m_pendingAnim = -1;

        /// <summary>
        /// One hash per AttackAnimNames entry, in the same order.
        /// </summary>
        private List<int> m_attackTriggers = new List<int>();

        /// <summary>
        /// Keyed by event name. Each list holds a listener at most once.
        /// </summary>
        private Dictionary<string, List<IAnimEventListener>> m_animEventListeners = new Dictionary<string, List<IAnimEventListener>>();

        private HealthBarBuilder.HealthBar m_healthBar;
        private Renderer[] m_meshRenderers;
        /// <summary>
        /// Seconds of flash left. Update counts it down and reverts the colour when it reaches
        /// zero.
        /// </summary>
        private float m_flashTimer;
        /// <summary>
        /// The colour RevertColor restores. It stays white until SetGodColor runs.
        /// </summary>
        private Color m_godColor;

        /// <summary>
        /// Instances materials during a flash on the mesh path, so the tint does not reach shared
        /// materials.
        /// </summary>
        MaterialSwapper m_swapper = new MaterialSwapper();
        /// <summary>
        /// Holds the per-unit material instance used for the Y-clip sink effect.
        /// </summary>
        MaterialSwapper m_sinkSwapper = new MaterialSwapper();

        private List<AnimChangeHandler> m_animChangedHandlers;
        private float m_previousPlaybackSpeed = 0.0f;
        /// <summary>
        /// Set by SetAnimationSpeed. While true, InternalSetAnim and InternalOverrideAnim leave the
        /// speed alone, so a freeze survives animation changes.
        /// </summary>
        private bool m_frozen;
        private bool m_flashLocked = false;
        /// <summary>
        /// Becomes true when PopOut starts and is reported by IsScalingOut.
        /// </summary>
        private bool m_scalingOut;

        /// <summary>
        /// Normalized start time used when an animation is played directly rather than triggered.
        /// </summary>
        private float m_animStartTime;
        private AnimInst m_animInst;
        /// <summary>
        /// Holds deferred pool frees. It is ticked from this component's Update.
        /// </summary>
        private DelayedActionHandler m_delayedActions = new DelayedActionHandler();
        ScaleOverTime m_scaleOverTime;

        private GameObject m_unitIndicator;
        private SpriteRenderer m_indicatorSprite;

        // Hashes
        public static int s_idleHash;
        public static int s_attackHash;
        public static int s_attack2Hash;
        public static int s_attack3Hash;
        public static int s_deadHash;
        public static int s_walkHash;
        public static int s_victoryHash;
        public static int s_defeatHash;
        public static int s_channelHash;
        public static int s_chargeHash;
        public static int s_hitHash;
        public static int s_summonHash;
        public static int s_spawnHash;
        public static int s_chargeAttackHash;
        public static int s_divebombHash;
        public static int s_launchHash;
        public static int s_divebombEndHash;
        public static int s_landHash;
        public static int s_landEndHash;
        public static int s_spectatorLandHash;
        /// <summary>
        /// Makes the hash lookups run once per process, not once per unit.
        /// </summary>
        private static bool s_bHashesCalculated = false;

        /// <summary>
        /// Built with Animator.StringToHash rather than the hash provider. It is compared against
        /// hashes passed to InternalOverrideAnim.
        /// </summary>
        private static int s_attackLoopToHash;

        /// <summary>
        /// Created lazily by the first Awake and shared by every renderer.
        /// </summary>
        private static GameObject s_healthBarsParent;

        public BasicUnitRenderer()
        {
            m_godColor = Color.white;
        }

        public virtual void Awake()
        {
            // A destroyed UnityEngine.Object compares equal to null. So if a scene unload destroys
            // this object, the next Awake creates a new one.
            if (s_healthBarsParent == null)
            {
                s_healthBarsParent = new GameObject("HealthBarsParent");
            }

            m_animChangedHandlers = new List<AnimChangeHandler>();
            // Must come before anything that compares against the static hashes.
            CheckCacheHashes();

            m_unit = GetComponent<Unit>();

            // Prefers an Animator under SkinnedRoot that has a controller, and otherwise takes any
            // Animator under this object. Without SkinnedRoot, m_animator stays null and only
            // AnimInst can play animations.
            if (SkinnedRoot != null)
            {
                m_animator = SkinnedRoot.GetComponentInChildren<Animator>();
                if (m_animator == null || m_animator.runtimeAnimatorController == null)
                {
                    m_animator = gameObject.GetComponentInChildren<Animator>();
                }
            }

            for (int i = 0; i < AttackAnimNames.Length; ++i)
            {
                int hash = GlobalProviders.GetHashProvider().GetAnimHash(AttackAnimNames[i]);
                m_attackTriggers.Add(hash);
            }

            // This sets m_animInst and m_meshRenderers, which Start and the colour methods depend
            // on.
            _collectRenderers();
            _tryCreateHealthBar();
        }

        public void Start()
        {
            // Start runs after every Awake, so the renderers and AnimInst collected in Awake are
            // ready here.
            _switchToCorrectRendererIfNecessary();
        }

        public static void CheckCacheHashes()
        {
            if (!s_bHashesCalculated)
            {
                _cacheHashes();
                s_bHashesCalculated = true;
            }
        }

        public virtual void Update()
        {
            m_delayedActions.UpdateDelayedActions();

            if (m_healthBar != null)
            {
                // Recomputed every frame from the unit's current health and its current max
                // health.
                m_healthBar.Value = m_unit.Health / m_unit.CurrentBattleStats.MaxHealth;
            }

            _updateColorEffects();
            _updateUnitIndicator();
        }

        public void OnDestroy()
        {
            _removeHealthBar();
        }

        public override int GetCurrentAnim()
        {
            return m_currentAnim;
        }

        public override int GetCurrentStateHash()
        {
            // Returns -1 when there is no AnimInst or nothing is playing, so Animator-only units
            // always report -1.
            if (m_animInst != null)
            {
                AnimationInfo animInfo = m_animInst.GetCurrentAnimationInfo();
                if (animInfo != null)
                {
                    return animInfo.animationNameAnimHash;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        public override void ConfigureForGod(God god)
        {
            // On the mesh path, materials are cached under a key made from the colour's ToString
            // text.
            if (DontUseAnimInstance && m_meshRenderers != null)
            {
                SingletonBehaviour<MaterialCacheManager>.Instance.CacheMaterialOnRenderers(m_meshRenderers, god.GetColor().ToString());
            }

            SetGodColor(god.GetColor());
            m_healthBar.Color = god.GetColor();
        }

        public virtual void SetHardenEnabled(bool enabled)
        {
            if (m_animInst != null)
            {
                m_animInst.UseHarden = enabled;
            }
        }

        /// <summary>
        /// Needs m_healthBar, which Awake creates.
        /// </summary>
        public void SetGodColor(Color color)
        {
            m_godColor = color;
            m_healthBar.Color = color;

            if (DontUseAnimInstance && m_meshRenderers != null)
            {
                TeamColors.SetTeamColorOnRenderers(m_meshRenderers, color);
            }

            if (m_animInst != null)
            {
                // linearise color!
                Color a = color;
                // Converts the gamma-space colour to linear for AnimInst only. For example, a
                // channel of 0.5 becomes about 0.218, and alpha is forced to 1. Mesh renderers
                // receive the raw colour.
                a.r = Mathf.Pow(a.r, 2.2f);
                a.g = Mathf.Pow(a.g, 2.2f);
                a.b = Mathf.Pow(a.b, 2.2f);
                a.a = 1.0f;
                m_animInst.teamColour = a;
            }
        }

        public override bool IsScalingOut()
        {
            return m_scalingOut;
        }

        /// <summary>
        /// Takes the translation column (m03, m13, m23) of the bone matrix. It logs an error and
        /// returns zero when there is no AnimInst.
        /// </summary>
        public Vector3 GetBonePositionFromAnimInst(string boneName)
        {
            if (m_animInst == null)
            {
                RALRENORLog.Error("Couldn't get position from anim inst bone, because no anim inst attached to BasicUnitRenderer");
                return Vector3.zero;
            }

            var matrix = m_animInst.GetBone(boneName);
            return new Vector3(matrix.m03, matrix.m13, matrix.m23);
        }

        /// <summary>
        /// Without AnimInst the tint goes onto the renderers, otherwise onto AnimInst properties.
        /// Flash passes 1 and RevertColor passes 0.
        /// </summary>
        public void SetStatusColour(Color color, float amt)
        {
            if (m_animInst == null)
            {
                TeamColors.SetStatusColorOnRenderers(m_meshRenderers, color, amt);
            }
            else
            {
                m_animInst.statusColour = color;
                m_animInst.statusAmount = amt;
            }
        }

        /// <summary>
        /// The timer restarts on every unlocked call, but the colour is set only while the swapper
        /// is not instanced. On the mesh path the first flash instances the materials, so later
        /// flashes only extend the timer. With AnimInst the swapper is never instanced, so each
        /// flash retints.
        /// </summary>
        public override void Flash(Color color, float time)
        {
            if (m_flashLocked)
            {
                return;
            }

            m_flashTimer = time;
            if (!m_swapper.IsInstanced)
            {
                if (DontUseAnimInstance)
                {
                    m_swapper.SetMaterialInstance(m_meshRenderers);
                }
                SetStatusColour(color, 1.0f);
            }
        }

        public override void ClearFlashes()
        {
            // Zeroing the timer stops _updateColorEffects from calling this again.
            RevertColor();
            m_flashTimer = 0.0f;
        }

        public override Renderer[] GetRenderersToSwap()
        {
            Renderer[] results;
            // RenderersToSwapOverride must be non-null. When it is empty, every child renderer
            // except particle renderers is used.
            if (m_unit.RenderersToSwapOverride.Length != 0)
            {
                results = m_unit.RenderersToSwapOverride;
            }
            else
            {
                results = m_unit.GetComponentsInChildren<Renderer>().Where((renderer) => { return (renderer as ParticleSystemRenderer) == null; }).ToArray();
            }

            return results;
        }

        public override void CreateYClipMaterialInstance()
        {
            // Each call replaces the swapper, so only the latest instance is restored by
            // ClearYClipMaterial.
            m_sinkSwapper = new MaterialSwapper();
            m_sinkSwapper.SetMaterialInstance(m_meshRenderers);
        }

        public override void SetYClipMaterial(string shaderName)
        {
            // Applies only on the mesh path with Y-clip enabled. _FinalDestination sits 0.1 below
            // the unit's current height, so a unit at y = 2 gets 1.9.
            if (DontUseAnimInstance && UseYClipMaterial)
            {
                ShaderHelper.SetShader(m_meshRenderers, shaderName);
                ShaderHelper.SetFloat(m_meshRenderers, "_Cutoff", 0.001f);
                ShaderHelper.SetFloat(m_meshRenderers, "_FinalDestination", m_unit.Position.y - 0.1f);
            }
        }

        public override void PreventYClipSet()
        {
            if (m_animInst != null)
            {
                m_animInst.ShouldSetYClip = false;
            }
        }

        public override void ClearYClipMaterial()
        {
            if(DontUseAnimInstance && UseYClipMaterial)
            {
                m_sinkSwapper.RestoreSharedMatMaterial();
            }
            if (m_animInst != null)
            {
                // Moves the AnimInst clip height far below any unit, which in effect turns the
                // clip off.
                m_animInst.YClipValue = -1000.0f;
            }
        }

        public override bool UsesYClip()
        {
            return UseYClipMaterial;
        }

        public override void LockFlashes(bool locked)
        {
            m_flashLocked = locked;
        }

        public override void RevertColor()
        {
            SetStatusColour(m_godColor, 0.0f);

            if (DontUseAnimInstance && m_swapper.IsInstanced)
            {
                m_swapper.RestoreSharedMatMaterial();
            }
        }

        public override void SetAnim(int animNameHashCode, float speed = 1, bool shouldForce = false)
        {
            // Repeats are compared with the pending hash, not the playing one, and shouldForce
            // lets a repeat through.
            if (shouldForce == false && animNameHashCode == m_pendingAnim)
            {
                return;
            }

            m_pendingAnim = animNameHashCode;

            m_unit.OnSetAnimCalled(animNameHashCode, speed, shouldForce);
        }

        public override Material GetSharedMaterial()
        {
            // m_meshRenderers is null when neither SkinnedRoot nor Visuals supplied renderers, and
            // this access needs it to be set.
            if (m_meshRenderers.Length > 0)
            {
                return m_meshRenderers[0].sharedMaterial;
            }
            else
            {
                return null;
            }
        }

        public override void RegisterForAnimationChange(AnimChangeHandler handler)
        {
            m_animChangedHandlers.Add(handler);
        }

        /// <summary>
        /// Unlike InternalSetAnim, this skips the change handlers and jumps straight to the state
        /// at animStartTime instead of going through triggers. AnimInst takes precedence over the
        /// Animator.
        /// </summary>
        public override void InternalOverrideAnim(int animNameHashCode, float animStartTime = 0, float speed = 1)
        {
            _endAnim(m_currentAnim);
            m_animStartTime = animStartTime;
            m_currentAnim = animNameHashCode;

            if (m_animInst != null)
            {
                m_animInst.BeginAnimations();
                // This may overwrite the m_currentAnim just assigned, so it must come after that
                // assignment. It also dereferences m_animInst, so it only belongs inside this
                // branch.
                _ensureBoolsForDirectAnim(animNameHashCode);
                m_animInst.SetAnimDirect(animNameHashCode, m_animStartTime);
            }
            else if (m_animator)
                m_animator.Play(animNameHashCode, -1, m_animStartTime);

            if (!m_frozen)
            {
                SetAnimationSpeed(speed);
            }
        }

        public override void InternalSetAnim(int animNameHashCode, float speed, bool shouldForce, float normalizedStartTime = 0.0f)
        {
            _endAnim(m_currentAnim);
            // Handlers receive (new hash, previous hash), because m_currentAnim still holds the
            // old value here. Null entries are skipped.
            for (int i = 0; i < m_animChangedHandlers.Count; ++i)
            {
                if (m_animChangedHandlers[i] != null)
                {
                    m_animChangedHandlers[i](animNameHashCode, m_currentAnim);
                }
            }

            m_animStartTime = normalizedStartTime;
            m_currentAnim = animNameHashCode;

            // m_animStartTime must be set before this call, since the Spawn case reads it.
            _startAnim(m_currentAnim);
            if (!m_frozen)
            {
                SetAnimationSpeed(speed);
            }
        }

        public override void SetAnimationSpeed(float speed, bool freeze = false)
        {
            m_frozen = freeze;

            // Non-master clients report the new frozen state to the Unit. The m_unit check uses
            // Unity's bool conversion, which also covers destroyed objects.
            if (!PhotonNetwork.isMasterClient && m_unit)
            {
                m_unit.ClientSetFrozen(m_frozen);
            }
            if (freeze || !m_frozen)
            {
                // When both back ends are present, both receive the speed.
                if (m_animator != null)
                {
                    m_animator.speed = speed;
                }

                if (m_animInst != null)
                {
                    m_animInst.SetAnimationSpeed(speed);
                }
            }
        }

        public override float GetAnimationSpeed()
        {
            // AnimInst-only units report 1 because AnimInst speed is not read back.
            if (m_animator != null)
            {
                return m_animator.speed;
            }
            else
            {
                return 1;
            }
        }

        public override void AddAnimEventListener(string eventName, IAnimEventListener listener)
        {
            // A list is created on first registration for each event name.
            if (!m_animEventListeners.ContainsKey(eventName))
            {
                m_animEventListeners.Add(eventName, new List<IAnimEventListener>());
            }

            var list = m_animEventListeners[eventName];

            // Registering the same listener twice for one event throws, while removing an unknown
            // one is silently ignored.
            if (list.Contains(listener))
            {
                throw new Exception("Trying to add the same anim event listener more than once");
            }

            list.Add(listener);
        }

        public override void RemoveAnimEventListener(string eventName, IAnimEventListener listener)
        {
            if (!m_animEventListeners.ContainsKey(eventName))
            {
                return;
            }

            var list = m_animEventListeners[eventName];

            if (!list.Contains(listener))
            {
                return;
            }

            list.Remove(listener);
        }

        public override void HideUnit()
        {
            // The mesh path toggles each renderer, and the AnimInst path toggles AnimInst
            // visibility instead.
            if (DontUseAnimInstance)
            {
                for (int i = 0; i < m_meshRenderers.Length; ++i)
                {
                    m_meshRenderers[i].enabled = false;
                }
            }
            else
            {
                if (m_animInst != null)
                {
                    m_animInst.Visible = false;
                }
            }
        }

        public override void PopOut(float time, AnimationCurve curve)
        {
            // Each call adds another ScaleOverTime component to the unit. When it finishes,
            // _scaleFinished spawns the pop-out effect.
            m_scaleOverTime = m_unit.gameObject.AddComponent<ScaleOverTime>();
            m_scaleOverTime.EndTime = time;
            m_scaleOverTime.Curve = curve;
            m_scaleOverTime.AddHandler(_scaleFinished);
            m_scalingOut = true;
        }

        public override void ShowUnit()
        {
            if (DontUseAnimInstance)
            {
                for (int i = 0; i < m_meshRenderers.Length; ++i)
                {
                    m_meshRenderers[i].enabled = true;
                }
            }
            else
            {
                if (m_animInst != null)
                {
                    m_animInst.Visible = true;
                }
            }
        }

        public override void HideVisuals()
        {
            if (m_healthBar != null)
            {
                // Unlike HideHealthBar, this also deactivates the unit indicator.
                m_healthBar.Hide();
            }

            if (m_unitIndicator != null)
            {
                m_unitIndicator.SetActive(false);
            }
        }

        public override void HideHealthBar()
        {
            if (m_healthBar != null)
            {
                m_healthBar.Hide();
            }
        }

        public override void ShowHealthBar()
        {
            if (m_healthBar != null)
            {
                m_healthBar.Show();
            }
        }

        public override void SetLevel(int level)
        {
            // Needs the health bar created in Awake.
            m_healthBar.Level = level;
        }

        public override string GetExplosionName()
        {
            // Throws if ExplosionPrefab is unset, so callers check HasExplosionPrefab first.
            return ExplosionPrefab.name;
        }

        public override float GetExplosionScale()
        {
            return ExplosionScale;
        }

        public override bool HasExplosionPrefab()
        {
            return ExplosionPrefab != null;
        }

        public override void ShowSpawnEffect()
        {
            if (SpawnEffectPrefab)
            {
                bool isNew = false;
                // Pools are looked up by prefab name. The effect returns to its pool after
                // SpawnEffectTime, through the delayed actions ticked in Update.
                var pool = ObjectPoolManager.GetPool(SpawnEffectPrefab.name);
                var obj = pool.Alloc(m_unit.GetPos(), Quaternion.identity, out isNew);

                m_delayedActions.Add(() =>
                {
                    pool.Free(obj);
                }, SpawnEffectTime);
            }
        }

        public override void TriggerSmallBloodSplatter(Vector3 fromPos, bool isLaunched, Vector3 oldPos)
        {
            if (BloodSplattersSmall == null || BloodSplattersSmall.Length == 0)
            {
                return;
            }

            // The integer Random.Range excludes its maximum, so any index from 0 to Length - 1 can
            // be picked.
            GameObject prefab = BloodSplattersSmall[UnityEngine.Random.Range(0, BloodSplattersSmall.Length)];
            _triggerBloodSplatter(fromPos, prefab, isLaunched, oldPos);
        }

        public override void TriggerLargeBloodSplatter(Vector3 fromPos, bool isLaunched, Vector3 oldPos)
        {
            if (BloodSplattersLarge == null || BloodSplattersLarge.Length == 0)
            {
                return;
            }

            GameObject prefab = BloodSplattersLarge[UnityEngine.Random.Range(0, BloodSplattersLarge.Length)];
            _triggerBloodSplatter(fromPos, prefab, isLaunched, oldPos);
        }

        public override float GetMovementAnimationOffset(float overrideSpeed = 0)
        {
            // The result is a playback multiplier. For example, a baseline of 2 with a path speed
            // of 3 gives 1.5, and overrideSpeed replaces the path speed when non-zero.
            float relativeSpeedToBaseline = WalkAnimationSpeedBaseline;

            if (relativeSpeedToBaseline == 0)
            {
                return 1;
            }

            if (overrideSpeed == 0)
            {
                return m_unit.PathGetSpeed() / relativeSpeedToBaseline;
            }

            return overrideSpeed / relativeSpeedToBaseline;
        }

        public override void Freeze(bool freeze)
        {
            // Goes through the Unit rather than calling SetAnimationSpeed here directly.
            if (freeze)
            {
                m_unit.SetAnimationSpeed(0, true);
            }
            else
            {
                m_unit.SetAnimationSpeed(1, false);
            }
        }

        public override void ManuallyTriggerAnimationEvent(string eventName)
        {
            _onAnimEventTriggered(eventName);
        }

        private void _scaleFinished()
        {
            if (PopOutEffectPrefab)
            {
                // DontDestroyOnLoad keeps the effect alive across scene loads.
                DontDestroyOnLoad(Instantiate(PopOutEffectPrefab, m_unit.GetPos(), Quaternion.identity));
            }
        }

        /// <summary>
        /// Only Walk and Channel are bools and need resetting. Triggers clear themselves.
        /// </summary>
        private void _endAnim(int animHashCode)
        {
            if (animHashCode == s_walkHash)
            {
                _setAnimBool(s_walkHash, false);
            }
            else if (animHashCode == s_channelHash)
            {
                _setAnimBool(s_channelHash, false);
            }
        }

        private void _setAnimTrigger(int nameHash)
        {
            if (m_animInst != null)
            {
                m_animInst.SetTrigger(nameHash);
            }

            if (m_animator != null)
            {
                m_animator.SetTrigger(nameHash);
            }
        }

        /// <summary>
        /// When AttackLoop is played directly, a different hash is recorded as current and a bool
        /// is queued on AnimInst. That makes later _endAnim and SetAnim comparisons see that hash.
        /// </summary>
        private void _ensureBoolsForDirectAnim(int nameHash)
        {
            if (nameHash == s_attackLoopToHash)
            {
                m_currentAnim = 1833220059;
                m_animInst.QueueSetBool(1833220059, true);
            }
        }

        private void _setAnimBool(int nameHash, bool val)
        {
            if (m_animInst != null)
            {
                m_animInst.SetBool(nameHash, val);
            }

            if (m_animator != null)
            {
                m_animator.SetBool(nameHash, val);
            }
        }

        private void _startAnim(int animHashCode)
        {
            // Maps the generic hashes to controller parameters. Hashes with no branch, Idle
            // included, are recorded as current but send nothing. The random pick needs at least
            // one attack trigger.
            if (animHashCode == s_attackHash && AttackAnimRandom)
            {
                _setAnimTrigger(m_attackTriggers[UnityEngine.Random.Range(0, m_attackTriggers.Count)]);
            }
            else if (animHashCode == s_attackHash)
            {
                _setAnimTrigger(m_attackTriggers[0]);
            }
            else if (animHashCode == s_attack2Hash)
            {
                _setAnimTrigger(m_attackTriggers[1]);
            }
            else if (animHashCode == s_attack3Hash)
            {
                _setAnimTrigger(m_attackTriggers[2]);
            }
            else if (animHashCode == s_deadHash)
            {
                _setAnimTrigger(s_deadHash);
            }
            else if (animHashCode == s_walkHash)
            {
                //Only set the walk bool to true.  Otherwise we send more than one set bool packet to watchers.
                _setAnimBool(s_walkHash, true);
            }
            else if (animHashCode == s_victoryHash)
            {
                _setAnimTrigger(s_victoryHash);
            }
            else if (animHashCode == s_defeatHash)
            {
                _setAnimTrigger(s_defeatHash);
            }
            else if (animHashCode == s_channelHash)
            {
                _setAnimBool(s_channelHash, true);
            }
            else if (animHashCode == s_chargeHash)
            {
                _setAnimTrigger(s_chargeHash);
            }
            else if (animHashCode == s_hitHash)
            {
                _setAnimTrigger(s_hitHash);
            }
            else if (animHashCode == s_summonHash)
            {
                _setAnimTrigger(s_summonHash);
            }
            else if (animHashCode == s_spawnHash)
            {
                if (m_animator != null)
                {
                    // Spawn is played directly from the stored start time, which is then reset to
                    // 0 once used.
                    m_animator.Play(s_spawnHash, -1, m_animStartTime);
                }

                if (m_animInst != null)
                {
                    m_animInst.BeginAnimations();
                    m_animInst.SetAnimDirect(s_spawnHash, m_animStartTime);
                }

                m_animStartTime = 0;
            }
            else if (animHashCode == s_chargeAttackHash)
            {
                _setAnimTrigger(s_chargeAttackHash);
            }
            else if (animHashCode == s_divebombHash)
            {
                _setAnimTrigger(s_divebombHash);
            }
            else if (animHashCode == s_launchHash)
            {
                _setAnimTrigger(s_launchHash);
            }
            else if (animHashCode == s_divebombEndHash)
            {
                _setAnimTrigger(s_divebombEndHash);
            }
            else if (animHashCode == s_landHash)
            {
                _setAnimTrigger(s_landHash);
            }
            else if (animHashCode == s_landEndHash)
            {
                _setAnimTrigger(s_landEndHash);
            }
        }

        public static void _cacheHashes()
        {
            // Each name is hashed through the global provider, so these hashes must match the ones
            // callers pass to SetAnim.
            s_idleHash = GlobalProviders.GetHashProvider().GetAnimHash("Idle");
            s_attackHash = GlobalProviders.GetHashProvider().GetAnimHash("Attack");
            s_attack2Hash = GlobalProviders.GetHashProvider().GetAnimHash("Attack2");
            s_attack3Hash = GlobalProviders.GetHashProvider().GetAnimHash("Attack3");
            s_deadHash = GlobalProviders.GetHashProvider().GetAnimHash("Dead");
            s_walkHash = GlobalProviders.GetHashProvider().GetAnimHash("Walk");
            s_victoryHash = GlobalProviders.GetHashProvider().GetAnimHash("Victory");
            s_defeatHash = GlobalProviders.GetHashProvider().GetAnimHash("Defeat");
            s_channelHash = GlobalProviders.GetHashProvider().GetAnimHash("Channel");
            s_chargeHash = GlobalProviders.GetHashProvider().GetAnimHash("Charge");
            s_hitHash = GlobalProviders.GetHashProvider().GetAnimHash("Hit");
            s_summonHash = GlobalProviders.GetHashProvider().GetAnimHash("Summon");
            s_spawnHash = GlobalProviders.GetHashProvider().GetAnimHash("Spawn");
            s_chargeAttackHash = GlobalProviders.GetHashProvider().GetAnimHash("ChargeAttack");
            s_divebombHash = GlobalProviders.GetHashProvider().GetAnimHash("Divebomb");
            s_launchHash = GlobalProviders.GetHashProvider().GetAnimHash("Launch");
            s_divebombEndHash = GlobalProviders.GetHashProvider().GetAnimHash("EndDivebomb");
            s_landHash = GlobalProviders.GetHashProvider().GetAnimHash("Land");
            s_landEndHash = GlobalProviders.GetHashProvider().GetAnimHash("EndLand");
            s_spectatorLandHash = GlobalProviders.GetHashProvider().GetAnimHash("SpectatorLand");
            s_attackLoopToHash = Animator.StringToHash("AttackLoop");
        }

        public virtual void OnAnimEventTriggered(string eventName)
        {
            _onAnimEventTriggered(eventName);
        }

        protected virtual void _onAnimEventTriggered(string eventName)
        {
            // Listeners run in registration order. Events with no registered listeners are
            // ignored.
            if (m_animEventListeners.ContainsKey(eventName))
            {
                var list = m_animEventListeners[eventName];

                for (int i = 0; i < list.Count; ++i)
                {
                    list[i].EventTriggered(eventName);
                }
            }
        }

        protected void _tryCreateHealthBar()
        {
            // The health bar is attached at HealthBarPosition and then scaled.
            m_healthBar = HealthBarBuilder.Instance.AddHealthBar(HealthBarPosition);
            m_healthBar.Scale = HealthBarScale;
        }

        protected void _removeHealthBar()
        {
            HealthBarBuilder.Instance.RemoveHealthBar(m_healthBar);
        }

        /// <summary>
        /// Registers for AnimInst events so they reach the listener lists. Non-empty Visuals
        /// override the SkinnedRoot meshes.
        /// </summary>
        private void _collectRenderers()
        {
            m_animInst = GetComponent<AnimInst>();
            if (m_animInst != null)
            {
                m_animInst.RegisterEventHandler(_onAnimEventTriggered);
            }

            if (SkinnedRoot != null)
            {
                m_meshRenderers = SkinnedRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
            }

            if (Visuals.Length > 0)
            {
                m_meshRenderers = Visuals;
            }
        }

        public void BeginAnimationsForClient()
        {
            if (m_animInst != null)
            {
                m_animInst.BeginAnimations();
            }
        }

        private void _updateUnitIndicator()
        {
            // Only colours the indicator while the unit has an owner god, is alive and has an
            // indicator object.
            if (m_unit.OwnerGod != null && !m_unit.IsDead() && m_unitIndicator)
            {
                m_unitIndicator.SetActive(true);
                m_indicatorSprite.color = m_unit.OwnerGod.GetColor();
            }
        }

        public override float GetCurrentAnimationTime()
        {
            if (m_animInst != null)
            {
                // Returns AnimInst's frame counter, or 0 for Animator-only units.
                return m_animInst.CurrentFrame;
            }
            else
            {
                return 0.0f;
            }
        }

        public override float GetDurationOfCurrentAnim()
        {
            if (m_animInst != null)
            {
                return m_animInst.GetCurrentAnimDuration();
            }
            else
            {
                // The Animator path reads the layer-0 state length and needs m_animator to be set.
                return m_animator.GetCurrentAnimatorStateInfo(0).length;
            }
        }

        private void _triggerBloodSplatter(Vector3 fromPos, GameObject prefab, bool isLaunched, Vector3 oldPos)
        {
            bool isNew = false;
            Vector3 pos = m_unit.GetPos();

            // launched units actually die with their position still set where they were when the host launched them
            if (isLaunched)
            {
                pos = oldPos;
            }

            var pool = ObjectPoolManager.GetPool(prefab.name);
            // Raised by 0.15 so the splatter spawns slightly above the unit's position.
            var bloodPos = pos + new Vector3(0, 0.15f, 0);
            var blood = pool.Alloc(bloodPos, Quaternion.identity, out isNew);

            Vector3 delta = pos - fromPos;
            // Skips the direction when the source is within 0.01 units, which avoids normalizing a
            // near-zero vector. Splatters are freed after one second.
            if (delta.sqrMagnitude > 0.0001f)
            {
                blood.transform.forward = delta.normalized;
            }

            m_delayedActions.Add(() =>
            {
                pool.Free(blood);
            }, 1.0f);
        }

        private void _updateColorEffects()
        {
            if (m_flashTimer > 0)
            {
                // Counts down by frame time, so a 0.2 s flash lasts about 0.2 s regardless of
                // frame rate.
                m_flashTimer -= Time.deltaTime;
                if (m_flashTimer <= 0.0f)
                {
                    ClearFlashes();
                }
            }
        }

        private void _switchToCorrectRendererIfNecessary()
        {
            // The AnimInst path hides the meshes and the skinned root, and the mesh path shows
            // them and disables AnimInst. If neither condition holds, nothing is toggled. When
            // SkinnedRoot is set, m_animator must also be set.
            if (!DontUseAnimInstance && m_animInst != null)
            {
                m_animInst.Enabled = true;
                if (m_meshRenderers != null)
                {
                    foreach (var renderer in m_meshRenderers)
                    {
                        renderer.enabled = false;
                    }
                }
                if (SkinnedRoot != null)
                {
                    SkinnedRoot.SetActive(false);
                    m_animator.enabled = false;
                }
            }
            else if (DontUseAnimInstance && SkinnedRoot != null)
            {
                if (m_animInst)
                {
                    m_animInst.Enabled = false;
                }
                if (m_meshRenderers != null)
                {
                    foreach (var renderer in m_meshRenderers)
                    {
                        renderer.enabled = true;
                    }
                }
                if(SkinnedRoot != null)
                {
                    SkinnedRoot.SetActive(true);
                    m_animator.enabled = true;
                }
            }
        }
    }
}
