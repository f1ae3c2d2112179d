using System;
using System.Linq;
using Sirenix.OdinInspector;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Maps;
using RALRENOR.OptNet;
using RALRENOR.Units.Renderers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RALRENOR.Units {
  /// <summary>
  /// Unit that switches between ground and flight. Launches are gated by a cooldown that starts
  /// when it lands.
  /// </summary>
  public class DemonLord : Unit, IAnimEventListener {
    [Title("DemonLord")]
    public AnimationCurve DivebombOffsetCurve;

    public Explosion LandingExplosion
        ;

    public ParticleSystem SwipeEffect
        ;

    public float DiveAcceleration //how much the speed should change by per second during the dive
        ;

    public float DiveSpeed
        ; //speed when diving

    public float SpawnRiseSpeed
        ;

    public float SpawnRiseDeceleration
        ;

    public float DiveSightCheckRadius = 0.2f;

    public float AcceptableYDiveOffset = 0.1f;

    private DemonLordPathfinder m_demonPathfinder;

    private float m_flightTimer;

    private ParticleSystem m_swipeVisuals;

    private const string PLAY_FLAP = "Play_Flap_Large";
    private const string DIVEBOMB_IMPACT_SOUND = "Play_Demon_Lord_Dive_Impact";
    private const string VOC_DEMON_LORD_ATACK = "Play_Voc_Demon_Lord_Attack";

    public override void Awake() {
      // During pre-instantiation nothing is set up: no speed, pathfinder, swipe effect, goals or
      // anim listeners.
      if (PreInstantiate.IsPreInstantiating) {
        return;
      }

      _setType(EntityType.DemonLord);
      base.Awake();

      //setup config
      ResetSpeed();
      // This is null when Pathfinder is not a DemonLordPathfinder, and StartFlying and Land would
      // then throw.
      m_demonPathfinder = Pathfinder as DemonLordPathfinder;
      m_flightTimer = 0;

      //effects
      m_swipeVisuals = Instantiate(SwipeEffect);
      m_swipeVisuals.transform.SetParent(transform, false);

      //goals
      m_goalSelector = new GoalSelector();
      m_goalSelector.AddGoal(new Goals.DieGoal(this));
      m_goalSelector.AddGoal(new Goals.RestGoal(this));
      m_goalSelector.AddGoal(
          new Goals.LaunchIntoAirGoal(this, SpawnRiseSpeed, SpawnRiseDeceleration, LandingExplosion));
      m_goalSelector.AddGoal(new Goals.HeadToEnemyTowerDemonLordGoal(this));

      //demon lord specific (the below 4)
      m_goalSelector
          .AddGoal(new Goals.DemonLordGroundedAttackGoal(this, EntityType.Tower,
              null)); //attack towers if we are close to them
      m_goalSelector
          .AddGoal(new Goals.DemonLordLaunchForUnitGoal(this, SpawnRiseSpeed, SpawnRiseDeceleration,
              LandingExplosion));
      m_goalSelector.AddGoal(
          new Goals.DemonLordGroundedEngageUnitGoal(this)); //get close to enemies we can see
      m_goalSelector.AddGoal(new Goals.DemonLordGroundedAttackGoal(this, EntityType.Unit,
          null)); //attack enemies we can see      

      //dive bombs
      m_goalSelector.AddGoal(new Goals.DemonLordFlyingEngageGoal(this, null,
          EntityType.Tower)); //fly near towers we can see
      m_goalSelector.AddGoal(new Goals.FlyingDiveBombGoal(this, DivebombOffsetCurve, DiveSpeed, LandingExplosion,
          DiveAcceleration,
          EntityType.Tower)); // diving bomb towers we can see
      //only if we can't see towers do we get close to enemies we can see, and attack them from the air
      m_goalSelector.AddGoal(new Goals.DemonLordFlyingEngageGoal(this,
          entity => !entity.CurrentKeywordStats.Flying,
          EntityType.Unit)); //fly near enemies we can see
      m_goalSelector.AddGoal(new Goals.FlyingDiveBombGoal(this, DivebombOffsetCurve, DiveSpeed, LandingExplosion,
          DiveAcceleration,
          EntityType.Unit)); //diving bomb enemies we can see

      m_goalSelector.AddGoal(new Goals.CelebrateVictoryGoal(this));
      m_goalSelector.AddGoal(new Goals.HandleDefeatGoal(this));
      m_goalSelector.AddGoal(new Goals.DemonLordLandGoal(this, DivebombOffsetCurve, DiveSpeed, LandingExplosion));
      m_goalSelector.AddGoal(new Goals.DemonLordSpawnGoal(this, SpawnRiseSpeed, SpawnRiseDeceleration));

      Renderer.AddAnimEventListener("meleeAttack", this);
      Renderer.AddAnimEventListener(PLAY_FLAP, this);
      Renderer.AddAnimEventListener(DIVEBOMB_IMPACT_SOUND, this);
      Renderer.AddAnimEventListener(VOC_DEMON_LORD_ATACK, this);
    }

    public override void Update() {
      base.Update();
      // The timer only counts down while positive, so it can end slightly below zero.
      // CanLaunchIntoAir still treats that as ready.
      if (m_flightTimer > 0) {
        m_flightTimer -= Time.deltaTime;
      }
    }

    /// <summary>
    /// Flying uses ChargeModifier directly as the base speed. On the ground a new value in
    /// [MinSpeed, MaxSpeed] is rolled on every call. Example: ChargeModifier 2, map modifier 0.5,
    /// speed buff 0.2, slow 0.1 gives 2 * 0.5 * 1.1 = 1.1.
    /// </summary>
    public override void ResetSpeed() {
      // if flying we use the charge speed modifier, else the usual
      if (CurrentKeywordStats.Flying) {
        m_desiredSpeed = CurrentBattleStats.ChargeModifier;
      } else {
        m_desiredSpeed = Random.Range(CurrentBattleStats.MinSpeed, CurrentBattleStats.MaxSpeed);
      }

      m_desiredSpeed *= (Map.Instance.Config.UnitSpeedModifier);

      if (m_hasSpeedBuff || m_hasSlowBuff) {
        m_desiredSpeed *= (1f + (m_speedBuffFactor - m_slowBuffFactor));
      }

      Pathfinder.SetSpeed(m_desiredSpeed);
    }

    //override so we can update the speed based on the stats
    protected override void _rpcSetLevel(int level) {
      // Speed stats depend on the level, so the speed is recomputed after the base applies the new
      // level.
      base._rpcSetLevel(level);

      //update our speed based on the level
      ResetSpeed();
    }

    public enum LaunchState {
      JUMPING,
      STOPPED,
      INVALID,
      RISING
    }

    /// <summary>
    /// The timer starts at 0, so a launch is allowed straight after spawning. After that, a launch
    /// has to wait out UnitChargeCooldown from the last landing.
    /// </summary>
    public bool CanLaunchIntoAir() {
      return m_flightTimer <= 0;
    }

    /// <summary>
    /// This only flips the keyword flag. Unlike StartFlying and Land, it leaves the pathfinder mode
    /// and speed as they are.
    /// </summary>
    public void SetFlying(bool flying) {
      CurrentKeywordStats.Flying = flying;
    }

    public void StartFlying() {
      // The flag is set before ResetSpeed because ResetSpeed reads it to pick the charge speed.
      CurrentKeywordStats.Flying = true;
      PathEnable();
      ResetSpeed();
      m_demonPathfinder.Fly();
    }

    public void Land() {
      CurrentKeywordStats.Flying = false;
      PathEnable();
      ResetSpeed();
      m_demonPathfinder.Land();
      // The launch cooldown starts at touchdown, not at takeoff.
      m_flightTimer = CurrentBattleStats.UnitChargeCooldown;
    }

    public void EventTriggered(string eventName) {
      switch (eventName) {
        case "meleeAttack":
          // Stopping first restarts the swipe from the beginning even if the previous one is still
          // playing.
          m_swipeVisuals.Stop();
          m_swipeVisuals.Play();
          break;
        case PLAY_FLAP:
        case DIVEBOMB_IMPACT_SOUND:
        case VOC_DEMON_LORD_ATACK:
          // These anim event names are posted to the sound engine unchanged, so they must match
          // the sound event names.
          AkSoundEngine.PostEvent(eventName, gameObject);
          break;
      }
    }
  }
}
