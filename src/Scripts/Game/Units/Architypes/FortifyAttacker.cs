/*
 * Beam-firing unit tied to a Tower entity. It ignores damage and healing; instead the master
 * client drains its health over HealthDrainTime and zeroes it once Tower is destroyed. Arc attack
 * goals, added only for attack strengths above zero, use _canSeeEntity as their sight filter. Beam
 * start and stop are sent as RPCs, and _onRPCEvent rebuilds the arc and impact visuals whenever
 * the target changes. Update then reshapes the arc and re-aims the impact each frame, and the
 * shield and arc loop sounds are posted as Play_/Stop_ pairs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Data;
using RALRENOR.Units.Goals;
using RALRENOR.Util;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using RALRENOR.OptNet;
using UnityEngine;
using UnityEngine.Serialization;

namespace RALRENOR.Units {
  public class FortifyAttacker : Unit {
    #region EventLog

    /// <summary>
    /// With the Conditional attribute, calls are dropped at build time unless
    /// RALRENOR_ENABLE_LOGGING is defined; the body is empty either way.
    /// </summary>
    [Conditional("RALRENOR_ENABLE_LOGGING")]
    [StringFormatMethod("format")]
    public new void _log(string format, params object[] args) {
    }

    #endregion

    #region Inspector Fields


      /// <summary>
      /// Used as the sight check width in _canSeeEntity.
      /// </summary>
      public float BeamWidth = 0.02f;

    /// <summary>
    /// Time it takes to go from Beam NOT frozen to Beam frozen
    /// </summary>
    public float BeamFreezeTime = .7f;
    /// <summary>
    /// Targets closer than this have the beam end pushed out along the source-to-target direction
    /// in _getArcPos.
    /// </summary>
    public float BeamMinLength = 2f;



    /// <summary>
    /// Time it takes to go from Idle to EnergyAttack
    /// </summary>
    public float BeamWarmTime = .5f;

    /// <summary>
    /// Supplies the arc prefab, the DistOffset applied to the beam source, and an optional on-fire
    /// prefab.
    /// </summary>
    [FormerlySerializedAs("Param")] [Title("FortifyAttacker"), SerializeField]
    private ArcReactorAttackGoal.ArcReactorAttackGoalParam ArcAttackParam;

    public GameObject ImpactPrefab;
    /// <summary>
    /// These are detached in Start and cleaned up on a delay in OnDestroy, so they outlive the unit
    /// briefly.
    /// </summary>
    public ParticleSystem[] ChildParticles;

    /// <summary>
    /// Wwise Event name without Play_/Stop_ prefix
    /// </summary>
    [Title("FortifyAudio"), Tooltip("Wwise Event name without Play_/Stop_ prefix")]
    public string TowerShieldLoopEvent;
    /// <summary>
    /// Wwise Event name without Play_/Stop_ prefix
    /// </summary>
    [Tooltip("Wwise Event name without Play_/Stop_ prefix")]
    public string TowerArcLoopEvent;

    #endregion

    #region Private Fields

    /// <summary>
    /// Set from outside at runtime; when it is set and destroyed, the master zeroes this unit's
    /// health.
    /// </summary>
    [NonSerialized]
    public Entity Tower;

    private ArcReactor_Arc m_arc;
    /// <summary>
    /// The current beam target on this client. StartBeam sets it and EndBeam clears it.
    /// </summary>
    private Entity m_target;
    private GameObject m_unitImpact;

    #endregion

    #region Public Methods

    public override Vector3 GetAttackExplosionPoint(Entity target) {
      return target.GetPos();
    }

    #endregion

    #region MB

    public override void Awake() {
      base.Awake();
      _setType(EntityType.FortifyAttacker);

      // Goals
      m_goalSelector = new GoalSelector();
      m_goalSelector.AddGoal(new DieGoal(this));

      m_goalSelector.AddGoal(new RestGoal(this));
      // With a zero maximum, no tower goal is added, so the unit never targets towers.
      if (CurrentBattleStats.TowerAttackStrengthMax > 0) {
        m_goalSelector.AddGoal(new ArcReactorAttackGoal(this, EntityType.Tower, _canSeeEntity));
      }

      if (CurrentBattleStats.UnitAttackStrengthMax > 0) {
        m_goalSelector.AddGoal(new ArcReactorAttackGoal(this, EntityType.Unit, _canSeeEntity));
      }

      // fortify attcker always has a sheild
      AkSoundEngine.PostEvent("Play_" + TowerShieldLoopEvent, gameObject);
    }

    /// <summary>
    /// Detaching the particles keeps them in place in the world instead of moving with the unit.
    /// </summary>
    public override void Start() {
      _deparentParticles();
    }

    public override void OnDestroy() {
      base.OnDestroy();
      // These particles were detached, so destroying the unit does not take them along. Each one
      // stops emitting and is destroyed 5 seconds later, letting live particles fade out. The
      // truth check skips entries that are already gone.
      foreach (var ps in ChildParticles) {
        if (ps) {
          ps.Stop();
          Destroy(ps.gameObject, 5.0f);
        }
      }

      AkSoundEngine.PostEvent("Stop_" + TowerShieldLoopEvent, gameObject);
      AkSoundEngine.PostEvent("Stop_" + TowerArcLoopEvent, gameObject);
    }

    public override void Update() {
      base.Update();

      if (PhotonNetwork.isMasterClient) {
        _updateMaster();
      }

      // Update the viz
      if (m_target && m_arc) {
        _updateArc();
      }

      if (m_target && m_unitImpact) {
        _updateImpact();
      }
    }

    #endregion

    #region Entity

    public override void Heal(God fromGod, float healthBack, EntityType byType) {
      // barriers can't heal
      RALRENORLog.Error("trying to heal fortify attacker");
    }

    public override void TakeDamage(God attackingGod, Vector3 pos, float damage, bool isExplosive,
        float explosionRange = 0, float explosionForce = 0, EntityType specificEntityType = EntityType.Invalid,
        bool ignoreInvulnerability = false, UnitKeywordStats attackerKeywordStats = null,
        bool ignoreArmor = false) {
      // barriers can't take damage
      RALRENORLog.Error("trying to damage fortify attacker");
    }

    #endregion

    #region RPC Dispatchers

    /// <summary>
    /// An impact parented to a destroyed target is detached so its delayed stop and destroy in
    /// _destroyArcIfCreated can still run.
    /// </summary>
    private void _unparentImpactIfReq() {
      if (m_unitImpact && m_target && m_target.IsDestroyed()) {
        m_unitImpact.transform.SetParent(null);
      }
    }

    /// <summary>
    /// The net id written here is what _startBeam reads back.
    /// </summary>
    public void SignalClientStartFire(Entity target) {
      _getRPCWriter((byte) UnitRPC.StartBeam)
          .WriteNetId(target.NetId);
      _sendRPC((byte) UnitRPC.StartBeam);
    }

    public void SignalClientStopFire() {
      _getRPCWriter((byte) UnitRPC.EndBeam);
      // EndBeam carries no payload.
      _sendRPC((byte) UnitRPC.EndBeam);
    }

    #endregion

    #region RPC Calls

    protected override bool _onRPCEvent(byte eventId, GameNetReader data) {
      var evt = (UnitRPC) eventId;
      // The base handler always runs first. StartBeam and EndBeam then report handled whatever the
      // base returned, and other ids pass through the base result.
      var handledByBase = base._onRPCEvent(eventId, data);
      switch (evt) {
        case UnitRPC.StartBeam:
          _startBeam(data);
          return true;
        case UnitRPC.EndBeam:
          _endBeam(data);
          return true;
        default:
          return handledByBase;
      }
    }

    /// <summary>
    /// The net id is resolved locally, and an unknown id tears the beam down. A repeat StartBeam
    /// for the current target leaves the existing arc running, so duplicate signals do not restart
    /// the visuals.
    /// </summary>
    private void _startBeam(GameNetReader reader) {
      int eId = reader.ReadNetId();

      var target = m_target;
      m_target = NetManager.Instance.GetEntityWithNetId(eId) as Entity;

      if (m_target == null) {
        _destroyArcIfCreated();
        return;
      }

      if (m_target != target) {
        _destroyArcIfCreated();
        _createArc();
      }
    }

    /// <summary>
    /// The arc is unfrozen so it keeps animating during its 0.5s destroy delay. The impact's
    /// particles stop at 0.5s and the impact object is destroyed at 1s.
    /// </summary>
    private void _destroyArcIfCreated() {
      if (m_arc) {
        m_arc.freeze = false;
        Destroy(m_arc.gameObject, .5f);
        m_arc = null;
        AkSoundEngine.PostEvent("Stop_" + TowerArcLoopEvent, gameObject);
      }

      if (m_unitImpact) {
        var delayedAction = m_unitImpact.AddComponent<DelayedActionBehaviour>();
        delayedAction.AddAction(() => delayedAction.GetComponentInChildren<ParticleSystem>().Stop(), 0.5f);
        Destroy(m_unitImpact, 1f);
        m_unitImpact = null;
      }
    }

    private void _endBeam(GameNetReader reader) {
      _unparentImpactIfReq();
      m_target = null;
      _destroyArcIfCreated();
    }

    #endregion

    #region Internal

    /// <summary>
    /// Example: HealthDrainTime 10 and MaxHealth 100 drain 10 health per second, which empties full
    /// health in 10 seconds regardless of frame rate.
    /// </summary>
    private void _updateMaster() {
      // Drain own health
      Health -= Time.deltaTime / CurrentBattleStats.HealthDrainTime * CurrentBattleStats.MaxHealth;

      if (Tower && PhotonNetwork.isMasterClient) {
        if (Tower.IsDestroyed()) {
          Health = 0;
        }
      }
    }

    private void _deparentParticles() {
      for (var i = 0; i < ChildParticles.Length; ++i) {
        ChildParticles[i].transform.SetParent(null);
      }
    }

    /// <summary>
    /// The arc is parented to this unit and given Camera.main's transform. The impact is parented
    /// to the target and raised by its vertical target offset, so it follows the target. The
    /// on-fire effect is spawned once at the source, faces the end point, and is not tracked
    /// afterwards.
    /// </summary>
    private void _createArc() {
      _destroyArcIfCreated();

      var go = Instantiate(ArcAttackParam.Arc, transform);
      m_arc = go.GetComponent<ArcReactor_Arc>();
      m_arc.currentCameraTranform = Camera.main.transform;
      AkSoundEngine.PostEvent("Play_" + TowerArcLoopEvent, gameObject);

      if (ImpactPrefab) {
        m_unitImpact = Instantiate(ImpactPrefab, m_target.transform);
        m_unitImpact.transform.localPosition = Vector3.up * m_target.GetVerticalTargetOffset();
      }

      _updateArc();
      if (m_unitImpact) {
        _updateImpact();
      }

      if (ArcAttackParam.OnFirePrefab) {
        Vector3[] arcPos = _getArcPos(m_target);
        GameObject fireFX = Instantiate(ArcAttackParam.OnFirePrefab, arcPos[0],
            Quaternion.identity);
        fireFX.transform.LookAt(arcPos[1]);
      }
    }

    /// <summary>
    /// The arc shape is rewritten every frame; once elapsedTime passes BeamFreezeTime the arc is
    /// frozen.
    /// </summary>
    private void _updateArc() {
      Vector3[] arcPos = _getArcPos(m_target);
      m_arc.shapePoints = arcPos;
      m_arc.FillResultingShape();

      if (m_arc.elapsedTime > BeamFreezeTime) {
        m_arc.freeze = true;
      }
    }

    private void _updateImpact() {
      Vector3[] arcPos = _getArcPos(m_target);
      m_unitImpact.transform.rotation = Quaternion.LookRotation(arcPos[1] - arcPos[0]);
    }

    private bool _canSeeEntity(Entity e) {
      bool canSeeThroughSurface = true;

      Vector3[] arcPos = _getArcPos(e);
      // Half the vertical gap between the target's aim point and the beam source. Example: source
      // y 1, target y 0 with offset 0.5 gives -0.25.
      var heightOffset = (e.GetVerticalTargetOffset() + e.Position.y - arcPos[0].y) * .5f;
      var sightCheckParams = new EntityUtil.SightCheckParams(
          heightOffset, 1 << 29, canSeeThroughSurface, BeamWidth,
          2);
      if (!EntityUtil.CanSeeEntity(arcPos[0], e, sightCheckParams)) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Example with DistOffset 1, BeamMinLength 2 and target offset 0.5, unit at the origin. A
    /// target at (4,0,0) gives source (1,0,0) and end (4,0.5,0); that end is about 3.04 away, so it
    /// is kept. A target at (2,0,0) gives end (2,0.5,0), only about 1.12 away, so the end becomes
    /// source plus 2 along the direction. A target straight above leaves both points unmoved.
    /// </summary>
    private Vector3[] _getArcPos(Entity target) {
      Vector3 sourcePos;
      Vector3 endPos = target.Position;
      endPos.y += target.GetVerticalTargetOffset();

      sourcePos = transform.position;
      Vector3 toTargetXZ = (endPos - sourcePos).ToV3XZ().normalized;
      if (toTargetXZ.sqrMagnitude > .001f) {
        sourcePos += toTargetXZ * ArcAttackParam.DistOffset;

        //clamp between min distance and actual target
        var dirToTarget3d = endPos - sourcePos;
        dirToTarget3d = dirToTarget3d.normalized;
        if (MathUtil.WithinDistance(sourcePos, endPos, BeamMinLength)) {
          endPos = sourcePos + dirToTarget3d * BeamMinLength;
        }
      }


      return new[] { sourcePos, endPos };
    }

    #endregion
  }
}
