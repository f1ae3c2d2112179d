/*
 * A tower that, when enrage is triggered with a batch of spawned entities, applies an enrage
 * status effect to each entity, spends one use by damaging itself, and plays a fire-to-void color
 * transition on its meshes. The number of uses comes from health divided by UnitAttackStrengthMax
 * and appears on a billboard label that only the owning local player sees. On the master client,
 * OnReset builds the status effect from battle stats, and TryEnrageUnits does the gameplay work
 * there and sends an RPC so other clients play the visuals. Update drives the color state machine:
 * lerp to rage, hold, then lerp back. The totem registers with EntityManager on reset and
 * unregisters on return to pool.
 */
using Sirenix.OdinInspector;
using System;
using TMPro;
using RALRENOR.Entities;
using RALRENOR.OptNet;
using RALRENOR.Units;
using RALRENOR.Util;
using UnityEngine;
using UnityEngine.Serialization;

namespace RALRENOR
{
    public class RageTotem : StatusEffectTower
    {
        public override void Awake()
        {
            base.Awake();
            _setType(EntityType.RageTotem);
            m_cameraTransform = Camera.main.transform;
        }

        public override void OnReset(bool reincarnated)
        {
            base.OnReset(reincarnated);

            // Only the master client builds the status effect instance, and TryEnrageUnits applies
            // it only on the master client too.
            if (PhotonNetwork.isMasterClient == true)
            {
                StatusEffect.StatusEffectStats enrageStats = new StatusEffect.StatusEffectStats();
                enrageStats.MoveSpeedIncrease = CurrentBattleStats.EnrageMovement;
                enrageStats.AttackSpeedIncrease = CurrentBattleStats.EnrageAttackSpeed;
                enrageStats.DamageIncrease = CurrentBattleStats.EnrageDamageIncrease;
                enrageStats.Duration = CurrentBattleStats.StatusEffectDuration;

                // The effect is instantiated as a child of the totem, so it shares the totem's
                // transform.
                m_statusEffectInstance = Instantiate(StatusEffectToUse, this.transform);
                m_statusEffectInstance.SetFriendlyStatusStats(enrageStats);
            }
            EntityManager.Instance.AddRageTotem(this);

            // The range is doubled because it is a radius and the field should span the full
            // diameter, so a range of 5 gives a scale of 10 x 1 x 10.
            VisualField.transform.localScale = new Vector3(CurrentBattleStats.UnitAttackMaxRange * 2, 1, CurrentBattleStats.UnitAttackMaxRange * 2);

            m_visualToggled = false;

            // A fresh reset starts any new transition with the to-rage duration.
            m_lerpTime = LerpToRageTime;
        }

        protected override void _godsReadyCallback()
        {
            base._godsReadyCallback();
            if (OwnerGod != null)
            {
                // The result is rounded up so a final partial use still counts, so health 250 with
                // a strength of 100 gives 3 uses.
                m_usesNumber = Mathf.CeilToInt(this.Health / CurrentBattleStats.UnitAttackStrengthMax);

                _setRemainingUsesText();

                // The count label is shown only on the owner's own client.
                if (OwnerGod.IsLocalPlayer())
                {
                    UsesRoot.gameObject.SetActive(true);
                }
                else
                {
                    UsesRoot.gameObject.SetActive(false);
                }
            }
        }

        public void TryEnrageUnits(GameObject[] entitiesSpawned)
        {
            // On every client that calls this, a use is spent and the visuals play, even when the
            // gameplay branch below is skipped because the caller is not master, the owner is not
            // fighting, or the totem is destroyed.
            if (m_usesNumber > 0)
            {
                if ((PhotonNetwork.isMasterClient == true) && (OwnerGod != null) && OwnerGod.IsFighting && (!IsDestroyed() && m_statusEffectInstance != null))
                {
                    for (int i = 0; i < entitiesSpawned.Length; i++)
                    {
                        Entity enragedEntity = entitiesSpawned[i].GetComponent<Entity>();
                        if (enragedEntity != null)
                        {
                            enragedEntity.AddStatusEffect(m_statusEffectInstance, EntityType.RageTotem);
                            (enragedEntity as Unit).SetEnrageHealth(CurrentBattleStats.EnragePercentTaken);
                        }
                    }

                    //local player applies damage after delay, remote players have it happen directly
                    if (OwnerGod == Player.LocalPlayer.God)
                    {
                        // The self-damage of one use is queued for 1 second in m_delayedActions,
                        // which Update advances each frame.
                        m_delayedActions.Add(() => TakeDamage(OwnerGod, this.Position, this.CurrentBattleStats.UnitAttackStrengthMax, false, 0, 0, EntityType.Invalid, false, null, true), 1.0f);
                    }
                    else
                    {
                        TakeDamage(OwnerGod, this.Position, this.CurrentBattleStats.UnitAttackStrengthMax, false, 0, 0, EntityType.Invalid, false, null, true);
                    }

                    // A client that receives this plays the visuals through
                    // _rpcTriggerEnrageVisuals unless it is the owner's client.
                    _sendRPC((byte)RageTotemRPC.EnrageTriggered);
                }

                _triggerVisualEffects();

                m_usesNumber--;
                _setRemainingUsesText();
            }
        }

        void _setRemainingUsesText()
        {
            UsesText.text = m_usesNumber.ToString();
        }

        public override void Update()
        {
            base.Update();
            // The radius field is switched on once, after the totem has landed, as long as it is
            // not destroyed.
            if (!m_visualToggled && HasLanded() && !IsDestroyed())
            {
                _toggleRadiusVisuals(true);
                m_visualToggled = true;
            }

            if (m_isLerpingToRage || m_isLerpingOutOfRage)
            {
                // By default the colors go from fire to void when entering rage, and the pair is
                // swapped when leaving rage.
                RageTotemColorSet from = FireColors;
                RageTotemColorSet to = VoidColors;

                if (m_isLerpingOutOfRage)
                {
                    from = VoidColors;
                    to = FireColors;
                }

                // Progress is elapsed time over duration, so 0.25s into a 0.5s lerp gives 0.5.
                // Color.Lerp clamps values past 1 on the last frame.
                if (m_effectTimer <= m_lerpTime)
                {
                    m_effectTimer += Time.deltaTime;
                    float lerpValue = m_effectTimer / m_lerpTime;

                    // The swappers are given these renderers in _triggerVisualEffects before any
                    // transition starts.
                    FireMesh.sharedMaterial.SetColor("_Inner", Color.Lerp(from.InnerColor, to.InnerColor, lerpValue));
                    FireMesh.sharedMaterial.SetColor("_Outter", Color.Lerp(from.OuterColor, to.OuterColor, lerpValue));
                    FireMesh.sharedMaterial.SetColor("_GradientColour", Color.Lerp(from.GradientColor, to.GradientColor, lerpValue));
                    TotemMesh.sharedMaterial.SetColor("_GlowColour", Color.Lerp(from.GlowColor, to.GlowColor, lerpValue));
                }
                else
                {
                    // When time runs out, the colors snap to their final values and the transition
                    // ends. Only a transition into rage moves on to the hold phase.
                    FireMesh.sharedMaterial.SetColor("_Inner", to.InnerColor);
                    FireMesh.sharedMaterial.SetColor("_Outter", to.OuterColor);
                    FireMesh.sharedMaterial.SetColor("_GradientColour", to.GradientColor);
                    TotemMesh.sharedMaterial.SetColor("_GlowColour", to.GlowColor);

                    if (m_isLerpingToRage)
                    {
                        m_isRageEffectActive = true;
                    }

                    m_isLerpingToRage = false;
                    m_isLerpingOutOfRage = false;
                    m_effectTimer = 0.0f;
                }
            }
            else if (m_isRageEffectActive == true)
            {
                // The hold phase lasts RageTime seconds and then starts the return transition,
                // timed with LerpFromRageTime.
                if (m_effectTimer <= RageTime)
                {
                    m_effectTimer += Time.deltaTime;
                }
                else
                {
                    m_isRageEffectActive = false;

                    m_isLerpingOutOfRage = true;
                    m_lerpTime = LerpFromRageTime;
                    m_effectTimer = 0.0f;
                }
            }
            else
            {
                // While idle, each swapper that holds an instance restores the shared material.
                if (m_swapperTotem.IsInstanced)
                {
                    m_swapperTotem.RestoreSharedMatMaterial();
                }

                if (m_swapperFire.IsInstanced)
                {
                    m_swapperFire.RestoreSharedMatMaterial();
                }
            }

            // The use count is capped by remaining health every frame, so damage from any source
            // lowers it. For example, 3 uses with health falling to 120 and a strength of 100
            // gives ceil(1.2) = 2.
            int maxUseable = Mathf.CeilToInt(this.Health / CurrentBattleStats.UnitAttackStrengthMax);
            m_usesNumber = Mathf.Min(m_usesNumber, maxUseable);

            // Once the uses reach zero the label is hidden. Otherwise its text is refreshed every
            // frame.
            if (m_usesNumber <= 0 && UsesRoot.gameObject.activeSelf)
            {
                UsesRoot.gameObject.SetActive(false);
            }
            else
            {
                _setRemainingUsesText();
            }

            // This advances the queued self-damage from TryEnrageUnits.
            m_delayedActions.UpdateDelayedActions(Time.deltaTime);

            _updateUsesBillboard();
        }

        [Button("SwapVisualTest")]
        public void _triggerVisualEffects()
        {
            if (!m_swapperTotem.IsInstanced)
            {
                m_swapperTotem.SetMaterialInstance(TotemMesh);
            }

            if (!m_swapperFire.IsInstanced)
            {
                m_swapperFire.SetMaterialInstance(FireMesh);
            }

            // A retrigger during the return transition reverses at the same fraction. For example,
            // 0.3s into a 0.6s return is 50%, so with a 0.4s to-rage time the timer restarts at
            // 0.2s.
            if (m_isLerpingOutOfRage)
            {
                m_isLerpingToRage = true;
                m_isLerpingOutOfRage = false;

                float pctThroughLerp = m_effectTimer / LerpFromRageTime;
                m_lerpTime = LerpToRageTime;
                m_effectTimer = pctThroughLerp * LerpToRageTime;
            }
            else if (m_isRageEffectActive)
            {
                // A retrigger during the hold phase restarts the hold timer.
                m_effectTimer = 0;
            }
            else
            {
                // normal lerp in
                m_isLerpingToRage = true;
                m_lerpTime = LerpToRageTime;
                m_effectTimer = 0;
            }

            // A burst is spawned on each trigger, raised by BurstYOffset.
            Instantiate(BurstEffect, this.transform.position + new Vector3(0, BurstYOffset, 0), Quaternion.identity);
        }

        public override void OnReturnToPool()
        {
            base.OnReturnToPool();

            _toggleRadiusVisuals(false);
            // This undoes the AddRageTotem registration made in OnReset.
            EntityManager.Instance.RemoveRageTotem(this);
        }

        protected override void _switchToDestroyedState()
        {
            base._switchToDestroyedState();

            _toggleRadiusVisuals(false);
            UsesRoot.gameObject.SetActive(false);
        }

        private void _toggleRadiusVisuals(bool enabled)
        {
            VisualField.SetActive(enabled);
        }

        protected override bool _onRPCEvent(byte eventId, GameNetReader data)
        {
            // Events the base class handles are consumed before the totem-specific IDs are
            // checked.
            if (base._onRPCEvent(eventId, data))
            {
                return true;
            }

            RageTotemRPC rpc = (RageTotemRPC)eventId;
            switch (rpc)
            {
                case (RageTotemRPC.EnrageTriggered):
                    {
                        _rpcTriggerEnrageVisuals();
                        return true;
                    }
            }

            return false;
        }

        private void _rpcTriggerEnrageVisuals()
        {
            // The owner's client is skipped because it already played the visuals locally in
            // TryEnrageUnits.
            if (OwnerGod != Player.LocalPlayer.God)
            {
                _triggerVisualEffects();
            }
        }

        void _updateUsesBillboard()
        {
            // The y component is flattened so the label only turns around the vertical axis and
            // stays upright while facing along the camera-to-label direction.
            Vector3 toCam = UsesRoot.position - m_cameraTransform.position;
            toCam.y = 0;
            toCam.Normalize();

            UsesRoot.forward = toCam;
        }

        public GameObject VisualField;
        public MeshRenderer FireMesh;
        public MeshRenderer TotemMesh;

        [Header("Fire Colors")]
        public RageTotemColorSet FireColors;

        [Header("Void Colors")]
        public RageTotemColorSet VoidColors;

        public float LerpToRageTime;
        public float LerpFromRageTime;
        public float RageTime;

        public ParticleSystem BurstEffect;
        public float BurstYOffset;

        public Transform UsesRoot;
        public TextMeshPro UsesText;

        bool m_visualToggled;

        StatusEffect m_statusEffectInstance;

        MaterialSwapper m_swapperFire = new MaterialSwapper();
        MaterialSwapper m_swapperTotem = new MaterialSwapper();

        DelayedActionHandler m_delayedActions = new DelayedActionHandler();

        bool m_isRageEffectActive;
        bool m_isLerpingToRage;
        bool m_isLerpingOutOfRage;
        float m_lerpTime;

        float m_effectTimer;

        int m_usesNumber;

        Transform m_cameraTransform;

        #region Rpcs

        /// <summary>
        /// These values are cast from the byte event ID in _onRPCEvent once the base class declines
        /// the event.
        /// </summary>
        private enum RageTotemRPC : byte
        {
            EnrageTriggered = 5,

            RAGE_TOTEM_RPC_END = 6,

            RAGE_TOTEM_NUM_RPCs = 1,
        }

        #endregion Rpcs
    }

    [Serializable]
    public class RageTotemColorSet
    {
        public Color InnerColor;
        public Color OuterColor;
        public Color GradientColor;
        public Color GlowColor;
    }
}
