/*
 * Builds a channeling demon mage unit. Awake creates the channeling particle effect under
 * ChannelingPosition and bundles it with the orb, curves, lightning and teleport arcs into one
 * DemonMageChannelingVisuals object. That object is handed to the channeled attack goal, and
 * non-master clients take their visuals instance back from that goal. A "retractDemon" animation
 * event later routes into the same visuals object to hide the baby.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Renderers;
using UnityEngine;

namespace RALRENOR.Units {
  public class DemonMage : ChannelingUnit, IAnimEventListener {
    public float OrbHeightOffset = .2f;

    //Orb
    public GameObject OrbVisuals;

    //Rings
    public Transform ChannelingPosition; //the position where rhune circle and rings are shown
    /// <summary>
    /// Bone name passed to GetBonePositionFromAnimInst when the renderer draws through an anim
    /// instance.
    /// </summary>
    public string AnimInstChannelinPoint;

    public ParticleSystem ChannelingEffect;
    public ArcReactor_Arc DemonLightning;
    public ArcReactor_Arc TeleportArc;

    public AnimationCurve ChargeUpCurve;

    /// <summary>
    /// //Caster
    /// </summary>
    public float CastedScaleInTime;
    public AnimationCurve CastedScaleInCurve;
    public AnimationCurve BeamCurve;
    private DemonMageChannelingVisuals m_demonChannelingVisuals;

    /// <summary>
    /// The arc starts at the animated bone only when Renderer is a BasicUnitRenderer with
    /// DontUseAnimInstance unset. Any other renderer, or that flag set, falls back to the static
    /// ChannelingPosition transform.
    /// </summary>
    public override Vector3 GetBonePositionForArc() {
      BasicUnitRenderer unitRendered = Renderer as BasicUnitRenderer;
      if (unitRendered != null && !unitRendered.DontUseAnimInstance) {
        return unitRendered.GetBonePositionFromAnimInst(AnimInstChannelinPoint);
      }

      return ChannelingPosition.position;
    }

    public override void Awake() {
      // Pre-instantiated copies return before any effect, visuals or goal is created.
      if (PreInstantiate.IsPreInstantiating) {
        return;
      }

      base.Awake();
      _setType(EntityType.DemonMage);

      var particles = Instantiate(ChannelingEffect);
      particles.transform.SetParent(ChannelingPosition, false);
      // The spawned particles are passed in here, so this visuals object drives the same instance
      // parented under ChannelingPosition.
      m_demonChannelingVisuals = new DemonMageChannelingVisuals(OrbVisuals, ChargeUpCurve,
          CurrentBattleStats.TimeToFirstAttacksRandom,
          CastedScaleInCurve, CastedScaleInTime, DemonLightning,
          BeamCurve, particles,
          TeleportArc, OrbHeightOffset);
      // Goals see the visuals only through IChannelingVisuals; the concrete field is kept for
      // SignalHideBaby.
      IChannelingVisuals channelingVisuals = m_demonChannelingVisuals;

      m_goalSelector = new GoalSelector();
      m_goalSelector.AddGoal(new Goals.DieGoal(this));

      m_goalSelector.AddGoal(new Goals.RestGoal(this));
      m_goalSelector.AddGoal(new Goals.HeadToEnemyTowerGoal(this, -1, 0));
      m_goalSelector.AddGoal(new Goals.EngageUnitGoal(this, null, -1, -1));

      // The combined flag lets this single goal pick units and towers alike.
      var channeledAttackGoal = new Goals.ChanneledAttackEntityGoal(this, EntityType.Unit | EntityType.Tower,
          channelingVisuals);
      m_goalSelector.AddGoal(channeledAttackGoal);

      m_goalSelector.AddGoal(new Goals.CelebrateVictoryGoal(this));
      m_goalSelector.AddGoal(new Goals.HandleDefeatGoal(this));
      m_goalSelector.AddGoal(new Goals.SpawnGoal(this));

      // On other clients the goal supplies the visuals instance the base unit uses.
      if (!PhotonNetwork.isMasterClient) {
        m_visualsInstance = channeledAttackGoal.GetVisuals();
      }

      Renderer.AddAnimEventListener("retractDemon", this);
    }

    public void EventTriggered(string eventName) {
      switch (eventName) {
        case "retractDemon":
          m_demonChannelingVisuals.SignalHideBaby();
          break;
      }
    }
  }
}
