/*
 * Builds the AI's candidate card plays for one god and scores them. The constructor caches
 * position-weight functions from AITactics, then _createActions assembles offense actions (towers,
 * traps, fixed build sequences), defense actions and two battle-sim actions, and drops AIAction
 * entries for which AIUtil.GetCardData finds no data in the god's cards. Each AIAction carries a
 * CustomWeight closure that reads live game state (war phase, hand, mana, owned entities) and a
 * CustomPositioner that picks where to play, usually by scanning spawnable grid points with a
 * weight function. GetBestAction scores every action through IAIActionList, adds skill-based noise
 * and returns the top positive one.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.AI
{
    [Serializable]
    public class AIActionList : IAIActionList
    {
        /// <summary>
        /// The weight functions and m_spotForTowerDestroyer are set before _createActions runs
        /// because the action factories read these fields while building the actions.
        /// </summary>
        public AIActionList( TestGod god, AITactics tactics, float skillLevel )
        {
            m_god = god;
            m_tactics = tactics;
            m_skillLevel = skillLevel;

            m_weightCannonTowerPos = m_tactics.WeightCannonTowerPos;
            m_weightTowerDestroyerPos = m_tactics.WeightTowerDestroyerPos;
            m_weightRisenCryptPos = m_tactics.WeightRisenCryptPos;
            m_weightRageTotemPos = m_tactics.WeightRageTotemPos;
            m_weightPlaceSpikes = m_tactics.WeightPlaceSpikes;
            // Must be assigned before _createActions: _actionTowerDestroyer copies this field's
            // value into its CustomPositioner when the action is built, so a later assignment
            // would not reach that action.
            m_spotForTowerDestroyer = _spotForTowerDestroyer;

            m_actions = _createActions();
        }

        public List<IAIAction> Actions
        {
            get { return m_actions; }
        }

        /// <summary>
        /// Weights come from actionList.GetActionWeight(i) but types and results come from
        /// actions[i], so the two must line up index for index and actions must hold at least
        /// NumActions items. Only positive weights are changed: a disabled action drops to 0,
        /// others get noise in [-maxNoise, maxNoise]. Example with maxNoise 0.3: weights [0.5, 0,
        /// 1.2] become roughly [0.2..0.8, 0, 0.9..1.5], so the first can still win when its roll is
        /// high and the third's is low. Noise can push a small weight such as 0.1 below zero, and
        /// if no weight stays positive the result is null.
        /// </summary>
        public static IAIAction GetBestAction( IAIActionList actionList, List<IAIAction> actions, float skillLevel, AITacticsData tacticsData )
        {
            // The noise range depends on skill level through the difficulty table.
            var maxNoise = tacticsData.DifficultyList.GetDifficultyInfo( skillLevel ).MaxAiNoise;

            // Static buffer cleared and refilled on each call, so no list is allocated per
            // decision; every call shares this one list.
            var weights = s_GetBestAction_weights;
            weights.Clear();

            for( int i = 0; i < actionList.NumActions; ++i )
                weights.Add( actionList.GetActionWeight( i ) );

            for( int i = 0; i < weights.Count; ++i )
            {
                if( weights[ i ] > 0 )
                {
                    // Disabling is checked per action type and skill level, so it applies after
                    // the card-based weight and before noise.
                    if( tacticsData.IsActionDisabled( actions[ i ].Type, skillLevel ) )
                        weights[ i ] = 0;
                    else
                        weights[ i ] += AIBrain.RandRange( -maxNoise, maxNoise );
                }
            }

            // A winner whose weight is zero or negative is rejected below, so null means nothing
            // is worth doing right now.
            var idx = AIUtil.MaxIndex( weights );

            if( weights[ idx ] > 0 )
            {
                return actions[ idx ];
            }

            return null;
        }

        /// <summary>
        /// Nesting order, inside out: this list, then TimeWeightedActionList, RollingActionList and
        /// RandomWeightedActionList, each also given the tactics. The null checks run first because
        /// the AIActionList constructor dereferences tactics immediately.
        /// </summary>
        public static IAIActionList CreateDefaultList( [ NotNull ] TestGod god, [ NotNull ] AITactics tactics, float skillLevel )
        {
            if ( god == null ) throw new ArgumentNullException( "god" );
            if ( tactics == null ) throw new ArgumentNullException( "tactics" );

            return new RandomWeightedActionList(
                new RollingActionList(
                    new TimeWeightedActionList(
                        new AIActionList( god, tactics, skillLevel ),
                        tactics ),
                    tactics ),
                tactics
            );
        }

        /// <summary>
        /// Passes this list as its own weight source, so the weights used are the raw ones from
        /// GetActionWeight rather than any wrapper's adjusted ones.
        /// </summary>
        public IAIAction GetBestAction( float skillLevel )
        {
            return GetBestAction( this, Actions, skillLevel, m_tactics.Data );
        }

        public int NumActions
        {
            get { return Actions.Count; }
        }

        public string GetActionType( int actionIndex )
        {
            return Actions[ actionIndex ].DebugInfo;
        }

        /// <summary>
        /// The action's own weight is scaled by the god's multiplier for its card; for example
        /// Weight 1.1 with a multiplier of 0.5 gives 0.55.
        /// </summary>
        public float GetActionWeight( int actionIndex )
        {
            var action = Actions[ actionIndex ];
            return action.Weight * m_god.GetWeightMult( action.Card );
        }

        /// <summary>
        /// Compares by reference and returns -1 when the action is not in the list.
        /// </summary>
        public int GetActionIndex( IAIAction action )
        {
            for( int i = 0; i < NumActions; ++i )
            {
                if( Actions[ i ] == action )
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Produces one line per included action in the form " info w:weight", reading weights
        /// through the interface so a wrapper list shows its adjusted values; a null filter
        /// includes every action.
        /// </summary>
        public static string GetDebugString( IAIActionList actionList, Func<IAIAction, bool> includeIf = null )
        {
            var str = "";
            for( int i = 0; i < actionList.NumActions; ++i )
            {
                var action = actionList.Actions[ i ];
                if( includeIf == null || includeIf( action ) )
                    str += " " + action.DebugInfo + " w:" + actionList.GetActionWeight( i ) + "\n";
            }
            return str;
        }

        public void OnDrawGizmos()
        {
        }

        public void OnDoAction( IAIAction a )
        {
        }

        /// <summary>
        /// The final order is offense actions, then defense actions, then the attack and defense
        /// battle-sim actions, and GetBestAction indexes into this order.
        /// </summary>
        private List<IAIAction> _createActions()
        {
            // Read once when the list is built, so both build sequences and their electric-tower
            // steps keep this value afterwards.
            var elecTowerWeight = m_tactics.Data.WeightElecTower;

            // The two InOrderListAction entries weigh elecTowerWeight only while preparing for war
            // and 0 otherwise; one holds two electric towers then a cannon, the other two cannons
            // then an electric tower.
            var offenseActions = new List<IAIAction>
            {
                new InOrderListAction( () => m_preparingForWar ? elecTowerWeight : 0, m_god,
                    _actionElecTower( elecTowerWeight ),
                    _actionElecTower( elecTowerWeight ),
                    _actionCannon()),

                new InOrderListAction( () => m_preparingForWar ? elecTowerWeight : 0, m_god,
                    _actionCannon(),
                    _actionCannon(),
                    _actionElecTower( elecTowerWeight ) ),

                _actionTowerDestroyer(),
                _actionRisenCrypt(),
                _actionRageTotem(),
                _actionElecTower(m_tactics.Data.WeightElecTowerComplement),
                _actionCannon( m_tactics.Data.WeightCoffinCannonHack ),
                _actionTrap( CardName.Spikes ),
            };

            // Same list object as offenseActions, so the traps added below also reach the final
            // list through AddRange.
            var offenseActionsList = offenseActions;
            // Only at skill 0.9 or higher are ManaCatalyst and Lightning offered; they reuse the
            // spikes placement and spikes weights through _actionTrap.
            if( m_skillLevel >= 0.9f )
            {
                offenseActionsList.Add( _actionTrap( CardName.ManaCatalyst ) );
                offenseActionsList.Add( _actionTrap( CardName.Lightning ) );
            }

            // Covers every offense entry, including the InOrderListAction sequences, which the
            // factories do not mark themselves.
            for( int i = 0; i < offenseActionsList.Count; ++i )
                offenseActionsList[ i ].PrepareForWar = true;

            // These actions leave PrepareForWar unset and their weights require that the war has
            // begun.
            var defenseActions = new List<IAIAction>
            {
                _actionDefTowerAgainstArcherByKnight(),
                _actionDefTowerByWizard(),
                _actionDefFromHeroByGiant(),
                _actionDefFromHeroByWarrior(),
                _actionFireFromSky(),
            };

            var actions = new List<IAIAction>();
            actions.AddRange( offenseActions );
            actions.AddRange( defenseActions );

            // The battle-sim actions are added last and are not given a card in this code.
            actions.Add( new AttackBattleSimAction( m_god, m_tactics, m_skillLevel ) );
            actions.Add( new DefenseBattleSimAction( m_god, m_tactics, m_skillLevel ) );

            // Only AIAction instances are checked, so InOrderListAction and other action kinds
            // stay in the list whatever their cards.
            _removeUnusableActions( actions );

            return actions;
        }

        private void _removeUnusableActions( List<IAIAction> actions )
        {
            actions.RemoveAll( a =>
            {
                if( a is AIAction && AIUtil.GetCardData( m_god.Cards, a.Card ) == null )
                    return true;
                return false;
            } );
        }

        /// <summary>
        /// Wraps the constant weight in a closure so both overloads share one implementation.
        /// </summary>
        private AIAction _actionTower( CardName cardName, Func<Vector3?> positioner, string debugInfo, float weight )
        {
            return _actionTower( cardName, positioner, debugInfo, () => weight );
        }

        /// <summary>
        /// The weight is non-zero only when preparing for war, the card is in hand and playable,
        /// and the positioner finds a point. The positioner runs once in the weight check and again
        /// when the action is placed, so the grid is scanned twice.
        /// </summary>
        private AIAction _actionTower( CardName cardName, Func<Vector3?> positioner, string debugInfo, Func<float> weight )
        {
            return new AIAction
            {
                Card = cardName,
                DebugInfo = debugInfo,
                PrepareForWar = true,
                CustomPositioner = positioner,
                CustomWeight = () =>
                {
                    if( m_preparingForWar && _hasCardInHand( cardName ) && _canCardBePlayed( cardName ) )
                    {
                        var point = positioner();
                        // A point within about 0.32 of the world origin is treated as no point;
                        // for example (0.2, 0, 0.2) has sqrMagnitude 0.08 and gives weight 0.
                        if( point.HasValue && point.Value.sqrMagnitude > 0.1f )
                        {
                            return weight();
                        }
                    }
                    return 0;
                }
            };
        }

        /// <summary>
        /// Writes into the PointForAction passed in and returns that same object, so every caller
        /// passing s_actionFireFromSky_spot sees it overwritten by the next call. Returns null when
        /// the opponent has no entities or the best clump weighs 1 or less.
        /// </summary>
        private PointForAction _spotForFireFromSky( PointForAction workingSpot )
        {
            var hasOpponents = m_tactics.GetEntities( m_god.GetOpponent(), EntityType.Any ).Count > 0;
            if( hasOpponents )
            {
                // ClumpSolver is static and shared, so Reset must come directly before Solve to
                // configure it for the opponent's units and towers.
                AITactics.ClumpSolver.Reset( m_tactics, 3.0f, EntityType.Unit | EntityType.Tower, null, m_god.GetOpponent() );
                Vector3 spot;
                float weight;
                AITactics.ClumpSolver.Solve( out spot, out weight );

                if( weight > 1 )
                {
                    workingSpot.Pos = spot;
                    workingSpot.Weight = weight;
                    return workingSpot;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the point with the strictly greatest weight, so ties go to the earlier point, then
        /// accepts it only if its weight is positive. Example: weights 0.4, 0.9, 0.9 pick the
        /// second point with weight 0.9; weights -1, -0.5 pick the second and then reject it,
        /// returning null. An empty point list also returns null.
        /// </summary>
        private PointForAction _getBestPointForAction( List<Vector3> gridPoints, Func<IGod, Vector3, float> weightFunc )
        {
            Vector3? towerPos = null;
            var bestWeight = float.MinValue;

            foreach( var point in gridPoints )
            {
                var weight = weightFunc( m_god, point );
                if( weight > bestWeight )
                {
                    towerPos = point;
                    bestWeight = weight;
                }
            }

            if( towerPos.HasValue )
            {
                // The weight function is evaluated again for the chosen point, and that second
                // value is the one tested and stored.
                var weight = weightFunc( m_god, towerPos.Value );
                if( weight > 0 )
                {
                    // The returned object is static and shared by all calls, so callers read Pos
                    // right away, as _getBestPoint does.
                    s_getBestPointForAction_spot.Pos = towerPos.Value;
                    s_getBestPointForAction_spot.Weight = weight;
                    return s_getBestPointForAction_spot;
                }
            }

            return null;
        }

        private Vector3? _pointForFireFromSky()
        {
            return _spotForFireFromSky( s_actionFireFromSky_spot )?.Pos;
        }

        /// <summary>
        /// Asks the tactics for the god's spawnable points on every call, so each weight check
        /// scans the current grid.
        /// </summary>
        private Vector3? _getBestPoint( Func<IGod, Vector3, float> weightFunc )
        {
            var gridPoints = m_tactics.GetAllSpawnablePoints( m_god );
            return _getBestPoint( gridPoints, weightFunc );
        }

        private Vector3? _getBestPoint( List<Vector3> gridPoints, Func<IGod, Vector3, float> weightFunc )
        {
            return _getBestPointForAction( gridPoints, weightFunc )?.Pos;
        }

        private Vector3? _spotForCannonTower()
        {
            return _getBestPoint( m_weightCannonTowerPos );
        }

        private Vector3? _spotForTowerDestroyer()
        {
            return _getBestPoint( m_weightTowerDestroyerPos );
        }

        private Vector3? _spotForRisenCrypt()
        {
            return _getBestPoint( m_weightRisenCryptPos );
        }

        private Vector3? _spotForRageTotem()
        {
            return _getBestPoint(m_weightRageTotemPos);
        }

        /// <summary>
        /// Every trap action places at the best point scored by the spikes weight function,
        /// whatever the trap card.
        /// </summary>
        public Vector3? _spotForSpikes( IGod god )
        {
            return _getBestPoint( m_weightPlaceSpikes );
        }

        /// <summary>
        /// The card may be swapped for the god's equivalent card, and the entity type used for the
        /// ownership count comes from that card.
        /// </summary>
        private AIAction _actionTowerDestroyer()
        {
            var card = m_tactics.GetEquivalentCard( m_god, CardName.TowerDestroyer );
            var entityType = m_tactics.Data.CommonData.GetEntityType( card );

            return new AIAction
            {
                Card = card,
                PrepareForWar = true,
                CustomPositioner = m_spotForTowerDestroyer,
                CustomWeight = () =>
                {
                    // The cheap checks come before the grid scan; the action is offered only when
                    // no entity of that type is owned and MagicPool is at least 12.
                    if( m_preparingForWar && _canCardBePlayed( card ) && _myEntityCount( entityType ) == 0 && m_god.MagicPool >= 12 )
                    {
                        var spot = _spotForTowerDestroyer();
                        if( spot.HasValue )
                            return m_tactics.Data.WeightTowerDestroyer;
                    }
                    return 0;
                }
            };
        }

        /// <summary>
        /// Gives a flat weight from the tactics data whenever a spot exists, without counting
        /// crypts already owned.
        /// </summary>
        private AIAction _actionRisenCrypt()
        {
            var card = CardName.RisenCrypt;
            return new AIAction
            {
                Card = card,
                PrepareForWar = true,
                CustomPositioner = _spotForRisenCrypt,
                CustomWeight = () =>
                {
                    if( m_preparingForWar && _canCardBePlayed( card ) )
                    {
                        var spot = _spotForRisenCrypt();
                        if( spot.HasValue )
                            return m_tactics.Data.WeightRisenCrypt;
                    }
                    return 0;
                }
            };
        }

        /// <summary>
        /// Gives a flat weight from the tactics data whenever a spot exists, without counting
        /// totems already owned.
        /// </summary>
        private AIAction _actionRageTotem()
        {
            var card = CardName.RageTotem;
            return new AIAction
            {
                Card = card,
                PrepareForWar = true,
                CustomPositioner = _spotForRageTotem,
                CustomWeight = () =>
                {
                    if( m_preparingForWar && _canCardBePlayed( card ) )
                    {
                        var spot = _spotForRageTotem();
                        if( spot.HasValue )
                            return m_tactics.Data.WeightRageTotem;
                    }
                    return 0;
                }
            };
        }

        /// <summary>
        /// Unlike the other tower types, the electric-tower weight function is read from the
        /// tactics each time an action is built rather than from a cached field.
        /// </summary>
        private AIAction _actionElecTower( float weight )
        {
            Func<IGod, Vector3, float> weightFunc = m_tactics.WeightElecTowerPos;
            Func<Vector3?> getter = () => _getBestPoint( weightFunc );
            return _actionTower( CardName.Electricity, getter, "ElecTower", weight );
        }

        /// <summary>
        /// Weight falls with cannons already owned: weightAdjust / (1 + count). With weightAdjust 1
        /// it is 1 for none owned and 1/3 for two owned.
        /// </summary>
        private AIAction _actionCannon( float weightAdjust = 1 )
        {
            var card = m_tactics.GetEquivalentCard( m_god, CardName.Cannon );

            // The count covers both the plain and the risen variant of whichever cannon card the
            // god uses.
            var entityType = ( card == CardName.CoffinCannon )
                ? ( EntityType.CoffinCannon | EntityType.RisenCoffinCannon )
                : ( EntityType.Cannon | EntityType.RisenCannon );

            return new AIAction
            {
                Card = card,
                PrepareForWar = true,
                CustomPositioner = _spotForCannonTower,
                CustomWeight = () =>
                {
                    if( m_preparingForWar && _canCardBePlayed( card ) )
                    {
                        var spot = _spotForCannonTower();
                        if( spot.HasValue )
                            return weightAdjust / (1+_myEntityCount( entityType ));
                    }
                    return 0;
                }
            };
        }

        /// <summary>
        /// Weight does not depend on a placement point: MagicPool of 2 or less uses
        /// WeightSpikesLowMagic, 3 or more uses WeightSpikesHighMagic.
        /// </summary>
        private AIAction _actionTrap( CardName trap )
        {
            return new AIAction
            {
                Card = trap,
                PrepareForWar = true,
                CustomPositioner = () => _spotForSpikes( m_god ),
                CustomWeight = () => m_preparingForWar && _canCardBePlayed( trap )
                    ? ( m_god.MagicPool <= 2 ? m_tactics.Data.WeightSpikesLowMagic : m_tactics.Data.WeightSpikesHighMagic )
                    : 0
            };
        }

        /// <summary>
        /// Gives weight 1.2 during war whenever an interception point exists; the positioner asks
        /// the tactics again for that point.
        /// </summary>
        private AIAction _actionDefFromHeroByGiant()
        {
            return new AIAction
            {
                Card = CardName.Giant,
                Type = ActionType.DefFromHeroByGiant,
                CustomPositioner = () => m_tactics.GetStrongThreatInterceptionFirstPoint( m_god ),
                CustomWeight = () => m_war && m_tactics.GetStrongThreatInterceptionFirstPoint( m_god ) != null ? 1.2f : 0
            };
        }

        /// <summary>
        /// Gives weight 1.3, above the giant's 1.2, when a flank position exists during war.
        /// </summary>
        private AIAction _actionDefFromHeroByWarrior()
        {
            return new AIAction
            {
                Card = CardName.Warrior,
                Type = ActionType.DefFromHeroByWarrior,
                CustomPositioner = () => m_tactics.GetStrongThreatInterceptionFlankPos( m_god ),
                CustomWeight = () => m_war && m_tactics.GetStrongThreatInterceptionFlankPos( m_god ) != null ? 1.3f : 0
            };
        }

        /// <summary>
        /// Plays the Warrior card despite the action's name, weighted 1.1 when a tower-defense
        /// position exists during war.
        /// </summary>
        private AIAction _actionDefTowerAgainstArcherByKnight()
        {
            return new AIAction
            {
                Card = CardName.Warrior,
                Type = ActionType.DefTowerAgainstArcherByKnight,
                CustomPositioner = () => m_tactics.GetDefTowerAgainstArcherByKnightPos( m_god ),
                CustomWeight = () => m_war && m_tactics.GetDefTowerAgainstArcherByKnightPos( m_god ) != null ? 1.1f : 0
            };
        }

        /// <summary>
        /// CustomPositioner unwraps with .Value, which throws InvalidOperationException when
        /// GetThreatenedTowerWizardPos returns null; the weight is non-zero only when it returns a
        /// value, and only while the god owns no Wizard entity.
        /// </summary>
        private AIAction _actionDefTowerByWizard()
        {
            var card = m_tactics.GetEquivalentCard( m_god, CardName.Wizard );
            return new AIAction
            {
                Card = card,
                Type = ActionType.DefTowerByWizard,
                CustomPositioner = () => m_tactics.GetThreatenedTowerWizardPos( m_god, EntityType.FlagTower ).Value,
                CustomWeight = () =>
                    m_war && _getMyEntities( EntityType.Wizard ).Count == 0 &&
                    m_tactics.GetThreatenedTowerWizardPos( m_god, EntityType.FlagTower ) != null
                        ? 1.1f
                        : 0
            };
        }

        /// <summary>
        /// Weight is the clump weight itself, so a denser enemy group ranks higher; both the weight
        /// check and the positioner rerun the clump solver.
        /// </summary>
        private AIAction _actionFireFromSky()
        {
            return new AIAction
            {
                Card = CardName.FireFromSky,
                Type = ActionType.FireFromSky,
                CustomPositioner = _pointForFireFromSky,
                CustomWeight = () =>
                {
                    // Passes ignoreMana true to CanBePlayed, unlike the other actions.
                    if( m_war && _canCardBePlayed( CardName.FireFromSky, true ) )
                    {
                        var spot = _spotForFireFromSky( s_actionFireFromSky_spot );
                        if( spot != null )
                        {
                            var weight = spot.Weight;
                            if( weight > 1 )
                                return weight;
                        }
                    }
                    return 0;
                }
            };
        }

        private CardInstance _getCardInHand( CardName cardName )
        {
            return AIUtil.GetCardInHand( m_god, cardName );
        }

        private bool _hasCardInHand( CardName cardName )
        {
            return _getCardInHand( cardName ) != null;
        }

        private int _myEntityCount( EntityType entityType )
        {
            return _getMyEntities( entityType ).Count;
        }

        /// <summary>
        /// A card not in hand gives false without calling CanBePlayed.
        /// </summary>
        private bool _canCardBePlayed( CardName cardName, bool ignoreMana = false )
        {
            var card = _getCardInHand( cardName );
            return card != null && card.CanBePlayed( ignoreMana );
        }

        /// <summary>
        /// Entity lists are looked up per call through the tactics, so counts reflect the current
        /// state.
        /// </summary>
        private IReadOnlyList<TestEntity> _getMyEntities( EntityType entityType )
        {
            return m_tactics.GetEntities( m_god, entityType );
        }

        /// <summary>
        /// Evaluated on every access, so the action closures always see the god's current war
        /// phase.
        /// </summary>
        private bool m_preparingForWar => m_god.PreparingForWar;
        private bool m_war => m_god.WarBegun();

        private List<IAIAction> m_actions;
        private TestGod m_god;
        private AITactics m_tactics;
        private readonly float m_skillLevel;

        private Func<IGod, Vector3, float> m_weightCannonTowerPos;
        private Func<IGod, Vector3, float> m_weightTowerDestroyerPos;
        private Func<IGod, Vector3, float> m_weightRisenCryptPos;
        private Func<IGod, Vector3, float> m_weightRageTotemPos;
        private Func<IGod, Vector3, float> m_weightPlaceSpikes;
        private Func<Vector3?> m_spotForTowerDestroyer;

        /// <summary>
        /// Initial capacity 20; reused by every GetBestAction call.
        /// </summary>
        private static List<float> s_GetBestAction_weights = new List<float>( 20 );
        /// <summary>
        /// Shared result holder returned by _getBestPointForAction and overwritten on its next
        /// call.
        /// </summary>
        private static PointForAction s_getBestPointForAction_spot = new PointForAction();
        private static PointForAction s_actionFireFromSky_spot = new PointForAction();

        /// <summary>
        /// Mutable holder for a placement point and its weight, reused through the static instances
        /// above.
        /// </summary>
        private class PointForAction
        {
            public Vector3 Pos;
            public float Weight;
        }

    }
}
