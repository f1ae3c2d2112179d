/*
 * Builds candidate defensive moves for the AI god and has a bulk tester simulate them under the
 * label "Defense". Calculate resets the shared pools and sim parameters, then runs one baseline
 * battle sim that fills a stats tracker. From that tracker it takes the most damaged tower and the
 * unit that hurt it most. The candidates are melee spawns at enemy menace positions, timed melee
 * and ranged spawns against that damager, defensive spells, and ranged units placed near towers.
 * Weight then scales the inherited weight plus a bonus that Calculate sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using RALRENOR.AI.Sim;
using UnityEngine;

namespace RALRENOR.AI
{

    public class DefenseBattleSimAction : BattleSimAction
    {
        /// <summary>
        /// Static, so it is shared by every instance; each Calculate that runs fully overwrites it
        /// with the bulk tester's stats.
        /// </summary>
        public static List<AITactics.BattleSimStats> DebugStats;
        /// <summary>
        /// Caps the number of lists the action-list pool holds, and sets the starting capacity of
        /// the list of candidate action lists.
        /// </summary>
        private const int MAX_ACTIONS = 100;
        private readonly RALRENOR.AI.Sim.SimGameInfo m_gameInfo;
        /// <summary>
        /// Ranged defensive cards with at-reserve-limit cards removed; refreshed by Calculate and
        /// read by _addTowerDefVsNonmobileUnit.
        /// </summary>
        private List<CardName> m_rangedCards;
        /// <summary>
        /// Holds reusable action lists of capacity 3; it is reset at the start of every Calculate
        /// that gets past the early return.
        /// </summary>
        private StaticPool<List<SimAction>> m_simActionPool = new StaticPool<List<SimAction>>( () => { return new List<SimAction>( 3 ); }, MAX_ACTIONS, null );
        private List<Vector3> m_points = new List<Vector3>( 10 );
        /// <summary>
        /// Parallel to m_times: entry p of m_times is the spawn time used with entry p of
        /// m_positions.
        /// </summary>
        private List<Vector3> m_positions = new List<Vector3>( 10 );
        private List<float> m_times = new List<float>( 10 );
        /// <summary>
        /// Reused by each Calculate to gather single- and multi-action candidate lists before they
        /// are sorted and de-duplicated.
        /// </summary>
        private List<List<SimAction>> m_calculateActionsLists = new List<List<SimAction>>( MAX_ACTIONS );

        public DefenseBattleSimAction( RALRENOR.AI.IGod god, RALRENOR.AI.AITactics tactics, float skillLevel )
            : base( god, tactics, skillLevel )
        {
        }

        public override float Weight
        {
            get
            {
                // Example with made-up data values: with WeightDefenseMin 0.5 and
                // WeightDefenseMult 2, a summed weight of 0.4 gives 0 and 0.6 gives 1.2.
                var weight = base.Weight + m_weightBonus;
                return ( weight >= TacticsData.WeightDefenseMin ) ? ( weight * TacticsData.WeightDefenseMult ) : 0.0f;
            }
        }

        public override void Calculate()
        {
            // On this early return m_weightBonus, DebugStats and the bulk tester keep their values
            // from the last full run.
            if ( !m_god.WarBegun() || m_tactics.Data.BrainOptions.DisableDefense ) return;

            // Cleared here, so the Undying Horror bonus lasts only while that card is still the
            // top tower damager.
            m_weightBonus = 0.0f;

            m_simActionPool.Reset();

            m_rangedCards = _getRangedDefCards();
            m_rangedCards.RemoveAll( m_atReserveLimitPredicate );

            m_battleSimParam.Reset();
            m_battleSimParam.God = m_god;
            m_battleSimParam.GameInfo = m_tactics.GameInfo;
            m_battleSimParam.StartEntities = _createStartEntities();
            m_battleSimParam.SimTime = m_tactics.Data.BattleSimData.DefSimTime;

            // The tester is reset with the filled parameters before any Add call, so every
            // candidate below is tested against this starting state.
            m_bulkTester.Reset( m_battleSimParam );

            var statsTracker = AICache.BattleStatsTrackerPool.GetObject();
            statsTracker.Reset();
            var battleSimNormalization = 0f;
            Sim.BattleSim battleSim = null;
            RALRENOR.Util.ILogger logger = null;
            // Runs the baseline sim with a null logger; the tower-damage queries further down read
            // the statsTracker this call fills.
            m_tactics.WeightBattleSimNormalization( m_battleSimParam, out battleSimNormalization, out battleSim, statsTracker, logger, m_entityPool );

            var meleeCards = AIUtil.GetMeleeCards( TacticsData, m_god );
            meleeCards.RemoveAll( m_atReserveLimitPredicate );

            var actionsLists = m_calculateActionsLists;
            actionsLists.Clear();

            // Each pairing of an opponent menace with an affordable melee card gives a one-action
            // list that spawns at the menace's position at time 0; menaces where the god cannot
            // spawn are skipped.
            foreach ( var menace in m_tactics.GetMenaces( m_god.GetOpponent() ) )
            {
                foreach ( var meleeCard in meleeCards )
                {
                    if ( !m_tactics.CanSpawnAtPos( m_god, menace.Position ) ) continue;

                    var actionList = m_simActionPool.GetObject();
                    actionList.Clear();

                    actionList.Add( _createSimAction( meleeCard, menace.Position, 0.0f ) );

                    actionsLists.Add( actionList );
                }
            }

            // If no tower is returned, no damager-based candidates are built and the only spell
            // candidates are Fortify ones.
            var target = statsTracker.GetMostDamagedTower( m_god );
            if ( target != null )
            {
                var damager = statsTracker.WhoDamagedMost( target );
                if ( damager != null )
                {
                    if ( damager.Name == CardName.UndyingHorror )
                    {
                        m_weightBonus = m_tactics.Data.WeightUndyingHorrorBonus;
                    }
                    // A damager with a positive top speed gets timed intercepts along its recorded
                    // path; one that cannot move gets ranged units at spots in range of where it
                    // stands.
                    if ( damager.AttackBattleStats.MaxSpeed > 0.0f )
                    {
                        _addTowerDefVsMobileUnit( statsTracker, damager, target, meleeCards, m_battleSimParam, actionsLists );
                    } else
                    {
                        _addTowerDefVsNonmobileUnit( damager );
                    }
                }
            }

            // Sorting puts equal lists next to each other so that the loop below can drop
            // duplicates; this assumes m_simActionComparison and m_simActionComparer agree on
            // equality.
            actionsLists.Sort( m_simActionComparison );

            // i only advances when no removal happens, so a run of any length collapses to one
            // list. Example: [A, A, B] loses index 1, then A is compared with B and i becomes 1,
            // which ends the loop.
            for ( var i = 0; i < actionsLists.Count - 1; )
            {
                var lhs = actionsLists[i];
                var rhs = actionsLists[i + 1];
                if ( m_simActionComparer.Compare( lhs, rhs ) == 0 )
                {
                    actionsLists.RemoveAt( i + 1 );
                }
                else
                {
                    ++i;
                }
            }

            for ( var i = 0; i < actionsLists.Count; ++i )
            {
                var actionList = actionsLists[i];
                m_bulkTester.Add( actionList );
            }

            // Spells and ranged placements go straight to the tester, so they skip the
            // de-duplication above.
            _addDefensiveSpells( target );

            _addRangedDefense();

            m_bulkTester.Run( "Defense", m_skillLevel );
            DebugStats = m_bulkTester.DebugStats;
        }

        /// <summary>
        /// Fortify gets one candidate at each of the god's entities, of any type. Every other
        /// castable spell is aimed only at the attacked tower, so with a null tower those spells
        /// add nothing.
        /// </summary>
        private void _addDefensiveSpells( TestEntity attackedTower )
        {
            var spellCards = AIUtil.GetSpellCards( m_tactics, m_god );
            spellCards.RemoveAll( m_cantCastSpellPredicate );
            for ( var i = 0; i < spellCards.Count; ++i )
            {
                var card = spellCards[i];
                m_points.Clear();
                if ( card == CardName.Fortify )
                {
                    var entities = m_tactics.GetEntities( m_god, EntityType.Any );
                    foreach ( var entity in entities )
                    {
                        m_points.Add( entity.Position );
                    }
                }
                else if ( attackedTower != null )
                {
                    m_points.Add( attackedTower.Position );
                }

                for ( var end = 0; end < m_points.Count; end++ )
                {
                    var point = m_points[end];
                    m_bulkTester.Add( card, point, 0.0f );
                }
            }
        }

        /// <summary>
        /// A ranged card is skipped when no assassination spot within its maximum attack range of
        /// the damager is found.
        /// </summary>
        private void _addTowerDefVsNonmobileUnit( TestEntity damager )
        {
            foreach ( var rangedCard in m_rangedCards )
            {
                var battleStats = m_tactics.Data.GetBattleStats( rangedCard );
                var position = m_tactics.GoodRangedAssassinationSpot( m_god, damager.GetPos(), battleStats.UnitAttackMaxRange );
                if ( position != null )
                {
                    m_bulkTester.Add( rangedCard, position.Value, 0.0f );
                }
            }
        }

        /// <summary>
        /// For each melee card, and for each pairing of a ranged card with a melee card, this
        /// predicts where the moving damager will be at useful spawn times, snaps that point to the
        /// nearest attack point and adds the timed spawns as one list.
        /// </summary>
        private void _addTowerDefVsMobileUnit( BattleStatsTracker stats, TestEntity damager, TestEntity tower, List<CardName> meleeCards, AITactics.BattleSimParam param, List<List<SimAction>> actionsLists )
        {
            var spawnDuration = TacticsData.SpawnDuration;
            var damageInRangeTime = stats.GetTimeOfInRange( damager, tower );
            // Latest spawn start that still lands the unit before the damager's first attack, with
            // a 0.3 s margin. Example: first attack at 5 s and a spawn duration of 1 s give 3.7 s.
            var firstAttackTime = stats.GetTimeOfFirstAttack( damager, tower ) - spawnDuration - 0.3f;

            var rangedCards = this._getRangedDefCards();
            rangedCards.RemoveAll( m_atReserveLimitPredicate );

            for ( var i = 0; i < meleeCards.Count; ++i )
            {
                var meleeCard = meleeCards[i];
                var magicPool = m_god.MagicPool;
                var numPerCast = m_battleSimInfo.GetEntityInfos( meleeCard ).NumPerCast;
                // magicPool is a local copy of the god's pool that is passed by ref.
                var timeTillCast = AIUtil.TimeTillCast( m_tactics, m_god, meleeCard, numPerCast, ref magicPool );

                // An attack-time spawn can never be earlier than the moment the card becomes
                // affordable.
                var attackTime = Mathf.Max( firstAttackTime, timeTillCast );

                // Aims at the moment the damager reaches range of the tower, or later if the card
                // cannot be cast by then.
                var postMoveTimeTillCast = Mathf.Max( damageInRangeTime - spawnDuration, timeTillCast );

                // The positions are the damager at cast time, when the spawn completes, at the
                // attack time and after its move into range.
                var entityPos = stats.GetEntityPosAtTime( damager, timeTillCast );
                var entityPostTillCast = stats.GetEntityPosAtTime( damager, timeTillCast + spawnDuration );

                var entityAttackPos = stats.GetEntityPosAtTime( damager, attackTime );
                var entityPostMovePos = stats.GetEntityPosAtTime( damager, postMoveTimeTillCast + spawnDuration );

                m_positions.Clear();
                m_positions.Add( entityPos );
                m_positions.Add( entityPostTillCast );
                m_positions.Add( entityAttackPos );
                m_positions.Add( entityPostMovePos );

                // A point inside the rage totem area is added only when it differs from the
                // spawn-complete position; it is paired with the fifth time entry.
                var totemPos = m_tactics.GetPointWithinRageTotem( m_god, entityPostTillCast );
                if ( totemPos != null && totemPos != entityPostTillCast )
                {
                    m_positions.Add( totemPos.Value );
                }

                m_times.Clear();
                // The five times match the five possible positions. Without the totem point only
                // four positions exist, so the fifth time is not read.
                m_times.Add( timeTillCast );
                m_times.Add( timeTillCast );
                m_times.Add( attackTime );
                m_times.Add( postMoveTimeTillCast );
                m_times.Add( timeTillCast );

                for ( var p = 0; p < m_positions.Count; ++p )
                {
                    AICache.SimTestCasePool.GetObject().Reset();

                    var actionList = m_simActionPool.GetObject();
                    actionList.Clear();

                    var pos = m_positions[p];
                    var attackPos = m_tactics.GetClosestAttackPoint( m_god, pos );
                    if ( attackPos != null )
                    {
                        pos = attackPos.Value;

                        var time = m_times[p];
                        // A spawn that would not finish before the sim ends is dropped. Example:
                        // SimTime 10 and spawn duration 1 allow times below 9.
                        if ( time < param.SimTime - spawnDuration )
                        {
                            // Bomber is tried only at times up to 0.2 s; other cards are tried at
                            // any time that passes the check above.
                            if ( !( meleeCard == CardName.Bomber && time > 0.2f ) )
                            {
                                // One action per unit the card produces per cast, all at the same
                                // point and time.
                                for ( var i2 = 0; i2 < numPerCast; ++i2 )
                                {
                                    actionList.Add( _createSimAction( meleeCard, pos, time ) );
                                }

                                actionsLists.Add( actionList );
                            }
                        }
                    }
                }
            }

            for ( var i = 0; i < rangedCards.Count; ++i )
            {
                var rangedCard = rangedCards[i];
                for ( var j = 0; j < meleeCards.Count; ++j )
                {
                    var meleeCard = meleeCards[j];
                    var magicPool = m_god.MagicPool;
                    // Despite its name, this holds the melee card's units per cast and sets how
                    // many melee actions are added.
                    var rangedCardNumPerCast = m_battleSimInfo.GetEntityInfos( meleeCard ).NumPerCast;

                    // The ranged cast is worked out first on the shared magicPool copy, so any
                    // change that call makes to it carries into the melee timing.
                    var rangedCardTimeTillCast = AIUtil.TimeTillCast( m_tactics, m_god, rangedCard, 1, ref magicPool );
                    var meleeCardTimeTillCast = AIUtil.TimeTillCast( m_tactics, m_god, meleeCard, rangedCardNumPerCast, ref magicPool );

                    var meleeCardAttackTime = Mathf.Max( firstAttackTime, meleeCardTimeTillCast );

                    var entityPos = stats.GetEntityPosAtTime( damager, meleeCardTimeTillCast );
                    var entityPostTillCast = stats.GetEntityPosAtTime( damager, meleeCardTimeTillCast + spawnDuration );

                    var entityAttackPos = stats.GetEntityPosAtTime( damager, meleeCardAttackTime );

                    m_positions.Clear();
                    m_positions.Add( entityPos );
                    m_positions.Add( entityPostTillCast );
                    m_positions.Add( entityAttackPos );

                    m_times.Clear();
                    m_times.Add( meleeCardTimeTillCast );
                    m_times.Add( meleeCardTimeTillCast );
                    m_times.Add( meleeCardAttackTime );
                    for ( var p = 0; p < m_positions.Count; ++p )
                    {
                        var pos = m_positions[p];
                        // This list comes from AICache.SimActionListPool rather than
                        // m_simActionPool.
                        var actionList = AICache.SimActionListPool.GetObject();
                        actionList.Clear();
                        var attackPos = m_tactics.GetClosestAttackPoint( m_god, pos );
                        if ( attackPos != null )
                        {
                            var rangedCardSimAction = this._getRangedAction( rangedCard, tower, rangedCardTimeTillCast );
                            if ( rangedCardSimAction != null )
                            {
                                var rangedCardEntityType = m_tactics.GetEntityType( rangedCard );

                                // The pair is kept only if at most 3 entities of the ranged card's
                                // type are already within 2 units of the ranged unit's spot.
                                var count = m_tactics.CountEntitiesWithinRange( m_god, rangedCardEntityType, rangedCardSimAction.Position, 2f );
                                if ( count <= 3 )
                                {
                                    actionList.Add( rangedCardSimAction );

                                    pos = attackPos.Value;

                                    var time = m_times[p];
                                    if ( time < param.SimTime - spawnDuration )
                                    {
                                        for ( var i2 = 0; i2 < rangedCardNumPerCast; ++i2 )
                                        {
                                            actionList.Add( _createSimAction( meleeCard, pos, m_times[p] ) );
                                        }

                                        actionsLists.Add( actionList );
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public string LogFilename
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike m_rangedCards, this card list is not filtered by the reserve-limit predicate.
        /// Each ranged card gets up to two candidates per tower plus one anti-menace candidate;
        /// null candidates are dropped.
        /// </summary>
        private void _addRangedDefense()
        {
            var towers = m_tactics.GetTowers( m_god );
            var rangedCards = _getRangedDefCards();
            foreach ( var rangedCard in rangedCards )
            {

                for ( var i = 0; i < towers.Count; ++i )
                {
                    var tower = towers[i];

                    // Static scratch list shared by all instances; it is cleared before each
                    // tower's pair is built.
                    var actions = s_addRangedDefense_actions;
                    actions.Clear();
                    actions.Add( _getRangedAction( rangedCard, tower, 0.0f ) );
                    actions.Add( _getRangedAction2( rangedCard, tower, 0.0f ) );

                    foreach ( var action in actions )
                    {
                        _addActionIfValid( action );
                    }
                }

                _addActionIfValid( _getAntiMenaceAction( rangedCard ) );
            }
        }

        private List<CardName> _getRangedDefCards()
        {
            return AIUtil.GetRangedDefCards( m_tactics, m_god );
        }

        private static List<SimAction> s_addRangedDefense_actions = new List<SimAction>( 2 );

        private void _addActionIfValid( SimAction act )
        {
            if ( act != null )
            {
                m_bulkTester.Add( act );
            }
        }

        /// <summary>
        /// Cards whose entity info has EngageAlongGround use the ground-spot search; the others use
        /// the general assassination spot. Both search in front of the tower and return null if no
        /// spot is found.
        /// </summary>
        private SimAction _getRangedAction( CardName card, TestEntity tower, float timeTillCast )
        {
            var battleStats = m_tactics.Data.GetBattleStats( card );

            var entityInfos = m_tactics.Data.CommonData.BattleSimInfo.GetEntityInfos( card );
            if ( entityInfos.EngageAlongGround )
            {
                var defendPos3 = _getDefendTowerPosAlongGround( m_god, tower, battleStats.UnitAttackMaxRange );

                if ( defendPos3 != null )
                {
                    return _createSimAction( card, defendPos3.Value, timeTillCast );
                }
            }
            else
            {
                var defendPos = _getDefendTowerPos( m_god, tower, battleStats.UnitAttackMaxRange );

                if ( defendPos != null )
                {
                    return _createSimAction( card, defendPos.Value, timeTillCast );
                }
            }

            return null;
        }

        private SimAction _getRangedAction2( CardName card, TestEntity tower, float timeTillCast )
        {
            var battleStats = m_tactics.Data.GetBattleStats( card );
            var defendPos2 = _getDefendTowerPos2( m_god, tower, battleStats.UnitAttackMaxRange );

            if ( defendPos2 != null )
            {
                return _createSimAction( card, defendPos2.Value, timeTillCast );
            }

            return null;
        }

        /// <summary>
        /// Returns null when the skill level disables DefFromWizardByArcher or no unthreatened
        /// menace position exists; otherwise it adds the tactics jitter vector to the spot.
        /// </summary>
        private SimAction _getAntiMenaceAction( CardName card )
        {
            if ( !TacticsData.IsActionDisabled( ActionType.DefFromWizardByArcher, m_skillLevel ) )
            {
                var position = m_tactics.GetUnthreatenedMenacePosForRangedUnit( m_god );
                if ( position != null )
                {
                    return _createSimAction( card, ( position.Value + m_tactics.GetJitterVector() ), 0.0f );
                }
            }
            return null;
        }

        private Vector3? _getDefendTowerPos( IGod god, TestEntity tower, float range )
        {
            var inFrontTowerPos = m_tactics.GetInFrontTowerPos( god, tower );

            if ( inFrontTowerPos != null )
            {
                return m_tactics.GoodRangedAssassinationSpot( god, inFrontTowerPos.Value, range );
            }
            return null;
        }
        private Vector3? _getDefendTowerPos2( IGod god, TestEntity tower, float range )
        {
            var towerPos = tower.GetPos();
            var inFrontTowerPos = m_tactics.GetInFrontTowerPos( god, tower );

            if ( inFrontTowerPos != null )
            {
                // Midpoint between the tower and its in-front point. Example: tower (0,0,0) and
                // front point (10,0,0) give (5,0,0).
                var mid = ( towerPos + inFrontTowerPos.Value ) * 0.5f;
                return m_tactics.GoodRangedAssassinationSpot( god, mid, range );
            }
            return null;
        }

        private Vector3? _getDefendTowerPosAlongGround( IGod god, TestEntity tower, float range )
        {
            var inFrontTowerPos = m_tactics.GetInFrontTowerPos( god, tower );

            if ( inFrontTowerPos != null )
            {
                return m_tactics.GoodGroundRangedAssassinationSpot( god, inFrontTowerPos.Value, range );
            }
            return null;
        }

        public override string DebugInfo
        {
            get { return "DBS:" + Card; }
        }

        /// <summary>
        /// With the Conditional attribute, calls to this method are compiled out unless FILE_LOG is
        /// defined, and the body is empty either way.
        /// </summary>
        [Conditional( "FILE_LOG" )]
        private void _fileLog( object o )
        {
        }
    }

}
