/*
 * Configures and builds the shared object pools for the AI and battle simulation and publishes
 * them through static fields. SetupPools runs on Awake, on OnValidate in the editor and from an
 * inspector button; each run builds new pools and replaces the static references. Three list pools
 * read dedicated PoolInfo fields, and the rest are matched in PoolInfos by type and tag, adding a
 * default entry when none exists. The PoolType chooses the implementation, Static pools are also
 * registered so ResetStaticPools can reset them together, and NoPooling forces DumbPool
 * everywhere.
 */
using System;
using System.Collections.Generic;
using RALRENOR.AI.Sim;
using UnityEngine;

namespace RALRENOR.AI
{
    public class AICache : Sirenix.OdinInspector.SerializedScriptableObject
    {
        public enum PoolType
        {
            None,
            Cycling,
            RefCounted,
            Static
        }

        /// <summary>
        /// One pool's settings, matched by Type and Tag; Size is passed only to Cycling and Static
        /// pools.
        /// </summary>
        public class PoolInfo
        {
            public Type Type;

            [Sirenix.OdinInspector.TableColumnWidth(50, false)]
            public int Size;

            [Sirenix.OdinInspector.TableColumnWidth(70, false)]
            public PoolType PoolType;

            /// <summary>
            /// Separates pools of the same type, such as the "sim" and "main" TestEntity pools; the
            /// empty default matches _addPoolForType's default tag.
            /// </summary>
            [Sirenix.OdinInspector.TableColumnWidth(50, false)]
            public string Tag = "";
        }

        /// <summary>
        /// Overrides every PoolType to None and hides the pool settings in the inspector.
        /// </summary>
        public bool NoPooling;

        /// <summary>
        /// Appended to by every Static pool _addPool builds and never cleared in this class, so
        /// ResetStaticPools reaches Static pools from every SetupPools run.
        /// </summary>
        static List<IStaticPool> s_staticPools = new List<IStaticPool>();

        [Sirenix.OdinInspector.TableList]
        [Sirenix.OdinInspector.HideIf( "NoPooling", true )]
        public List<PoolInfo> PoolInfos;

        /// <summary>
        /// PathPool and EntityStatPositionsPool both pool List&lt;Vector3&gt; with an empty tag, so
        /// a type lookup in PoolInfos would give them the same entry; dedicated fields keep their
        /// settings apart. A null field falls back to None.
        /// </summary>
        [Sirenix.OdinInspector.HideIf( "NoPooling", true )]
        public PoolInfo PathPoolInfo;

        [Sirenix.OdinInspector.HideIf( "NoPooling", true )]
        public PoolInfo AttributeModifierInfoPoolInfo;

        [Sirenix.OdinInspector.HideIf( "NoPooling", true )]
        public PoolInfo EntityStatPositionsPoolInfo;

        /// <summary>
        /// Static, so whichever AICache ran SetupPools last supplies the pools every caller uses.
        /// </summary>
        public static IObjectPool<List<Vector3>>                PathPool;
        public static IObjectPool<List<AttributeModifierInfo>>  AttributeModifiersPool;
        public static IObjectPool<BattleSim.EntityBattleInfo>   EntityBattleInfoPool;

        public static IObjectPool<FlyingPathRider>              FlyingPathRiderPool;
        public static IObjectPool<PathRider>                    PathRiderPool;
        public static IObjectPool<TestEntity>                   SimTestEntityPool;
        public static IObjectPool<TestEntity>                   MainTestEntityPool;
        public static IObjectPool<RuntimeEntityData>            SimRuntimeEntityDataPool;
        public static IObjectPool<RuntimeEntityData>            MainRuntimeEntityDataPool;

        public static IObjectPool<BattleSim>                    BattleSimPool;

        public static IObjectPool<BattleStatsTracker.EntityStat> EntityStatPool;
        public static IObjectPool<List<Vector3>>                EntityStatPositionsPool;
        public static IObjectPool<BattleStatsTracker.AttackStat> AttackStatPool;
        public static IObjectPool<BattleStatsTracker.InRangeStat> InRangeStatePool;
        public static IObjectPool<BattleStatsTracker>            BattleStatsTrackerPool;

        public static IObjectPool<StatusEffectAreaInfo>         SimStatusEffectAreaInfoPool;
        public static IObjectPool<StatusEffectAreaInfo>         MainStatusEffectAreaInfoPool;

        public static IObjectPool<SimGameInfo>                  SimGameInfoPool;
        public static IObjectPool<SimGameInfo>                  MainSimGameInfoPool;

        public static IObjectPool<SimAction>                    SimActionPool;
        public static IObjectPool<BattleSimBulkTester.SimTestCase>
                                                                SimTestCasePool;
        public static IObjectPool<List<SimAction>>              SimActionListPool;
        public static IObjectPool<List<CardName>>               CardListPool;

        public void Awake()
        {
            SetupPools();
        }

        public void OnValidate()
        {
            SetupPools();
        }

        [Sirenix.OdinInspector.Button]
        public void SetupPools()
        {
            PathPool                     = _addPool( () => new List<Vector3>( 32 ), PathPoolInfo );
            AttributeModifiersPool       = _addPool( () => new List<AttributeModifierInfo>( 10 ), AttributeModifierInfoPoolInfo );
            EntityStatPositionsPool      = _addPool( () => new List<Vector3>( 15 ), EntityStatPositionsPoolInfo );

            PathRiderPool                = _addPoolForType( () => new PathRider() );
            SimTestEntityPool            = _addPoolForType( () => new TestEntity( "sim" ), "sim" );
            MainTestEntityPool           = _addPoolForType( () => new TestEntity( "main" ), "main" );
            SimRuntimeEntityDataPool     = _addPoolForType( () => new RuntimeEntityData(), "sim" );
            MainRuntimeEntityDataPool    = _addPoolForType( () => new RuntimeEntityData(), "main" );
            SimGameInfoPool              = _addPoolForType( () => new SimGameInfo() );
            MainStatusEffectAreaInfoPool = _addPoolForType( () => new StatusEffectAreaInfo(), "main" );
            SimStatusEffectAreaInfoPool  = _addPoolForType( () => new StatusEffectAreaInfo(), "sim" );
            FlyingPathRiderPool          = _addPoolForType( () => new FlyingPathRider() );

            EntityBattleInfoPool         = _addPoolForType( () => new BattleSim.EntityBattleInfo() );
            BattleSimPool                = _addPoolForType( () => new BattleSim() );

            SimTestCasePool              = _addPoolForType( () => new BattleSimBulkTester.SimTestCase() );

            SimActionPool                = _addPoolForType( () => new SimAction() );
            SimActionListPool            = _addPoolForType( () => new List<SimAction>( 3 ) );

            BattleStatsTrackerPool       = _addPoolForType( () => new BattleStatsTracker() );
            EntityStatPool               = _addPoolForType( () => new BattleStatsTracker.EntityStat() );
            AttackStatPool               = _addPoolForType( () => new BattleStatsTracker.AttackStat() );
            InRangeStatePool             = _addPoolForType( () => new BattleStatsTracker.InRangeStat() );

            CardListPool                 = _addPoolForType( () => new List<CardName>( 10 ) );
        }

        /// <summary>
        /// Looks up PoolInfos by type and tag; on a miss it adds an entry with PoolType None and
        /// Size 99, so for example the first "sim" TestEntity lookup creates that entry, yields a
        /// DumbPool and shows up in the inspector table for later tuning.
        /// </summary>
        private IObjectPool<T> _addPoolForType<T>( Func<T> objectGenerator, string tag = "" )
        {
            var db = PoolInfos.Find( pi => pi.Type == typeof( T ) && pi.Tag == tag );
            if( db == null )
            {
                db = new PoolInfo { Type = typeof( T ), PoolType = PoolType.None, Size = 99, Tag = tag };
                PoolInfos.Add( db );
            }
            return _addPool( objectGenerator, db );
        }

        /// <summary>
        /// A null poolInfo is treated as None, so the Size reads in the Cycling and Static branches
        /// only happen with a real entry.
        /// </summary>
        private IObjectPool<T> _addPool<T>( Func<T> objectGenerator, PoolInfo poolInfo )
        {
            var poolType = poolInfo != null ? poolInfo.PoolType : PoolType.None;
            if( NoPooling )
                poolType = PoolType.None;

            switch( poolType )
            {
                case PoolType.None:
                        return new DumbPool<T>( objectGenerator );
                case PoolType.Cycling:
                        return new CyclingPool<T>( objectGenerator, poolInfo.Size );
                // RefCounted builds the same DumbPool as None.
                case PoolType.RefCounted:
                        return new DumbPool<T>( objectGenerator );
                case PoolType.Static:
                {
                    var staticPool = new StaticPool<T>( objectGenerator, poolInfo.Size );
                    s_staticPools.Add( staticPool );
                    return staticPool;
                }
            }

            // Reached for any PoolType value the switch does not list.
            return new DumbPool<T>( objectGenerator );
        }

        /// <summary>
        /// Calls Reset on every registered Static pool, including those from earlier SetupPools
        /// runs.
        /// </summary>
        public static void ResetStaticPools()
        {
            foreach( var sp in s_staticPools )
            {
                sp.Reset();
            }
        }
    }
}
