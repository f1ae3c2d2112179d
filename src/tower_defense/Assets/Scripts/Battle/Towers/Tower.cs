/*
 * Runs a networked tower entity through its whole lifetime. OnReset lifts the tower above its
 * landing point, and Update drops it in and tracks Health against the starting value. As health
 * falls, the visuals and colliders sink in ten steps, and at zero health the tower switches to a
 * destroyed prefab. Damage, healing and repair change Health, and the server's value reaches
 * clients through NetSyncData that Update samples each frame. Debris, damage numbers,
 * highlighting, repair and audio hooks are sent as tower RPCs and carried out by the _rpc handlers
 * when they arrive. Placement finishes only in _godsReadyCallback, which turns the region ID read
 * at net instantiation into a region and calls OnSpawned.
 */
using Sirenix.Serialization;
using Sirenix.Utilities;
using System.Linq;
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Units;
using RALRENOR.Units.Data;
using RALRENOR.Util;
using UnityEngine;

namespace RALRENOR
{
    public abstract class Tower : Entity, IEntityHealth
    {
        /// <summary>
        /// Extra offset passed to _createDamageNumber each time a hit shows its damage number.
        /// </summary>
        public float DamageNumberOffset = 1.5f;
        /// <summary>
        /// Tint given to every debris cube spawned by _rpcTriggerDamageEffect.
        /// </summary>
        public Color BrickColor = new Color(0.55f, 0.5f, 0.45f);

        /// <summary>
        /// Current hit points. At or below 0.0001 the tower counts as destroyed, and on clients
        /// Update overwrites this value from the synced data.
        /// </summary>
        public float Health;
        /// <summary>
        /// Full sinkable height. At damage state s the visuals sink by Height * (1 - s / 10).
        /// </summary>
        public float Height;

        public Renderer[] Visuals;
        public Transform VisualsRoot;
        public GameObject DamagePFXPrefab;
        public Transform DestroyedVisualsPrefab;
        public ParticleSystem SlamPFXPrefab;
        public TowerHealthBar HealthBar;
        public RALRENOR.Audio.TowerAudioPlayer AudioPlayer;
        public GameObject DamageNumberPrefab;
        /// <summary>
        /// Height above the base that attackers aim at. GetVerticalTargetOffset lowers it by the
        /// current sink target.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("VerticalOffset")]
        public float VerticalTargetOffset;
        /// <summary>
        /// Height above the base that shots leave from. GetVerticalFiringOffset lowers it by the
        /// sink target in the same way.
        /// </summary>
        public float VerticalFiringOffset;
        protected Animator m_mainAnimator;
        public bool SpawnFacingOpponentHalf;
        /// <summary>
        /// Sink distance asked for by the current damage state. m_currentOffset animates toward it,
        /// and m_dropVel is the per-frame step, which grows while sinking.
        /// </summary>
        float m_targetOffset;
        float m_currentOffset;
        float m_dropVel;
        /// <summary>
        /// Ranges from 1 to MAX_DAMAGE_STATE. OnReset sets it to the maximum, so a tower at full
        /// health triggers no state change.
        /// </summary>
        protected int m_currentDamageState;
        AudioSource m_audioSource;
        bool m_hasLanded;
        /// <summary>
        /// Distance fallen per frame during the drop-in. It grows by one unit for each second of
        /// frame time.
        /// </summary>
        float m_initalSpawnVel;
        bool m_isHighlighted;
        CapsuleCollider[] m_collider;
        /// <summary>
        /// Y center of the first capsule collider, taken in Awake. It is the base center for every
        /// collider while sinking.
        /// </summary>
        float m_colliderYInitialOffset;
        float m_elapsedHighlightTime;
        MaterialSwapper m_swapper;
        /// <summary>
        /// Set by _setInitialHealth. It is the denominator of every health percentage and the value
        /// the Repair handler restores.
        /// </summary>
        protected float m_originalHealth;
        /// <summary>
        /// Landing position recorded in OnReset before the tower is lifted. Position and
        /// GetLandingPosition report it even while the tower is still falling.
        /// </summary>
        protected Vector3 m_finalDestination;
        protected Region m_region;
        RadiusIndicator m_inRangeIndicator;
        /// <summary>
        /// Ten stages, each covering ten percent of starting health.
        /// </summary>
        const int MAX_DAMAGE_STATE = 10;
        protected Transform m_destroyedState;
        /// <summary>
        /// Region ID read in _onNetInstantiate; it stays -1 until then.
        /// </summary>
        int m_regionID = -1;
        /// <summary>
        /// Sentinel below any real landing height, so the first Update always writes
        /// _FinalDestination to the shader.
        /// </summary>
        float m_lastFinalDestinationSetOnShader = -10000f;
        /// <summary>
        /// Shared materials captured in Awake and put back in OnReset, which drops the team-color
        /// and highlight swaps from the previous life.
        /// </summary>
        Material[] m_originalMaterials;

        enum NetSyncSlot
        {
            Health,
        }

        /// <summary>
        /// IDs written by _getRPCWriter/_sendRPC and switched on in _onRPCEvent.
        /// </summary>
        protected enum TowerRPC : byte
        {
            TriggerDamageEffect = 0,
            PlayHook = 1,
            Repair = 2,
            Repaired = 3,
            Highlight = 4,
            TOWER_RPC_END = 5,

            NUM_TOWER_RPCs = TOWER_RPC_END,
        }

        /// <summary>
        /// Initialization that occurs when the GameObject that the MonoBehaviour's script is attached to is created OR recreated.
        /// For creation only Awake is called. For recreation only OnReset is called.
        /// Use this method for caching GameObject references since it is only called once when the GameObject is created.
        /// </summary>
        public override void Awake()
        {
            m_audioSource = GetComponent<AudioSource>();
            base.Awake();
            m_mainAnimator = VisualsRoot.GetComponent<Animator>();

            // Every child capsule collider is gathered here; later they are enabled, recentered
            // and disabled together.
            m_collider = GetComponentsInChildren<CapsuleCollider>();
            if(m_collider.Length > 0)
            {
                m_colliderYInitialOffset = m_collider[0].center.y;
            }

            m_originalMaterials = new Material[Visuals.Length];
            for (int i = 0; i < Visuals.Length; i++)
            {
                m_originalMaterials[i] = Visuals[i].sharedMaterial;
            }
        }

        /// <summary>
        /// Gives the visuals their own material instances and sets _FinalDestination slightly below
        /// the landing height. _setHighlight later relies on the swapper created here.
        /// </summary>
        void _createInstanceForTowerSink()
        {
            m_swapper = new MaterialSwapper();
            m_swapper.SetMaterialInstance(Visuals);

            ShaderHelper.SetFloat(Visuals, "_FinalDestination", m_finalDestination.y - 0.2f);
        }

        /// <summary>
        /// for objects that are being returned to the pool (e.g. units). Called when the gameobject is recreated from a pool
        /// https://docs.unity3d.com/ScriptReference/Object.html
        /// </summary>
        public override void OnReset(bool reincarnated)
        {
            base.OnReset(reincarnated);

            // Any destroyed-state prefab left from the previous life is removed before the tower
            // is reused.
            if (m_destroyedState != null)
                Destroy(m_destroyedState.gameObject);
            m_initalSpawnVel = UnityEngine.Random.Range(0.0f, 1.0f);
            m_currentDamageState = MAX_DAMAGE_STATE;
            m_currentOffset = m_targetOffset = 0;
            m_isHighlighted = false;
            m_dropVel = 0;
            m_hasLanded = false;
            m_initalSpawnVel = 0;
            m_regionID = -1;
            m_isHighlighted = false;
            m_elapsedHighlightTime = 0;
            m_originalHealth = 0;
            m_region = null;
            // Health is computed here without the owner's room delta. OnSpawned computes it again
            // once OwnerGod is known.
            _setInitialHealth();
            if (m_inRangeIndicator != null)
            {
                // The range indicator is rebuilt on every reset, replacing the old instance, and
                // is sized to FootprintRange.
                Destroy(m_inRangeIndicator.gameObject);
            }

            var indicator = Instantiate(Maps.Map.Instance.Config.RadiusIndicatorPrefab);
            indicator.transform.SetParent(transform, false);
            m_inRangeIndicator = indicator.GetComponent<RadiusIndicator>();
            m_inRangeIndicator.IgnoreInvalidMode = true;
            m_inRangeIndicator.CacheMaterial(GetSheetName());
            m_inRangeIndicator.SetRadius(0.0f, CurrentBattleStats.FootprintRange);
            m_inRangeIndicator.Hide();

            m_verticalTargetOffset = VerticalTargetOffset;
            m_verticalFiringOffset = VerticalFiringOffset;

            // The pooled position becomes the landing point, and the tower is lifted 4 to 5 units
            // above it to fall back in _updateEntranceDropIn.
            m_finalDestination = transform.position;
            float dropMinTime = 4.0f, dropMaxTime = 5.0f;
            // While spectating a game in progress, outside faction choice and preparation, the
            // lift is zero, so the tower lands within a frame or two.
            if (Net.GameManager.Instance.IsGameInProgress()
                && Player.LocalPlayer.IsSpectating 
                && Net.GameManager.Instance.GameState != Net.GameManager.State.DisplayingFactionChoices 
                && Net.GameManager.Instance.GameState != Net.GameManager.State.PrepareForWar)
            {
                //drop fast if we're spectating 
                dropMinTime = dropMaxTime = 0;
            }
            transform.position = m_finalDestination + UnityEngine.Vector3.up * UnityEngine.Random.Range(dropMinTime, dropMaxTime);

            // Colliders may have been disabled by _switchToDestroyedState or moved by sinking, so
            // they are re-enabled and recentered.
            if (m_collider != null)
            {
                for (int i = 0; i < m_collider.Length; ++i)
                {
                    m_collider[i].enabled = true;
                    m_collider[i].center = new UnityEngine.Vector3(0, m_colliderYInitialOffset, 0);
                }
            }

            VisualsRoot.gameObject.SetActive(true);
            if (HealthBar != null)
            {
                HealthBar.Show();
            }
            var unitSlots = GetComponent<UnitSlots>();
            if(unitSlots != null)
            {
                unitSlots.OnReset(m_finalDestination);
            }
            // Every tower type except the flag tower starts hidden.
            if(!this.IsType(EntityType.FlagTower))
                ShouldInitiallyHide = true;
            if (m_originalMaterials != null)
            {
                for (int i = 0; i < Visuals.Length; ++i)
                {
                    Visuals[i].sharedMaterial = m_originalMaterials[i];
                }
            }
        }

        void _setInitialHealth()
        {
            // Starting health is the stat's initial value, plus the room's health delta for this
            // card when an owner exists. Health and m_originalHealth both receive it, so the tower
            // starts at 100%.
            var maxHealth = CurrentBattleStats.InitialHealth();
            if (OwnerGod)
            {
                maxHealth += GameStates.ActiveRoomState.Instance.GetHealthDelta(CardName, OwnerGod.IsAI());
            }

            m_originalHealth = Health = maxHealth;
        }

        /// <summary>
        /// for objects that are being returned to the pool (e.g. units). Called when the gameobject is returned to the pool, not on Destroy
        /// https://docs.unity3d.com/ScriptReference/Object.html
        /// </summary>
        public override void OnReturnToPool()
        {
            // The active audio loop is stopped before the tower goes back to the pool.
            AudioPlayer.Play(Audio.TowerAudioPlayer.Hook.StopActiveLoop, m_audioSource, gameObject);
            base.OnReturnToPool();
            _cleanup();
        }

        void _cleanup()
        {
            if (m_destroyedState)
            {
                Destroy(m_destroyedState.gameObject);
            }
        }

        public override void OnDestroy()
        {
            _cleanup();
            base.OnDestroy();
        }

        

        public CapsuleCollider GetSightblockCollider()
        {
            // Returns the first child capsule collider on layer 29, or null when there is none.
            var sightblocks = GetComponentsInChildren<CapsuleCollider>()
                .Where(collider => collider.gameObject.layer == 29).ToArray();

            if (sightblocks.Length > 0)
            {
                return sightblocks[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// removes the gameobject from the pool and the scene
        /// </summary>
        public override void DestroyEntity()
        {

        }

        public override float GetVerticalTargetOffset()
        {
            // Uses the sink target, not the animated offset. Aiming therefore moves to the final
            // sunken height as soon as the damage state changes.
            return VerticalTargetOffset - m_targetOffset;
        }

        public override float GetVerticalFiringOffset()
        {
            return VerticalFiringOffset - m_targetOffset;
        }

        //this is so towers will always destroy the game object upon resetting. When the destructible state reaches 0 it is destroyed immediately
        public void DestroyEntityAndGameObject()
        {
            // The destroyed-state prefab is a separate object, so it is removed before this
            // GameObject is destroyed or pooled.
            if (m_destroyedState && m_destroyedState.gameObject)
                Destroy(m_destroyedState.gameObject);
            DestroyOrReturnToPool();
        }

        #region Events
        public override void Update()
        {
            // The shader is written only when the landing height differs from the last value
            // written.
            if (m_lastFinalDestinationSetOnShader != m_finalDestination.y)
            {
                //it is possible that Initialize() is called from server before awake is called in the client. thus this is needed.
                m_lastFinalDestinationSetOnShader = m_finalDestination.y;   
                ShaderHelper.SetFloat(Visuals, "_FinalDestination", m_finalDestination.y - 0.2f);
            }
            base.Update();

            // Clients pull the server's health before the state updates below read it.
            if (!IsServer())
            {
                _updateFromSyncedData();
            }

            _updateEntranceDropIn();

            // A destroyed tower runs the one-time teardown. A living one updates its health bar,
            // damage state and sink animation.
            if (IsDestroyed())
            {
                _updateStateDestroyed();
            }
            else
            {
                _updateStateActive();
            }
            if( !Instantiated )
                return;
            if (m_isHighlighted)
            {
                var _ = OwnerGod;
                // The phase advances at the local player's HighlightSpeed. The sine is mapped to
                // 0..1 and then onto [HighlightMinBias, HighlightMaxBias], so phase 0 gives the
                // midpoint of that range.
                m_elapsedHighlightTime += Time.deltaTime * Player.LocalPlayer.HighlightSpeed;
                var highlightCurveOutput = (Mathf.Sin(m_elapsedHighlightTime) + 1) / 2;
                _setHighlightBias(highlightCurveOutput *
                    (Player.LocalPlayer.HighlightMaxBias - Player.LocalPlayer.HighlightMinBias) +
                    Player.LocalPlayer.HighlightMinBias);
            }
        }
        #endregion

        #region Interface


        public void ShowInRangeRadius()
        {
            m_inRangeIndicator.Show();
        }

        public void HideInRangeRadius()
        {
            m_inRangeIndicator.Hide();
        }

        public void ShowValidTargetIndicator()
        {
            // Replaces the footprint radius set in OnReset with a fixed radius of 0.4.
            m_inRangeIndicator.SetRadius(0.0f, 0.4f, false, false, true);
            m_inRangeIndicator.Show();
        }

        public void HideValidTargetIndicator()
        {
            m_inRangeIndicator.SetRadius(0.0f, 0.0f, false, false, true);
            m_inRangeIndicator.Hide();
        }


        /// <summary>
        /// By default a tower has no target; subclasses that fire override this.
        /// </summary>
        public virtual Entity GetBestTarget()
        {
            return null;
        }

        protected override bool _onNetInstantiate(GameNetReader reader)
        {
            base._onNetInstantiate(reader);
            // Kept for _godsReadyCallback, which resolves it to a region once gods are ready.
            m_regionID = reader.ReadRegionId();
            return true;
        }

        protected override bool _onNetSerialize(GameNetWriter writer)
        {
            // Only health is sent from the server.
            writer.WriteHealth(Health);
            return true;
        }

        protected override bool _onNetDeserialize(GameNetReader reader)
        {
            // A new sync buffer is built from the previous one with the received health as a point
            // sample, then swapped in.
            var newSyncData = NetSyncData.Alloc(m_syncData);
            newSyncData.SetValue((int)NetSyncSlot.Health, reader.ReadHealth(), NetSyncData.SampleType.Point);
            m_syncData = newSyncData;
            return true;
        }

        private void _updateFromSyncedData()
        {
            if(m_syncData == null) return;
            // The interpolation position comes from the current heartbeat delta.
            float lerp = NetManager.Instance.CurrHeartbeatDelta;
            Health = m_syncData.GetFloatValue((int)NetSyncSlot.Health, lerp);
        }

        public override Vector3 Position { get { return m_finalDestination; } }

        public override bool IsDestroyed()
        {
            // The small threshold counts tiny floating-point remainders as destroyed.
            return (Health <= 0.0001f);
        }

        public override void Die()
        {
            // Only health is zeroed here. The teardown follows on the next Update through
            // _updateStateDestroyed.
            Health = 0f;
        }

        public override void TakeDamage(God attackerGod, Vector3 pos, float damage, bool isExplosive, float explosionRange = 0.0f, float explosionForce = 0.0f, EntityType entityType = EntityType.Invalid, bool ignoreInvulnerability = false, UnitKeywordStats attackerKeywordStats = null, bool ignoreArmor = false)
        {
            // Damage is ignored while the owner isn't fighting or the tower has the Invulnerable
            // modifier.
            if (!OwnerIsFighting || Modifiers.Invulnerable)
                return;
            if(UserInfo.Current.NoDamage) { damage = 0f;  }
            // Armor subtracts a flat DamageReduction, and the result is floored at zero. For
            // example, damage 8 against a reduction of 10 becomes 0.
            if (!ignoreArmor)
            {
                damage -= CurrentKeywordStats.DamageReduction;
            }
            if(damage <= 0.0f)
            {
                damage = 0.0f;
            }
            bool wasAlive = Health > 0.0f;
            // Health actually removed, capped by what remained. With Health 3 and damage 10 this
            // gives 3, and Health ends at -7.
            float prevHealthAmount = Mathf.Min(damage, Mathf.Max(Health, 0.0f));
            Health -= damage;
            // One debris cube plus one more per 5 damage. For example, damage 23 gives 1 + 4 = 5
            // cubes.
            var numSamples = 1 + (int)(damage / 5.0f);

            {
                var writer = _getRPCWriter((int)TowerRPC.TriggerDamageEffect);
                writer.WriteEffectPosition3d(pos);
                writer.WriteVarInt(numSamples);
                writer.WriteDamage(damage);
                _sendRPC((int)TowerRPC.TriggerDamageEffect);
            }

            // The death callback fires only on the hit that takes health from above zero to zero
            // or below, so it fires once per life.
            if (wasAlive && Health <= 0.0f && m_callbackFunctions[(int)EntityCallbackType.DEATH] != null)
                _invokeCallback(EntityCallbackType.DEATH, entityType, 1f * CurrentBattleStats.ExpKillModifier);
            // Damage experience scales with the health actually removed, not the raw damage.
            if (m_callbackFunctions[(int)EntityCallbackType.RECEIVED_DAMAGE] != null)
                _invokeCallback(EntityCallbackType.RECEIVED_DAMAGE, entityType, prevHealthAmount * CurrentBattleStats.ExpDamageModifier);
            Audio.CombatImpactAudioManager.Instance.PlayAudioEvent(entityType, this);
        }

        public override void TakeDamageOverTime(God attackingGod, Vector3 pos, float damage, EntityType entityType)
        {
            // Same flow as TakeDamage, but without the fighting, invulnerability and armor steps,
            // without flooring damage at zero, without impact audio, and reporting through
            // RECEIVED_DOT_DAMAGE.
            if (UserInfo.Current.NoDamage) { damage = 0f; }
            bool wasAlive = Health > 0.0f;
            float prevHealthAmount = Mathf.Min(damage, Mathf.Max(Health, 0.0f));
            Health -= damage;

            int numSamples = 1 + (int)(damage / 5.0f);

            {
                var writer = _getRPCWriter((int)TowerRPC.TriggerDamageEffect);
                writer.WriteEffectPosition3d(pos);
                writer.WriteVarInt(numSamples);
                writer.WriteDamage(damage);
                _sendRPC((int)TowerRPC.TriggerDamageEffect);
            }

            if (wasAlive && Health <= 0.0f && m_callbackFunctions[(int)EntityCallbackType.DEATH] != null)
                _invokeCallback(EntityCallbackType.DEATH, entityType, 1.0f * CurrentBattleStats.ExpKillModifier);
            if (m_callbackFunctions[(int)EntityCallbackType.RECEIVED_DOT_DAMAGE] != null)
                _invokeCallback(EntityCallbackType.RECEIVED_DOT_DAMAGE, entityType, prevHealthAmount * CurrentBattleStats.ExpDamageModifier);
        }

        public override void Heal(God fromGod, float healthBack, EntityType byType)
        {
            Health += healthBack;
            // Health is capped at MaxHealth from battle stats. The callback still receives the
            // requested healthBack, not the amount applied.
            if (Health >= CurrentBattleStats.MaxHealth)
                Health = CurrentBattleStats.MaxHealth;

            if (m_callbackFunctions[(int)EntityCallbackType.RECEIVED_HEALING] != null)
                _invokeCallback(EntityCallbackType.RECEIVED_HEALING, byType, healthBack);
        }

        public virtual void OnSpawned(Region region)
        {
            // Registers with the region and the entity manager. Health is recomputed now that
            // OwnerGod can add the room delta.
            m_region = region;
            m_region.AddTower(this);
            EntityManager.Instance.AddEntity(this);
            _setInitialHealth();

            //only need visuals for my own flag tower or for this flag tower watching a replay/spectating
            if (OwnerGod != null && OwnerGod.IsLocalPlayer() == false && this.IsType(EntityType.FlagTower) == false && !UnitViewerState.InUnitViewer)
            {
                gameObject.SetActive(false);
            }
        }

        public override DamageableMaterial GetDamageableMaterial()
        {
            return DamageableMaterial.Stone;  
        }

        public virtual void ShowTacticalViewElements()
        {
        }

        public virtual void HideTacticalViewElements()
        {
        }

        public override void SetHighlighted(bool isHighlighted)
        {
            // An RPC is sent only when the state would change. m_isHighlighted itself is updated
            // by the Highlight handler when the RPC arrives.
            if (m_isHighlighted != isHighlighted)
            {
                var writer = _getRPCWriter((int)TowerRPC.Highlight);
                writer.WriteBool(isHighlighted);
                _sendRPC((int)TowerRPC.Highlight);
            }
        }
        #endregion

        #region Public

        public void Repair()
        {
            // The health reset happens in the Repair handler, which then sends Repaired carrying
            // the new value.
            _sendRPC((int)TowerRPC.Repair);
        }

        public bool HasFullHealth()
        {
            // Being within 0.01 of starting health counts as full.
            return Mathf.Abs(Health - m_originalHealth) < 0.01f;
        }

        public float GetOriginalHealth()
        {
            return m_originalHealth;
        }

        public override Vector3 PredictPositionAfterTime(float time)
        {
            // Towers don't move, so the prediction is the current position.
            return GetPos();
        }

        public override void OnDrawGizmosSelected()
        {
            base.OnDrawGizmosSelected();
            _drawGizmos();
        }

        public God GetOwnerGod()
        {
            return OwnerGod;
        }

        /// <summary>
        /// Used to prevent spawning of units until the tower has landed
        /// </summary>
        /// <returns></returns>
        public bool HasLanded()
        {
            return m_hasLanded;
        }

        public float GetHealth()
        {
            return Health;
        }

        public float GetHealthPercent()
        {
            // Fraction of starting health; it can go negative after overkill.
            return Health / m_originalHealth;
        }

        public override Bounds GetBounds()
        {
            // Returns the first collider's bounds, or a 0.1-unit box at the position when there
            // are no colliders.
            if (m_collider.Length > 0)
            {
                return m_collider[0].bounds;
            }
            else
            {
                var pos = GetPos();
                var thin = new Vector3(0.1f, 0.1f, 0.1f);
                return new Bounds(pos, thin);
            }
        }

        public Vector3 GetLandingPosition()
        {
            return m_finalDestination;
        }

        /// <summary>
        /// 10% from the bottom to be safe
        /// </summary>
        /// <returns></returns>
        public float GetLowestAimingSpotOffset()
        {
            float safePercent = 0.9f;
            float damagedOffset = Height * (1.0f - safePercent);
            // For example, Height 2 and VerticalTargetOffset 1.5 give 1.5 - 0.2 = 1.3.
            return VerticalTargetOffset - damagedOffset;
        }
        #endregion

        #region Protected
        protected override void _onOwnerChanged(God oldOwner, God newOwner)
        {
            // Clearing the owner, or setting the same owner again, changes nothing.
            if (newOwner == null || oldOwner == newOwner)
                return;

            SingletonBehaviour<MaterialCacheManager>.Instance.CacheMaterialOnRenderers(Visuals, OwnerGod.GetColor().ToString());
            TeamColors.SetTeamColorOnRenderers(Visuals, OwnerGod.GetColor());   //we cache the color materials before setting apples to apples
            _createInstanceForTowerSink(); //we have to set owner god before calling this
            if (HealthBar != null)
            {
                HealthBar.SetColor(OwnerGod.GetColor());
            }
        }

        protected override void _godsReadyCallback()
        {
            base._godsReadyCallback();

            Region region = RegionManager.Instance.GetRegionWithID(m_regionID);
            OnSpawned(region);
        }

        protected virtual void _switchToDestroyedState()
        {
            // Hides the living visuals, spawns the destroyed prefab once at the landing point
            // (kept across scene loads), and disables every collider.
            VisualsRoot.gameObject.SetActive(false);

            if (m_destroyedState == null)
            {
                m_destroyedState = Instantiate(DestroyedVisualsPrefab, m_finalDestination, Quaternion.identity);
                DontDestroyOnLoad(m_destroyedState);
            }
            foreach (var collider in m_collider)
            {
                collider.enabled = false;
            }

            var dps = Instantiate(DamagePFXPrefab);
            DontDestroyOnLoad(dps);
            dps.transform.position = GetPos();
            // Sent through _playAudioHook, so the stop takes effect only when sent from the master
            // client.
            _playAudioHook(Audio.TowerAudioPlayer.Hook.StopActiveLoop);
        }

        protected virtual void _switchToNewDamageStateIfNeeded(int damageState)
        {
            if (m_currentDamageState == damageState)
                return;


            // For example, state 4 with Height 2 gives safePercent 0.4 and a sink target of 2 *
            // 0.6 = 1.2. The speed restarts at zero, so each new drop accelerates from rest.
            float safePercent = damageState / (float)MAX_DAMAGE_STATE;
            float damagedOffset = Height * (1.0f - safePercent);
            m_targetOffset = damagedOffset;
            m_dropVel = 0;

            // A rising state, after healing or repair, snaps the visuals up at once instead of
            // animating.
            if (damageState > m_currentDamageState)
            {
                m_currentOffset = damagedOffset;
            }
            m_currentDamageState = damageState;

            // A burst of damage particles, removed after 2 seconds.
            var dps = Instantiate(DamagePFXPrefab);
            DontDestroyOnLoad(dps);
            dps.transform.position = GetPos();
            Destroy(dps, 2);
        }

        void _setHighlight(bool highlight)
        {
            if (m_isHighlighted == highlight)
                return;

            //do not zero out elapsed time, it causes the fade to restart from low intensity to high intensity and it feels weird
            m_isHighlighted = highlight;

            if (highlight)
            {
                // Material instancing and the highlight swap happen only when the swapper is not
                // already instanced. Each renderer then shows the local player's
                // HighlightMaterial, whose _Bias is pulsed in Update.
                if (!m_swapper.IsInstanced)
                {
                    m_swapper.SetMaterialInstance(Visuals);
                    for (int i = 0; i < Visuals.Length; i++)
                    {
                        Visuals[i].sharedMaterial = Player.LocalPlayer.HighlightMaterial;
                    }
                    m_elapsedHighlightTime = 0;
                }
            }
            else
            {
                // Unhighlighting goes back to the shared materials through the swapper.
                m_swapper.RestoreSharedMatMaterial();
            }
        }

        void _setHighlightBias(float bias)
        {
            for (int i = 0; i < Visuals.Length; i++)
            {
                Visuals[i].sharedMaterial.SetFloat("_Bias", bias);
            }
        }

        void _updateEntranceDropIn()
        {
            // Each frame the tower falls by m_initalSpawnVel, and that speed grows with frame
            // time. When it passes the landing height, it snaps to that height, plays the slam and
            // loop audio, spawns slam particles and sets m_hasLanded. After that, this method does
            // nothing.
            if (!m_hasLanded)
            {
                Vector3 pos = transform.position;
                pos.y -= m_initalSpawnVel;
                m_initalSpawnVel += 1 * Time.deltaTime; // gravity

                if (pos.y < m_finalDestination.y)
                {
                    pos.y = m_finalDestination.y;
                    AudioPlayer.Play(Audio.TowerAudioPlayer.Hook.SpawnSlam, m_audioSource, gameObject);
                    AudioPlayer.Play(Audio.TowerAudioPlayer.Hook.StartActiveLoop, m_audioSource, gameObject);
                    if (SlamPFXPrefab != null)
                    {
                        var sys = Instantiate(SlamPFXPrefab);
                        DontDestroyOnLoad(sys);
                        sys.transform.position = pos;
                    }
                    m_hasLanded = true;
                }

                transform.position = pos;
            }
        }

        void _updateStateDestroyed()
        {
            // The destroyed prefab created by _switchToDestroyedState acts as the guard that makes
            // this teardown run once.
            if (m_destroyedState == null)
            {
                _switchToDestroyedState();
                if (!(this is FlagTower))
                {
                    EntityManager.Instance.FlagTowerRemainsForDestruction(this);
                }
                EntityManager.Instance.OnEntityDestroyed(this);
                // Only the local owner lowers its alive-unit count, and always by one.
                if (OwnerGod != null && OwnerGod.IsLocalPlayer())
                    OwnerGod.ReduceUnitpopAlive(NetId, SpreadsheetName, 1);

                if (HealthBar != null)
                {
                    HealthBar.Hide();
                }
                DestroyEntity();
            }
        }

        void _updateStateActive()
        {
            // Order matters: the health bar, then the damage state derived from health, then the
            // sink animation toward the new target.
            _updateHealthBar();
            _switchToNewDamageStateIfNeeded(_getCurrentDamageStageFromHealth());
            _updateDamagedAnim();
        }

        void _updateDamagedAnim()
        {
            // While sinking, the visuals shake by up to ±1.5 degrees on X and Z. The offset grows
            // by a per-frame speed that rises 0.005 each frame and is clamped at the target.
            if (m_currentOffset < m_targetOffset)
            {
                float shakeRotMax = 1.5f;
                float randX = UnityEngine.Random.Range(-shakeRotMax, shakeRotMax);
                float randZ = UnityEngine.Random.Range(-shakeRotMax, shakeRotMax);
                VisualsRoot.transform.localRotation = Quaternion.Euler(randX, 0, randZ);
                m_currentOffset += m_dropVel;
                m_dropVel += 0.005f;

                if (m_currentOffset >= m_targetOffset)
                {
                    m_currentOffset = m_targetOffset;
                }
            }
            else
            {
                VisualsRoot.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            }
            // The visuals and every collider center move down by the same offset, and the
            // colliders keep their initial Y center on top of it.
            var offsetVec = new Vector3(0, -m_currentOffset, 0);
            VisualsRoot.localPosition = offsetVec;
            offsetVec.y += m_colliderYInitialOffset;

            for (var i = 0; i < m_collider.Length; ++i)
            {
                m_collider[i].center = offsetVec;
            }
        }

        void _updateHealthBar()
        {
            float healthPercent = Health / m_originalHealth;

            if (HealthBar != null)
            {
                HealthBar.SetHealthAsPercentage(healthPercent);
            }
        }

        int _getCurrentDamageStageFromHealth()
        {
            // Integer division maps health to a stage from 1 to 10. For example, 37% gives 1 + 3 =
            // 4; 100% gives 11, clamped to 10; 0% gives 1; and -15% gives 0, clamped to 1.
            int healthPercent = (int)((Health / m_originalHealth) * 100);
            return Mathf.Clamp(1 + healthPercent / MAX_DAMAGE_STATE, 1, MAX_DAMAGE_STATE);
        }

        void _drawGizmos()
        {
            // Editor gizmo: lists each active status effect with its attribute modifiers at the
            // position, then marks the firing height and target height with spheres.
            var text = "";
            foreach(var status in m_statusEffectManager.ActiveStatusEffects)
            {
                text += "\n" + status.EffectName + ":" + status.TowerAttributeModifiers.ToCSV();
            }
            DrawUtil.DrawString(text, GetPos());
            var pos = transform.position;

            var firePos = pos;
            firePos.y += VerticalFiringOffset;
            var targetPos = pos;
            targetPos.y += VerticalTargetOffset;

            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(firePos, 0.05f);

            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(targetPos, 0.1f);

            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(targetPos, 0.05f);

            Gizmos.color = Color.red;
            Gizmos.DrawSphere(targetPos, 0.03f);
        }

        protected void _playAudioHook(Audio.TowerAudioPlayer.Hook hook)
        {
            // Only the master client sends audio hooks. Playback happens in _rpcPlayHook wherever
            // the RPC arrives.
            if (PhotonNetwork.isMasterClient)
            {
                var writer = _getRPCWriter((int)TowerRPC.PlayHook);
                writer.WriteByte((byte)hook);
                _sendRPC((int)TowerRPC.PlayHook);
            }
        }
        #endregion

        #region Private - Events

        #region Net
        protected override bool _onRPCEvent(byte eventId, GameNetReader data)
        {
            // Base RPCs are handled first; unknown IDs return false.
            if (base._onRPCEvent(eventId, data))
                return true;
            switch ((TowerRPC)eventId)
            {
                case TowerRPC.TriggerDamageEffect:
                    {
                        var attackerPos = data.ReadEffectPosition3d();
                        var numTimes = data.ReadVarInt();
                        var damage = data.ReadDamage();
                        _rpcTriggerDamageEffect(attackerPos, numTimes, damage);
                    }
                    return true;
                case TowerRPC.PlayHook:
                    _rpcPlayHook((Audio.TowerAudioPlayer.Hook)data.ReadByte());
                    return true;
                case TowerRPC.Highlight:
                    _rpcHighlight(data.ReadBool());
                    return true;
                case TowerRPC.Repair:
                    _rpcRepair();
                    return true;
                case TowerRPC.Repaired:
                    var newHealth = data.ReadHealth();
                    _rpcRepaired(newHealth);
                    return true;
            }
            return false;
        }

        void _rpcHighlight(bool highlight)
        {
            _setHighlight(highlight);
        }

        void _rpcTriggerDamageEffect(Vector3 attackerPos, int numTimes, float damage)
        {
            // Rejects debris counts above 300, which TakeDamage produces from 1500 damage upward.
            if(numTimes > 300)
            {
                Debug.LogError("error in _rpcTriggerDamageEffect, numTimes too large:" + numTimes);
                return;
            }

            for(int i = 0; i < numTimes; ++i)
            {
                // Each cube starts 0.24 units from the tower toward the attacker, turned up to 25
                // degrees about Y. It is raised by the health fraction times 0.266–0.624, so
                // debris flies from lower as the tower sinks. It is thrown by an impulse of 7.5–12
                // along that direction plus 0.6 upward and removed after 1.5 seconds.
                float collisionDistance = 0.24f;
                float minHeight = 0.266f;
                float maxHeight = 0.624f;
                var pfx = GameObject.CreatePrimitive(PrimitiveType.Cube);
                var pos = transform.position;
                var direction = (attackerPos - pos).normalized * collisionDistance;
                pos += Quaternion.Euler(new Vector3(0, UnityEngine.Random.Range(-25f, 25f), 0)) * direction;
                pos.y += (Health / m_originalHealth) * UnityEngine.Random.Range(minHeight, maxHeight);
                pfx.transform.position = pos;
                pfx.transform.localScale = new Vector3(UnityEngine.Random.Range(0.05f, 0.09f), UnityEngine.Random.Range(0.05f, 0.09f), UnityEngine.Random.Range(0.05f, 0.09f));
                var physics = pfx.AddComponent<Rigidbody>();
                pfx.GetComponent<MeshRenderer>().material.color = BrickColor;
                var force = UnityEngine.Random.Range(7.5f, 12);
                physics.AddForce(force * (direction + new Vector3(0, 0.6f, 0)), ForceMode.Impulse);
                physics.collisionDetectionMode = CollisionDetectionMode.Continuous;
                Destroy(pfx, 1.5f);
            }
            // Each hit shows one damage number, however many cubes it spawned.
            _createDamageNumber(DamageNumberPrefab, transform.position, damage, DamageNumberOffset);
        }

        protected void _rpcPlayHook(Audio.TowerAudioPlayer.Hook hook)
        {
            AudioPlayer.Play(hook, m_audioSource, gameObject);
        }

        private void _rpcRepair()
        {
            Debug.LogWarning("REPAIRING TOWER!");
            // Restores starting health, then sends Repaired so every receiver takes the same
            // value.
            Health = m_originalHealth;
            var writer = _getRPCWriter((int)TowerRPC.Repaired);
            writer.WriteHealth(Health);
            _sendRPC((int)TowerRPC.Repaired);
        }

        private void _rpcRepaired(float newHealth)
        {
            Health = newHealth;
        }
        #endregion

        #endregion

        public float AttackHealth
        {
            get { return Health; }
        }
    }//------------------------------------------------------------------------------------
}//-------------------------------------------------------------------------------------
