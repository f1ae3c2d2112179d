using System;
using System.Collections.Generic;
using System.Diagnostics;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using RALRENOR.Entities;
using RALRENOR.Units.Data;
using UnityEngine;

namespace RALRENOR.AI.Sim
{
    public class BattleSim
    {
        private const int NUM_TEAMS = 2;
        private const float MAX_DIST_TO_ATTACK = 5;

        private Predicate<TestEntity> _isActiveAction;
        private Predicate<TestEntity> _isActiveAndTargetableAction;

        public static List<string> OnFrameLogs = new List<string>();

        public int StepCount { get; private set; }
        public float CurrentTime => StepCount * StepDt;
        public float TotalSimTime => NumSteps * StepDt;
        public float StepDt               = 0.1f;
        public int   NumSteps             = 5;
        private AITactics            m_tactics;
        private IAIPathFinder        m_pathFinder;
        private bool                 m_entityWasDestroyed;
        private IMapStatusChecker    m_mapStatusChecker;
        private BattleStatsTracker   m_stats;
        private RALRENOR.Util.ILogger m_logger;

        private const int MAX_ENTITIES_PER_TEAM = 128;
        private const int MAX_ENTITIES          = NUM_TEAMS * MAX_ENTITIES_PER_TEAM;
        private const float BLOSSOM_EXPLOSION_RANGE = 0.7f;

        public BattleSimTeam[] Teams = { new BattleSimTeam(), new BattleSimTeam() };
        public SimGameInfo GameInfo = new SimGameInfo();

        private List<IFutureAction> m_futureActions = new List<IFutureAction>(MAX_ENTITIES);

        public BattleSim()
        {
            _isActiveAction = _isActive;
            _isActiveAndTargetableAction = _isActiveAndTargetable;
        }

        public void Reset(AITactics tactics, BattleStatsTracker stats, RALRENOR.Util.ILogger logger)
        {
            m_spawnDuration = tactics.Data.SpawnDuration;
            m_tactics = tactics;
            m_pathFinder = tactics.PathFinder;
            m_mapStatusChecker = tactics.MapStatusChecker;
            m_stats = stats;
            m_logger = logger;
            m_otherEntities.Clear();
            m_attackableUnits.Clear();
            m_battleInfoLookup.Clear();
            m_futureActions.Clear();
            GameInfo.Reset();
            for ( int i = 0; i < NUM_TEAMS; i++ )
            {
                Teams[i].Reset(stats, i);
            }
        }

        public void AddCast(CardName cardName, Vector3 p, IGod owner, int numUnits, IObjectPool<TestEntity> pool, float castTime)
        {
            CastCardAction fca = s_FutureCastInfoPool.GetObject();
            fca.Reset(cardName, p, owner, numUnits, pool, castTime);
            m_futureActions.Add(fca);
        }

        public void SetTime(float time, float stepDt)
        {
            this.StepDt = stepDt;
            this.NumSteps = Mathf.RoundToInt( time / stepDt );
        }
        
        public void Process()
        {
            _setupBattle();
            _setupInitialTargets();
            
            StepCount = 0;
            while (StepCount < NumSteps)
            {
                OnFrameLogs.Clear();
                foreach (IFutureAction action in m_futureActions)
                {
                    action.Time -= StepDt;
                    if (s_futureActionTimeZero(action))
                    {
                        action.Invoke(this);
                        if ( action.ReSetupBattle )
                        {
                            _setupBattle();
                        }
                    }
                }

                m_futureActions.RemoveAll(s_futureActionTimeZero);
                _update(StepDt);
                _addFrameStats();
                StepCount++;
            }
        }

        //Cast a card into the sim!
        private void _castCard(CardName cardName, Vector3 p, IGod owner, int numUnits = -1, IObjectPool<TestEntity> pool = null)
        {
            Teams[owner.SeatNumber].MagicDelta -= owner.GetCardCost(cardName);
            m_tactics.CastCard(this, cardName, p, owner, numUnits, pool);
        }

        public void Add(StatusEffectAreaInfo statusEffectAreaInfo)
        {
            GameInfo.Add(statusEffectAreaInfo);
        }

        #region Stat tracking

        private void _addFrameStats()
        {
            if ( m_stats != null )
            {
                float timeNow = StepCount * StepDt;
                float timeNext = (StepCount + 1) * StepDt;
                
                
                if ( (int)timeNow != (int)timeNext )
                {
                    for ( int i = 0; i < Teams.Length; i++ )
                    {
                        var team = Teams[i];
                        for ( int j = 0; j < team.Entities.Count; j++ )
                        {
                            var e = team.Entities[j];
                            m_stats.AddEntityPosition(e, timeNow);
                        }
                    }
                }
            }
        }

        #endregion
        
        #region Entity stuff

        private float m_spawnDuration;

        private List<TestEntity>    m_otherEntities   = new List<TestEntity>(MAX_ENTITIES);
        private List<TestEntity>    m_attackableUnits = new List<TestEntity>(MAX_ENTITIES);
        private List<EntityBattleInfo> m_battleInfoLookup = new List<EntityBattleInfo>(MAX_ENTITIES);

        public List<EntityBattleInfo> AllBattleInfos = new List<EntityBattleInfo>(MAX_ENTITIES);

        private void _setupBattle()
        {
            for (int i=0 ; i<NUM_TEAMS ; i++)
            {
                var team = Teams[i];
                _setupTeamMap(team);
            }
            
            _setAllBattleInfos();
            _setMobileEntities();
        }

        private void _setupTeamMap(BattleSimTeam team)
        {
            for ( int j = 0; j < team.BattleInfos.Count; j++ )
            {
                EntityBattleInfo bi = team.BattleInfos[j];
                if ( bi.Entity.BattleInfoIndex == -1 )
                {
                    bi.Entity.BattleInfoIndex = m_battleInfoLookup.Count;
                }
                m_battleInfoLookup.Add(bi);
            }
        }

        public void _setAllBattleInfos()
        {
            AllBattleInfos.Clear();
            AllBattleInfos.AddRange(Teams[0].BattleInfos);
            AllBattleInfos.AddRange(Teams[1].BattleInfos);
        }

        private List<TestEntity> m_mobileEntities = new List<TestEntity>(MAX_ENTITIES);
        private void _setMobileEntities()
        {
            m_mobileEntities.Clear();
            foreach ( EntityBattleInfo bi in AllBattleInfos )
            {
                if ( bi.Entity.Speed > 0 )
                {
                    m_mobileEntities.Add(bi.Entity);
                }
            }
        }

        private void _setupInitialTargets()
        {
            for ( int i = 0; i < Teams.Length; i++ )
            {
                var team = Teams[i];
                var otherTeam = Teams[1 - i];
                for ( int j = 0; j < team.BattleInfos.Count; j++ )
                {
                    var bi = team.BattleInfos[j];
                    int targetIdx = bi.RuntimeData.TargetIdx;
                    if ( targetIdx != -1 && targetIdx < otherTeam.BattleInfos.Count )
                    {
                        bi.Target = otherTeam.BattleInfos[targetIdx].Entity;
                    }   
                }
            }
        }

        //+=============================================================
        private void _update(float dt)
        {
            for (int i=0 ; i<NUM_TEAMS ; i++)
            {
                _updateTeam(dt, Teams[i], Teams[i^1]);
            }
            
            _updateGame(dt);
        }
        
        private void _updateGame(float dt)
        {
            if ( GameInfo != null )
            {
                bool findDestroyed = false;
                for ( int i = 0; i < GameInfo.StatusAreas.Count; i++ )
                {
                    var area = GameInfo.StatusAreas[i];
                    area.CurrentTime -= dt;
                    if ( area.CurrentTime < 0 )
                    {
                        findDestroyed = true;
                    }

                    int affectedSeat = area.AffectedSeat;
                    var eis = Teams[affectedSeat].BattleInfos;
                    for ( int j = 0; j < eis.Count; j++ )
                    {
                        var ei = eis[j];
                        var effectedEntity = ei.Entity;
                        if (area.CurrentTime >= 0f &&
                            MathUtil.WithinDistance(area.Position, effectedEntity.Position, area.Radius))
                        {
                            if ( !effectedEntity.RuntimeData.StatusEffects.Exists(se => se.Name == area.StatusEffect.Name) )
                            {
                                effectedEntity.AddStatusEffect(area.StatusEffect);   
                            }
                        }
                        else
                        {
                            effectedEntity.RuntimeData.StatusEffects.RemoveAll(se => se.Name == area.StatusEffect.Name);
                        }
                    }
                }
                if ( findDestroyed )
                {
                    GameInfo.StatusAreas.RemoveAll(area => area.CurrentTime < 0f);
                }
            }
        }

        [Conditional("UNITY_EDITOR")]
        public void DrawGizmos()
        {
            
        }

        private void _updateTeam(float dt, BattleSimTeam attackingTeam, BattleSimTeam otherTeam)
        {
            _beginSample("X1");

            var attackingTeamBattleInfos = attackingTeam.BattleInfos;
            _filter(otherTeam.Entities, m_otherEntities, _isActiveAndTargetableAction);
            _filter(otherTeam.Units, m_attackableUnits, _isActiveAndTargetableAction);
        
            while ( m_entityWasDestroyed )
            {
                m_entityWasDestroyed = false;
                _removeAllDestroyed(attackingTeam);
                _removeAllDestroyed(otherTeam);
            }
            m_entityWasDestroyed = false;

            _endSample();
        
            _beginSample("outside");
            // try to select new perspectiveTarget or perspective attack
            int numAttackingEntities = attackingTeamBattleInfos.Count;
            for (int attackingEntityIdx=0 ; attackingEntityIdx<numAttackingEntities ; attackingEntityIdx++)
            {
                _beginSample("inside");
                var bi = attackingTeamBattleInfos[attackingEntityIdx];
                var e = bi.Entity;
                if ( e.IsType(EntityType.FlagTower) || e.IsDestroyed() || !_isActive(e) || e.RuntimeData.Cocooned )
                {
                    _endSample();
                    continue;
                }
                
                e.SpecialBehaviour?.Update(dt, this, m_tactics);
                
                _updateStatusEffects(e, dt);
                if ( BattleSimUtil.HasModifier(e, AttributeModifier.ModifierType.Freeze) )
                {
                    _endSample();
                    continue;
                }
                var target = bi.Target;

                bool UseAStar = e.UsePathForEngage;

                var battleStats = e.AttackBattleStats;
                var keywords = e.CurrentKeywordStats;
                var runtimeData = e.RuntimeData;

                if ( runtimeData.Target != null )
                {
                    if ( bi.Target.IsDestroyed() )
                    {
                        _setTarget(e, null);
                    }
                }
                /**********************************************************/
                //Select Target
                IAIPathFinder useAstar = UseAStar ? m_pathFinder : null;
                //use straight line distance to ensure we don't rely on signposts for target selection.
                bool straightLine = useAstar == null;

                if ( bi.Target != null && e.IsProjectileAttack &&
                     BattleSimUtil.HasModifier(bi.Target, AttributeModifier.ModifierType.RangedUntargetable) )
                {
                    _setTarget(e, null);
                }

                float engageRange = Mathf.Max(battleStats.UnitEngagementRange, battleStats.UnitAttackMaxRange);
                if ( e.IsLaser )
                {
                    _updateLaser(bi, m_otherEntities);
                }

                _beginSample("choose");
                if (_shouldChooseUnitTarget(e, bi))
                {
                    var entitiesToChooseFrom = e.EngageFriendlyUnits ? attackingTeam.Units : m_attackableUnits;
                    var num = entitiesToChooseFrom.Count;
                    TestEntity closestTarget = BattleSimUtil.GetClosestEntityWithinRangeBattleSim(entitiesToChooseFrom, e, engageRange, straightLine, useAstar, m_tactics);
                    if ( bi.Target != closestTarget )
                    {
                        if ( closestTarget != null )
                        {
                            _setTarget(e, closestTarget);
                        }
                    }
                }
                _endSample();

                _beginSample("what");
                if ( bi.Target == null && e.TargetsTowers )
                {
                    float range = battleStats.MaxSpeed > 0
                        ? 100
                        : battleStats.TowerAttackMaxRange;
                    List<TestEntity> entities = e.HeadToFriendlyTowers ? attackingTeam.Towers : otherTeam.Towers;
                    s_frig.entities = entities;
                    s_frig.attacker = e;
                    s_frig.range = range;
                    s_frig.requiresLineOfSight = false;
                    s_frig.pathFinder = useAstar;
                    s_frig.tactics = m_tactics;
                    var towerTarget = BattleSimUtil.GetClosestEntityWithinRangeBattleSim(s_frig);

                    var r = BattleSimUtil.GetClosestEntityWithinRangeBattleSim(entities, e, range, false, useAstar, m_tactics); 
                    _setTarget(e, towerTarget);
                }

                if ( bi.Target != target && bi.PathRider != null )
                {
                    //we need a new path rider
                    bi.PathRider = null;
                }

                if ( bi.Target != null &&
                     bi.Target.IsA(EntityType.Unit) &&
                     !MathUtil.WithinDistance(e.GetPos(), bi.Target.Position, engageRange) )
                {
                    //drop the target if it moves out of attackRange
                    _setTarget(e, null);
                }
                
                if ( bi.Target != null &&
                     bi.Target.IsA(EntityType.Unit) &&
                     e.AttackStatusEffect && 
                     bi.Target.HasStatusEffect(e.AttackStatusEffect))
                {
                    //Drop the target if it already has the status effect 
                    _setTarget(e, null);
                }
                
                _endSample();
                
                /**********************************************************/
                //Attack or Approach

                _beginSample("attack");
                if ( bi.Target != null || e.NoTargetAttacks )
                {
                    bool canAttack = (e.NoTargetAttacks || _withinRangeToTarget(e, bi)) &&
                                     (!straightLine || bi.Target == null || m_tactics.CanSeePosition(e.Position, bi.Target.Position));
                    if ( canAttack )
                    {
                        if ( bi.Target != null )
                        {
                            if ( bi.PathRider != null )
                            {
                                bi.LastPathRider = bi.PathRider;
                                m_stats?.AddInRange(e, bi.Target, CurrentTime);
                                if ( e.Name == CardName.Demon_Lord && bi.Target != null )
                                {
                                    _diveAttack(e, bi.Target, otherTeam.Entities);
                                }
                            }
                            bi.PathRider = null;
                        }
                        
                        runtimeData.Attacking = true;
                        float dtFinal = dt;
                        _applyAttackSpeedStatusEffectModifier(e, ref dtFinal);
                        runtimeData.TimeTillAttack -= dtFinal;
                        if ( _laserIsFiring(bi) )
                        {
                            runtimeData.FiringTime -= dtFinal;
                        }

                        int timeout = 10;
                        while ( runtimeData.TimeTillAttack <= 0 )
                        {
                            float tbaa = AITactics.TimeBetweenAttacksAccurate(e);
                            timeout--;
                            if ( timeout <= 0 )
                            {
                                RALRENORLog.Error($"entity {e.Name} is stuck in loop, tbaa:{tbaa}");
                                break;
                            }
                                
                            float overflow = runtimeData.TimeTillAttack;
                            runtimeData.TimeTillAttack += tbaa;
                            
                            TestEntity target2 = bi.Target;
                            if ( e.IsProjectileAttack )
                            {
                                float flightTime =
                                    EntityUtil.FlightTime(MathUtil.Distance(e.Position, target2.Position));
                                _addAttack(e, target2, otherTeam.Entities, flightTime + overflow);
                            }
                            else if ( e.AttackIsHeal )
                            {
                                _heal(e, attackingTeam.Entities);
                            }
                            else
                            {
                                _attack(e, target2, m_otherEntities);
                            }
                        }
                    }
                    else
                    {
                        runtimeData.Attacking = false;
                        if ( battleStats.MaxSpeed > 0 )
                        {
                            if ( bi.PathRider == null )
                            {
                                if ( e.Name == CardName.Demon_Lord )
                                {
                                    bi.PathRider = new DemonLordPathRider(bi.Target, e.CurrentKeywordStats.FlyHeight);
                                }
                                else if ( e.CurrentKeywordStats.Flying )
                                {
                                    FlyingPathRider flyingPathRider = AICache.FlyingPathRiderPool.GetObject();
                                    flyingPathRider.Reset(bi.Target, e.CurrentKeywordStats.FlyHeight);
                                    bi.PathRider = flyingPathRider;
                                }
                                else
                                {
                                    List<Vector3> path = _findPath(e.Position, bi.Target.Position);
                                    if ( path.Count > 1 )
                                    {
                                        PathRider pathRider = AICache.PathRiderPool.GetObject();
                                        pathRider.Reset(path);
                                        bi.PathRider = pathRider;
                                    }
                                }
                            }

                            if ( bi.PathRider != null )
                            {
                                float speed = e.Speed;
                                _applyMapModifiers(e.Position, ref speed);
                                _applyChargeSpeedModifier(e, bi, battleStats, ref speed);
                                _applyMoveSpeedStatusEffectModifier(e, ref speed);

                                e.RuntimeData.Position = bi.PathRider.Move(e.Position, dt*speed);
                            }
                        }
                    }
                }
                _endSample();
                /**********************************************************/
                //Other

                if ( keywords.Regeneration )
                {
                    e.Health += keywords.RegenerationAmount * dt;
                    if ( e.Health > battleStats.MaxHealth )
                    {
                        e.Health = battleStats.MaxHealth;
                    }
                }

                m_entityWasDestroyed |= _updateAttributeModifiers(e, bi, dt);
                
                _endSample();
            }
        
            _endSample();
            _beginSample("X3");

            while (m_entityWasDestroyed)
            {
                m_entityWasDestroyed = false;
                _removeAllDestroyed(attackingTeam);
                _removeAllDestroyed(otherTeam);
            }
            
            _repel();
            _endSample();
        }

        private void _updateLaser(EntityBattleInfo bi, List<TestEntity> attackableEntities)
        {
            var e = bi.Entity;
            var rd = bi.RuntimeData;
            var bs = e.AttackBattleStats;
            if ( bi.Target != null )
            {
                if ( _laserIsFiring(bi) )
                {
                    var lineStart = bi.RuntimeData.Position + bi.RuntimeData.VerticalOffset * Vector3.up;
                    TestEntity otherEntity = bi.Target;
                    var lineEnd = otherEntity.Position + otherEntity.RuntimeData.VerticalOffset * Vector3.up;
                    foreach ( TestEntity otherEntity2 in attackableEntities )
                    {
                        if ( !otherEntity2.IsDestroyed() && 
                             MathUtil.LineSegmentCircleIntersects(lineStart, lineEnd, otherEntity2.Position,
                                otherEntity2.Radius + bs.DamageRadius) )
                        {
                            float damage = bs.UnitAttackStrengthMax;
                            otherEntity2.Health -= damage;
                            m_entityWasDestroyed |= otherEntity2.IsDestroyed();
                        }
                    }
                }
                if ( e.RuntimeData.FiringTime <= 0 )
                {
                    _setTarget(e, null);
                    rd.TimeTillAttack = bs.TimeToFirstAttacksAvg;
                }
            }
        }

        private static bool _laserIsFiring(EntityBattleInfo bi)
        {
            return bi.Entity.IsLaser && bi.RuntimeData.FiringTime > 0 && bi.RuntimeData.TimeTillAttack < bi.Entity.AttackBattleStats.TimeBetweenAttacksAvg;
        }

        private List<TestEntity> s_filterInactive_list = new List<TestEntity>(MAX_ENTITIES_PER_TEAM);

        private void _filter(List<TestEntity> toFilter, Predicate<TestEntity> predicate)
        {
            s_filterInactive_list.Clear();
            foreach ( TestEntity entity in toFilter )
            {
                if ( predicate(entity) )
                {
                    s_filterInactive_list.Add(entity);
                }
            }
            
            toFilter.Clear();
            foreach ( TestEntity entity in s_filterInactive_list )
            {
                toFilter.Add(entity);
            }
        }

        private void _filter(List<TestEntity> _in, List<TestEntity> _out, Predicate<TestEntity> predicate)
        {
            _out.Clear();
            foreach ( TestEntity entity in _in )
            {
                if ( predicate(entity) )
                {
                    _out.Add(entity);
                }
            }
        }
        #endregion

        #region Entity Helper functions

        private void _setTarget(TestEntity e, TestEntity target)
        {
            var runtimeData = e.RuntimeData;
            if ( runtimeData.Target != target )
            {
                runtimeData.FiringTime = e.AttackBattleStats.FiringTimer;
            }
            runtimeData.Target = target;
        }

        #endregion

        #region debug and stats
        private void _beginSample(string name)
        {
        #if UNITY_EDITOR
        #endif
        }
        
        private void _endSample()
        {
        #if UNITY_EDITOR
        #endif
        }
        #endregion

        private void _addAttack(TestEntity e, TestEntity target, List<TestEntity> otherTeamEntities, float time)
        {
            FutureAttackInfo fai = s_FutureAttackInfoPool.GetObject();
            fai.Reset(e, target, otherTeamEntities, time);
            m_futureActions.Add(fai);
        }

        private static Vector3[] s_froms = new Vector3[2];
        private static BattleSimUtil.DataFrig s_frig = new BattleSimUtil.DataFrig();
        private static List<Vector3> s_emptyPath = new List<Vector3>();
        
        private List<Vector3> _findPath(Vector3 from, Vector3 to)
        {
            s_froms[0] = from;
            s_froms[1] = from + Vector3.forward * 0.55f * 0.5f;

            foreach ( var f in s_froms )
            {
                List<Vector3> path = m_pathFinder.PathToPosPooled(f, to);
                if ( path.Count > 1 )
                {
                    return path;
                }
            }
            
            return s_emptyPath; 
        }

        #region Stat Math

        private bool _updateAttributeModifiers(TestEntity entity, EntityBattleInfo bi, float dt)
        {
            for ( int i = 0; i < entity.AttributeModifiers.Count; i++ )
            {
                var attMod = entity.AttributeModifiers[i];
                if ( attMod.TypeOfModifier == AttributeModifier.ModifierType.DamageOverTime )
                {
                    attMod.CurrentTime += dt;
                    if ( attMod.CurrentTime >= 1 )
                    {
                        entity.Health -= attMod.Amount;
                        attMod.CurrentTime--;
                    }
                }
            }
            return entity.IsDestroyed();
        }

        private static bool _shouldChooseUnitTarget(TestEntity e, EntityBattleInfo bi)
        {
            if ( e.TargetsUnits )
            {
                var target = bi.Target;

                if ( e.IsLaser && target != null && !target.IsDestroyed() )
                {
                    return false;
                }
                
                if ( target == null || target.IsA(EntityType.Tower) && !e.LocksToTowers || target.IsDestroyed() )
                {
                    if ( e.IsProjectileAttack && BattleSimUtil.HasModifier(e, AttributeModifier.ModifierType.RangedCantShoot) )
                    {
                        return false;
                    }

                    return true;
                }

                if ( e.AttackStatusEffect &&
                     target.HasStatusEffect(e.AttackStatusEffect))
                {
                    return true;
                }
            }

            return false;
        }
        
        private static bool _withinRangeToTarget(TestEntity e, EntityBattleInfo bi)
        {
            return WithinRangeToTarget(e, bi.Target);
        }

        public static bool WithinRangeToTarget(TestEntity e, TestEntity target)
        {
            float range;
            var battleStats = e.AttackBattleStats;
            if ( !e.RuntimeData.Attacking && e.Name == CardName.Demon_Mage )
            {
                range = battleStats.UnitAttackMinRange;
            }
            else
            {
                range = e.TriggerRadius > 0 ? e.TriggerRadius : battleStats.GetMaxRangeAgainst(target.GetEntityType());
            }
            return MathUtil.WithinDistance(e.Position, target.Position, range);
        }

        //Get the current target/last used target for the given entity
        public TestEntity GetTarget(TestEntity e)
        {
            EntityBattleInfo bi = GetBattleInfo(e);
            return bi != null ? bi.Target : null;
        } 

        public float TimeTillWithinRange(TestEntity e)
        {
            float dist = DistToAttack(e);
            if (dist <= 0 )
            {
                return 0;
            }
            if (e.Speed > 0)
            {
                return dist / e.Speed;
            }
            return 1000;
        }

        ///<summary>USE ONLY FOR ENTITIES WITH A TARGET</summary>
        ///<return>how far to the point where it can attack or trigger</return>
        public float DistToAttack(TestEntity e)
        {
            EntityBattleInfo bi = GetBattleInfo(e);
            if ( bi.Target == null )
            {
                UnityEngine.Debug.LogError("do not ask for range to target for entities with no target");
                return 0.0f;
            }
            else
            {
                float dist = MathUtil.Distance(e.Position, bi.Target.Position);
                float range = e.MaxRangeAgainst(bi.Target);
                float result = Mathf.Clamp(dist - range, 0, MAX_DIST_TO_ATTACK);
                
                return result;
            }
        }

        public float TimeUntilAttack(TestEntity e)
        {
            return GetBattleInfo(e).RuntimeData.TimeTillAttack;
        }

        public void CheckForSpawnEffect(TestEntity testEntity)
        {
            foreach ( EntityBattleInfo bi in AllBattleInfos )
            {
                StatusEffect spawnStatusEffect = bi.Entity.SpawnStatusEffect;
                var battleStats = bi.Entity.AttackBattleStats;
                if ( _isActive(bi.Entity) &&
                     spawnStatusEffect != null &&
                     MathUtil.WithinDistance(bi.Entity.Position, testEntity.Position, battleStats.UnitAttackMaxRange) )
                {
                    StatusEffect.StatusEffectStats stats = new StatusEffect.StatusEffectStats();
                    stats.MoveSpeedIncrease = battleStats.EnrageMovement;
                    stats.AttackSpeedIncrease = battleStats.EnrageAttackSpeed;
                    stats.DamageIncrease = battleStats.EnrageDamageIncrease;
                    stats.Duration = battleStats.StatusEffectDuration;
                    spawnStatusEffect.SetFriendlyStatusStats(stats);
                    testEntity.AddStatusEffect(spawnStatusEffect);
                    if ( bi.Entity.IsType(EntityType.RageTotem) )
                        //if a rage totem lands on a demon, it gives the totem enrage and starts an attack
                    {
                        _dealDamage(bi.Entity, bi.Entity);
                    }
                }
            }
        }

        private static void _updateStatusEffects(TestEntity e, float dt)
        {
            bool findDestroyed = false;
            for ( int i = 0; i < e.RuntimeData.StatusEffects.Count; i++ )
            {
                StatusEffectInfo statusEffectInfo = e.RuntimeData.StatusEffects[i];
                statusEffectInfo.RemainingTime -= dt;
                findDestroyed = findDestroyed || (statusEffectInfo.RemainingTime < 0 && !statusEffectInfo.Indefinite);
            }

            if ( findDestroyed )
            {
                e.RuntimeData.StatusEffects.RemoveAll(attMod => attMod.RemainingTime < 0 && !attMod.Indefinite);
            }
        }

        private static AttributeModifierInfo _getMaxAttribute(TestEntity entity, AttributeModifier.ModifierType type)
        {
            return entity.GetMaxAttribute(type);
        }
        
        private void _onDeath(TestEntity e)
        {
            _applyManaCatalystIfPresent(e);
            _applyBlossomIfPresent(e);
        }

        private void _applyManaCatalystIfPresent(TestEntity e)
        {
            var attMod = _getMaxAttribute(e, AttributeModifier.ModifierType.ManaCatalyst);
            if ( attMod != null )
            {
                IGod owner = e.OwnerGod.GetOpponent();
                var team = Teams[owner.SeatNumber];
                team.MagicDelta += attMod.Amount;
            }
        }

        private static AttributeModifier.ModifierType[] s_blossomsModTypes = new[]
        {
            AttributeModifier.ModifierType.BlossomFriendly,
            AttributeModifier.ModifierType.BlossomEnemy
        };
        
        private void _applyBlossomIfPresent(TestEntity entity)
        {
            foreach ( var modType in s_blossomsModTypes )
            {
                var attMod = _getMaxAttribute(entity, modType);
                if ( attMod != null )
                {
                    _applyBlossom(entity, attMod);
                }
            }
        }

        private void _applyBlossom(TestEntity entity, AttributeModifierInfo blossomEffect)
        {
            var affectedGod = 
                blossomEffect.DamageOwnUnits ? 
                    entity.OwnerGod : 
                    entity.OwnerGod.GetOpponent();
            var teamList = Teams[affectedGod.SeatNumber].Entities;
            List<TestEntity> targets = _getActiveEntitiesWithinRadius(teamList, entity, BLOSSOM_EXPLOSION_RANGE);
            for ( int i = 0; i < targets.Count; i++ )
            {
                var e = targets[i];
                if ( e.IsA(EntityType.Unit) && !e.IsDestroyed() )
                {
                    e.Health -= blossomEffect.Amount;
                    e.IsDestroyed();
                    m_entityWasDestroyed |= e.IsDestroyed();
                }
            }
        }
        
        public static void _applyMoveSpeedStatusEffectModifier(TestEntity entity, ref float speed)
        {
            float slow = 0;
            float moveSpeedIncrease = 0;

            var attMod = _getMaxAttribute(entity, AttributeModifier.ModifierType.Slow);
            if ( attMod != null )
            {
                slow = attMod.Amount;
            }

            attMod = _getMaxAttribute(entity, AttributeModifier.ModifierType.MoveSpeedIncrease);
            if ( attMod != null )
            {
                moveSpeedIncrease = attMod.Amount;
            }

            speed = speed * (1 + (moveSpeedIncrease - slow));
        }
        
        public static void _applyAttackSpeedStatusEffectModifier(TestEntity entity, ref float attackSpeed)
        {
            float slow = 0;
            float attackSpeedIncrease = 0;

            var attMod = _getMaxAttribute(entity, AttributeModifier.ModifierType.Slow);
            if ( attMod != null )
            {
                slow = attMod.Amount;
            }

            attMod = _getMaxAttribute(entity, AttributeModifier.ModifierType.AttackSpeedIncrease);
            if ( attMod != null )
            {
                attackSpeedIncrease = attMod.Amount;
            }

            attackSpeed = attackSpeed * (1 + (attackSpeedIncrease - slow));
        }

        private void _applyMapModifiers(Vector3 position, ref float speed)
        {
            AIMapData map = m_tactics.GetAIMap();
            StatusEffect mapStatusEffect = map.MapStatusEffect;
            if ( mapStatusEffect && m_mapStatusChecker.IsStatusEffect(position) )
            {
                var attributeModifiers = mapStatusEffect.AttributeModifiers;
                for ( int i = 0; i < attributeModifiers.Count; i++ )
                {
                    AttributeModifier attributeModifier = attributeModifiers[i];
                    if ( attributeModifier.TypeOfModifier != AttributeModifier.ModifierType.MoveSpeedIncrease )
                    {
                        RALRENORLog.Error("map status effect of type " + attributeModifier.TypeOfModifier + " is not yet supported");
                    }

                    if ( attributeModifier.TypeOfModifier == AttributeModifier.ModifierType.MoveSpeedIncrease )
                    {
                        speed = speed * (1f - attributeModifier.Amount);
                    }
                }
            }
        }

        private static void _applyChargeSpeedModifier(TestEntity e, EntityBattleInfo bi, UnitBattleStats bs, ref float speed)
        {
            if ( e.CurrentKeywordStats.Charger && 
                 bi.Target != null && bi.Target.IsA(EntityType.Unit) &&
                 MathUtil.WithinRange(e.Position, bi.Target.Position, bs.UnitChargeRangeMin, bs.UnitChargeRange) )
            {
                speed = speed * bs.ChargeModifier;
            }
        }

        #endregion
        
        #region Attack Logic

        private void _attack(TestEntity e, TestEntity teTarget, List<TestEntity> possibleTargets)
        {
            
            if ( e.AttackEffectArea != null )
            {
                Add(new StatusEffectAreaInfo(e.AttackEffectArea, teTarget.Position, teTarget.OwnerGod));
            }
            
            if ( e.IsAoe )
            {
                List<TestEntity> targets = _getActiveEntitiesWithinDamageRadius(possibleTargets, teTarget, e);
                if ( e.AttackBattleStats.MaxTargets > 0 && targets.Count > 0 )
                {
                    if ( e.CurrentKeywordStats.LimitVictims || e.Name == CardName.Lich )
                    {
                        _pruneListMaxTarget(e, targets);
                    }
                }
                if(e.Name == CardName.Spikes && targets.Count > 0)
                {
                    for (int i = targets.Count - 1; i >= 0; i--)
                    {
                        if (Mathf.Abs(e.Position.y - targets[i].Position.y) > 0.4)
                        {
                            targets.RemoveAt(i);
                        }
                    }
                }
                for ( int i = 0; i < targets.Count; i++ )
                {
                    var target = targets[i];
                    m_entityWasDestroyed |= _dealDamage(e, target);
                }
                
                if ( targets.Count > 0 )
                {
                    m_entityWasDestroyed |= _onAttack(e);
                }
            }
            else
            {
                m_entityWasDestroyed |= _dealDamage(e, teTarget);
                m_entityWasDestroyed |= _onAttack(e);
            }
        }

        private static void _pruneListMaxTarget(TestEntity e, List<TestEntity> list)
        {
            int maxTargets = e.AttackBattleStats.MaxTargets;
            if ( list.Count > maxTargets )
            {
                list.RemoveRange(maxTargets, list.Count - maxTargets);
            }
        }

        private void _diveAttack(TestEntity e, TestEntity teTarget, List<TestEntity> possibleTargets)
        {
            List<TestEntity> targets = _getActiveEntitiesWithinRadius(possibleTargets, teTarget, e.AttackBattleStats.SecondaryAttackRange);
            for ( int i = 0; i < targets.Count; i++ )
            {
                m_entityWasDestroyed |= _dealDamage(e, targets[i], e.AttackBattleStats.SecondaryAttackStrength);
            }

            m_entityWasDestroyed |= _onAttack(e);
        }
        
        private void _heal(TestEntity e, List<TestEntity> possibleTargets)
        {
            if ( e.IsAoe )
            {
                List<TestEntity> targets = _getActiveEntitiesWithinUnitMaxRange(possibleTargets, e, e);
                for ( int i = 0; i < targets.Count; i++ )
                {
                    var target = targets[i];
                    float healthToGain = e.AttackBattleStats.UnitAttackStrengthMax;
                    healthToGain = Mathf.Min(healthToGain, (target.AttackBattleStats.MaxHealth - target.Health));
                    target.Health += healthToGain;
                }
            }
        }

        private bool _isActiveAndTargetable(TestEntity e)
        {
            return _isActive(e) && !e.CurrentKeywordStats.Untargetable;
        }

        private bool _isActive(TestEntity e)
        {
            float currentFrame = StepCount * StepDt;
            if ( e.IsDestroyed() )
            {
                return false;
            }
            var bi = GetBattleInfo(e);
            float spawnTime = bi?.RuntimeData.SpawnTime ?? 0f;
            return currentFrame - spawnTime > m_spawnDuration;
        }

        private bool _dealDamage(TestEntity attacker, TestEntity target, float damage = -1)
        {
            if ( target.CurrentKeywordStats.IgnoreProjectiles && attacker.IsProjectileAttack )
            {
                return false;
            }
            
            if ( (attacker.CurrentKeywordStats.AttackModifier & AttackModifier.Lifesteal) != 0 )
            {
                attacker.Health += attacker.CurrentKeywordStats.LifestealAmount;                               
            }
            
            if ( attacker.AttackStatusEffect != null )
            {
                target.AddStatusEffect(attacker.AttackStatusEffect);
            }

            if ( damage == -1 )
            {
                damage = attacker.AttackBattleStats.GetMaxAttackDamageAgainst(target.EntityType);
            }

            var attMod = _getMaxAttribute(attacker, AttributeModifier.ModifierType.DamageIncrease);
            if ( attMod != null )
            {
                damage *= (1f + attMod.Amount);
            }

            attMod = _getMaxAttribute(target, AttributeModifier.ModifierType.DamageReduction);
            if ( attMod != null )
            {
                damage -= attMod.Amount;
            }

            if ( damage > 0 )
            {
                target.Health -= damage;
            }

            if ( m_stats != null )
            {
                m_stats.AddAttack(attacker, target, damage, this.CurrentTime);
            }
            
            return target.IsDestroyed();
        }

        
        private void _removeAllDestroyed(BattleSimTeam team)
        {
            for (int i=0 ; i<team.Entities.Count ; i++)
            {
                var e = team.Entities[i];
                if ( e.IsDestroyed() )
                {
                    _onDeath(e);
                }
            }
            team.Entities.RemoveAll(s_entityIsDestroyed);
            team.Towers.RemoveAll(s_entityIsDestroyed);
            team.Units.RemoveAll(s_entityIsDestroyed);
            team.BattleInfos.RemoveAll(s_biEntityIsDestroyed);
        }

        private static Predicate<TestEntity> s_entityIsDestroyed = e => e.IsDestroyed();
        private static Predicate<EntityBattleInfo> s_biEntityIsDestroyed = bi => bi.Entity.IsDestroyed();
        private static Predicate<IFutureAction> s_futureActionTimeZero = a => a.Time <= 0;

        private bool _onAttack(TestEntity e)
        {
            if ( e.IsA(EntityType.Trap) )
            {
                e.Health--; //kill traps after an attack
                _setTarget(e, null); //have no more target, not that it matters.
            }

            if ( e.IsType(EntityType.Bomber) )
            {
                //kill bombers after an attack
                e.Health -= 1000; 
            }
            return e.IsDestroyed();
        }

        private List<TestEntity> s_getActiveEntitiesWithinRadius_entityList = new List<TestEntity>(MAX_ENTITIES_PER_TEAM);
        
        private List<TestEntity> _getActiveEntitiesWithinRadius(List<TestEntity> entities, TestEntity target, float range)
        {
            s_getActiveEntitiesWithinRadius_entityList.Clear();
            var list = s_getActiveEntitiesWithinRadius_entityList;
            EntityManager.GetEntitiesOfGodWithinRange<TestEntity>(entities, target.Position, range, EntityType.Any, 0, null, false, list);
            _filter(list, _isActiveAndTargetableAction);
            return list;
        }

        private List<TestEntity> _getActiveEntitiesWithinDamageRadius(List<TestEntity> entities, TestEntity target, TestEntity e)
        {
            return _getActiveEntitiesWithinRadius(entities, target, e.DamageRadius);
        }
        
        private List<TestEntity> _getActiveEntitiesWithinUnitMaxRange(List<TestEntity> entities, TestEntity target, TestEntity e)
        {
            return _getActiveEntitiesWithinRadius(entities, target, e.AttackBattleStats.UnitAttackMaxRange);
        }

        #endregion
        
        #region Repel
        
        private void _repel()
        {
            Repel(m_mobileEntities);
        }

        public static void Repel<T>(List<T> entities) where T : IPositionable
        {
            int entitiesCount = entities.Count;
            var radii = s_Repel_radii;
            var positions = s_Repel_positions;
            for ( int i = 0; i < entitiesCount; i++ )
            {
                var e = entities[i];
                radii[i] = e.Radius;
                positions[i] = e.Position;
            }
            Repel(entitiesCount, positions, radii);
            for ( int i = 0; i < entitiesCount; i++ )
            {
                var e = entities[i];
                e.Position = positions[i];
            }
        }

        public static float[] s_Repel_radii = new float[MAX_ENTITIES];
        public static Vector3[] s_Repel_positions = new Vector3[MAX_ENTITIES];

        public static void Repel(int entitiesCount, Vector3[] positions, float[] radii)
        {
            for ( int i = 0; i < entitiesCount ; i++ )
            {
                for ( int j = i + 1; j < entitiesCount; j++ )
                {
                    var p0 = positions[i];
                    var p1 = positions[j];
                    var combinedRadii = radii[i] + radii[j];
                    if ( MathUtil.WithinDistance(p0, p1, combinedRadii) )
                    {
                        var overlapDistance = (combinedRadii * 0.5f); //only use the half for each object
                        var myRadius = overlapDistance;
                        var toOthers = p0 - p1;
                        toOthers.y = 0;
                        if ( toOthers.magnitude < 0.01f )
                        {
                            toOthers = new Vector3(1, 0, (i + j) % 13);
                        }

                        toOthers = toOthers.normalized;
                        var middle = (p0 + p1) * 0.5f;

                        if ( radii[i] <= radii[j] * 1.1f )
                        {
                            var awayFromOthers = middle + toOthers * myRadius;
                            positions[i] = Vector3.Lerp(positions[i], awayFromOthers, 0.3f);
                        }

                        if ( radii[j] <= radii[i] * 1.1f )
                        {
                            var awayFromOthers = middle - toOthers * myRadius;
                            positions[j] = Vector3.Lerp(positions[j], awayFromOthers, 0.3f);
                        }
                    }
                }
            }
        }

        #endregion

        
        #region GetBattleInfo

        public EntityBattleInfo GetBattleInfo(TestEntity e)
        {
            int biIdx = e.BattleInfoIndex;
            if ( biIdx >= 0 && biIdx < m_battleInfoLookup.Count )
            {
                return m_battleInfoLookup[biIdx];
            }
            return null;
        }

        #endregion
        [Conditional("UNITY_EDITOR")]
        private void _drawGizmos()
        {
            int x = 2;
            Gizmos.color = Color.magenta;
            for ( int i = 0; i < GameInfo.StatusAreas.Count; i++ )
            {
                StatusEffectAreaInfo sai = GameInfo.StatusAreas[i];
                Gizmos.DrawWireSphere(sai.Position, sai.Radius);
            }

            for (int t=0 ; t<Teams.Length ; t++)
            {
                var team = Teams[t];
                m_tactics.TeamWeight(this, team);
                for (int i=0 ; i<team.BattleInfos.Count ; i++)
                {
                    EntityBattleInfo bi = team.BattleInfos[i];
                    var e = bi.Entity;
                    m_tactics.EntityWeightFirstAttack(this, e);
                    m_tactics.EntityWeightDps(this, e);
                    
                    float percentHealth = Mathf.Clamp01(e.Health / e.AttackBattleStats.MaxHealth);
                    
                    Color c = Color.Lerp(Color.red, Color.white, percentHealth);
                    x += 1;
                    if ( !e.IsDestroyed() )
                    {
                        Gizmos.color = team.Color;
                        var target = bi.Target;
                        if ( target != null )
                        {
                            Gizmos.DrawLine(e.GetPos()+Vector3.up*0.1f, target.GetPos());
                        }

                        Gizmos.color = Color.yellow;
                        bi.PathRider?.Draw();

                        Gizmos.color = Color.green;
                        bi.LastPathRider?.Draw();
                    }
                }
            }

            var debugTF = m_stats?.GetMostDamagedTower(null);

            x += 1;
            foreach ( var str in OnFrameLogs )
            {
            }
            
        }

        public string GetDebugString(string header)
        {
            string entityListStr = $"--------------------{header}----------------------\n";
            for (int teamIdx=0 ; teamIdx<Teams.Length ; teamIdx++)
            {
                var team = Teams[teamIdx];
                float teamW = m_tactics.TeamWeight(this, team);
                entityListStr += "team w:" + teamW + " bi:" + team.BattleInfos.Count + "\n";
                for ( int i = 0; i < team.BattleInfos.Count; i++ )
                {
                    var bi = team.BattleInfos[i];
                    var e = bi.Entity;
                    var w = m_tactics.EntityWeight(this, e);
                    entityListStr += "-" + e + " w:" + w + " t:" + bi.Target + " " + e.TraceString + "\n";
                }
            }
            return entityListStr;
        }

        #region logging

        //Does nothing when SIM_LOG is not a defined compile symbol 
        [Conditional("SIM_LOG")]
        [StringFormatMethod("format")]
        public void TacticsLog(string s)
        {
        }

        //Does nothing when SIM_LOG is not a defined compile symbol 
        [Conditional("SIM_LOG")]
        [StringFormatMethod("format")]
        public void Log(string format)
        {
        }

        //Does nothing when SIM_LOG is not a defined compile symbol 
        [StringFormatMethod("format")]
        [Conditional("SIM_LOG")]
        public void Log(string format, object arg1)
        {
        }

        #endregion
        
        #region CRAZ

        public class CastCardAction : IFutureAction
        {
            public CardName cardName;
            public Vector3  p;
            public IGod     owner;
            public int      numUnits = -1;
            public IObjectPool<TestEntity> pool;

            public void Reset(CardName cardName, Vector3 p, IGod owner, int numUnits, IObjectPool<TestEntity> pool, float time)
            {
                this.cardName = cardName;
                this.p = p;
                this.owner = owner;
                this.numUnits = numUnits;
                this.pool = pool;
                this.Time = time;
            }
            public float Time { get; set; }
            public void Invoke(BattleSim sim)
            {
                sim._castCard(cardName, p, owner, numUnits, pool);
            }
            public bool ReSetupBattle => true;
        }
        
        private class FutureAttackInfo : IFutureAction
        {
            public TestEntity e, target;
            public List<TestEntity> otherTeamEntities; 
            public void Reset(TestEntity e, TestEntity target, List<TestEntity> otherTeamEntities, float time)
            {
                this.e = e;
                this.target = target;
                this.otherTeamEntities = otherTeamEntities;
                this.Time = time;
            }
            
            public void Invoke(BattleSim sim)
            {
                sim._attack(e, target, otherTeamEntities);
            }
            
            public bool ReSetupBattle => false;
            public float Time { get; set; }
        }
        
        private static CyclingPool<FutureAttackInfo> s_FutureAttackInfoPool = new CyclingPool<FutureAttackInfo>(() => new FutureAttackInfo(), 100, false);
        private static CyclingPool<CastCardAction> s_FutureCastInfoPool = new CyclingPool<CastCardAction>(() => new CastCardAction(), 5, false);
        
        public class EntityBattleInfo
        {
            public TestEntity Entity;
            public RuntimeEntityData RuntimeData;
            public TestEntity Target
            {
                get => RuntimeData.Target;
                set => RuntimeData.Target = value;
            }
            public float   SpawnTime;
            public IPathRider PathRider;
            public IPathRider LastPathRider;
            
            [ShowInInspector] private List<string> m_logs = new List<string>(100);

            public EntityBattleInfo(TestEntity entity, float spawnTime)
            {
                Entity = entity;
                RuntimeData = Entity.RuntimeData;
            }

            public EntityBattleInfo() {}

            public void Reset(TestEntity entity, float spawnTime)
            {
                Entity = entity;
                RuntimeData = Entity.RuntimeData;
                SpawnTime = spawnTime;
                PathRider = null;
                LastPathRider = null;
                m_logs.Clear();
            }

            public override string ToString() {
                return Entity.Name + (Target != null ? " target:" + Target.Name : "");
            }

            [Conditional("LOGGING")]
            public void DebugLog(string s, BattleSim sim)
            {
                string targetName = Target != null ? Target.Name.ToString() : "-";
                m_logs.Add($"[{sim.StepCount}] {s} t:{targetName}");
            }
        }

        /// <summary>
        /// container for runtime info about a team in the simulation. Also provides quick access to team members alieviating the need to filter active entities from entire set
        /// </summary>
        public class BattleSimTeam
        {
            public List<EntityBattleInfo> BattleInfos = new List<EntityBattleInfo>(MAX_ENTITIES_PER_TEAM);
            public List<TestEntity>    Entities   = new List<TestEntity>(MAX_ENTITIES_PER_TEAM);
            public List<TestEntity>    Units      = new List<TestEntity>(MAX_ENTITIES_PER_TEAM);
            public List<TestEntity>    Towers     = new List<TestEntity>(MAX_ENTITIES_PER_TEAM);
            public float MagicDelta;
            [CanBeNull] private BattleStatsTracker m_stats;

            public BattleSimTeam()
            {
            }

            public void Reset(BattleStatsTracker stats, int teamIdx)
            {
                this.m_stats = stats;
                this.TeamIdx = teamIdx;
                BattleInfos.Clear();
                Entities.Clear();
                Units.Clear();
                Towers.Clear();
                this.MagicDelta = 0;
            }

            public void Add(TestEntity e, float spawnTime)
            {
                EntityBattleInfo bi = AICache.EntityBattleInfoPool.GetObject();
                bi.Reset(e, spawnTime);
                Entities.Add(e);
                if ( e.IsA(EntityType.Unit) )
                {
                    Units.Add(e);
                }

                if ( e.IsA(EntityType.Tower) )
                {
                    Towers.Add(e);
                }

                BattleInfos.Add(bi);

                if ( Entities.Count > MAX_ENTITIES_PER_TEAM )
                {
                    RALRENORLog.Error("exceeded entity pool:" + Entities.Count);
                }
                
                m_stats?.AddEntity(e);
            }

            public int   TeamIdx { get; private set; }
            public Color Color   { get; set; }
        }

        private interface IFutureAction
        {
            float Time { get; set; }
            void Invoke(BattleSim sim);
            bool ReSetupBattle { get; }
        }
        #endregion
    }
}
