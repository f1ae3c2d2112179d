/*
 * Spreads a random field of spike props over the trap's radius and, when the trap fires, damages
 * enemy units in range, drops a pooled spike at each hit unit and later retracts all of them.
 * Awake builds the scatter, links each Spike back to this trap and fills the pool.
 * _onTriggeredServer runs on the master and records in m_spikeHitCount how many pooled spikes it
 * placed, and _onTriggeredClient and _retractSpikes animate only that many. Update on the master
 * requests the retract VisualResetTime seconds after firing, and the flag set by the queued visual
 * update is consumed in Update.
 */
namespace RALRENOR
{
    using RALRENOR.Entities;
    using UnityEngine;

    public class ScatterSpikeTrap : Trap
    {
        /// <summary>
        /// Seconds after firing before the master asks every client to retract the spikes. If this
        /// is not below the base reset time, _reset zeroes m_timeSinceActivation before it gets
        /// there and no retract is requested.
        /// </summary>
        public float    VisualResetTime = 1f;
        public Spike    SpecialHitSpike;
        /// <summary>
        /// Size of the pool of spikes placed on hit units; hits beyond this count still take damage
        /// but get no spike.
        /// </summary>
        public int MaxSpecialSpike = 10;

        public MegaScatterObject ScatterObject;

        /// <summary>
        /// Copied from the scatter object in Awake. With no ScatterObject they stay 0 and false, so
        /// the height test keeps only units at exactly the trap's height.
        /// </summary>
        private float        m_heightCutoff;
        private bool         m_usingNavCutoff;
        private Spike[]      m_spikes = new Spike[ 0 ];
        private System.Collections.Generic.List< Entity > m_entitiesInRange;
        private System.Collections.Generic.List<Entity > m_hitEntities;
        private Spike[]      m_specialHitSpikes;
        private int          m_spikeHitCount;
        private bool         m_playedReset;

        /// <summary>
        /// Set by the QueueVisualUpdate RPC handler and consumed once by the next Update.
        /// </summary>
        private bool m_triggerVisualUpdate;

        public override void Awake()
        {
            base.Awake();

            _setType(EntityType.SpikesTrap);

            m_entitiesInRange = new System.Collections.Generic.List< Entity >();
            m_triggerVisualUpdate = false;
            m_hitEntities = new System.Collections.Generic.List< Entity >();

            if ( ScatterObject )
            {
                // A fresh random seed per trap gives each instance its own spike layout.
                int seed = UnityEngine.Random.Range( 0, int.MaxValue );

                // Scales the scatter shape uniformly by m_radius, so the scatter area grows with
                // the damage radius.
                ScatterObject.shape.transform.localScale = new UnityEngine.Vector3(m_radius, m_radius, m_radius );
                ScatterObject.seed = seed;
                ScatterObject.ReScatter();

                // Collected after ReScatter so the freshly spawned spikes are found; each is given
                // this trap as its parent for ProcessHits.
                m_spikes = ScatterObject.GetComponentsInChildren< Spike >();
                for ( int i = 0; i < m_spikes.Length; ++i )
                {
                    m_spikes[ i ].SetParentTrap( this );
                }

                m_heightCutoff = ScatterObject.allowedHeightDifferential;
                m_usingNavCutoff = ScatterObject.onlyOnNavMesh;
            }

            m_specialHitSpikes = new Spike[ MaxSpecialSpike ];
            for ( int i = 0; i < m_specialHitSpikes.Length; ++i )
            {
                m_specialHitSpikes[ i ] = Instantiate( SpecialHitSpike );
                // Instantiate runs Awake on an active prefab, so a zero delay replaces the random
                // one and these spikes animate as soon as they are toggled.
                m_specialHitSpikes[ i ].OverrideDelay( 0f );
                // Parented under the scatter object when there is one, else under the trap.
                m_specialHitSpikes[ i ].transform.parent = ScatterObject ? ScatterObject.transform : transform;
            }
        }

        public override void Update()
        {
            base.Update();

            // Only the master requests the retract, and only once per firing: _onTriggeredServer
            // clears m_playedReset and _retractSpikes sets it.
            if ( PhotonNetwork.isMasterClient && m_hasUnleashed && m_timeSinceActivation >= VisualResetTime && !m_playedReset )
            {
                _triggerVisualUpdate();
            }

            if ( m_triggerVisualUpdate )
            {
                _retractSpikes();
                m_triggerVisualUpdate = false;
            }
        }

        /// <summary>
        /// Records an entity at most once, using a linear reference scan.
        /// </summary>
        public void AddHitTarget( Entity entity )
        {
            for ( int i = 0; i < m_hitEntities.Count; ++i )
            {
                if ( m_hitEntities[ i ] == entity )
                {
                    return;
                }
            }

            m_hitEntities.Add( entity );
        }

        protected override void _onVisualUpdateClient()
        {
            base._onVisualUpdateClient();
            // Defers the retract to Update.
            m_triggerVisualUpdate = true;
        }

        protected override void _onTriggeredServer()
        {
            base._onTriggeredServer();

            God opponent = OwnerGod.GetOpponent();

            // Per-firing state is reset before the scan, so hit counts and the reset flag never
            // carry over from the previous firing.
            m_spikeHitCount = 0;
            Vector3 pos = GetPos();
            m_playedReset = false;
            m_entitiesInRange.Clear();
            m_hitEntities.Clear();
            int murderSpree = 0;
            // Kills are counted only when the owner is a local human player, for the achievement
            // below.
            bool isLocalPlayer = OwnerGod.IsLocalPlayer() && !OwnerGod.IsAI();
            EntityManager.Instance.MapEntitiesOfGodWithinRange( opponent, pos, m_radius, ( Entity entity ) =>
            {
                // Raycast to check if navigation needs to be checked. //
                UnityEngine.Vector3 entityPos = entity.GetPos();
                UnityEngine.Vector3 trapPos = GetPos();

                // A navmesh raycast from the trap to the unit that hits something means the path
                // along the navmesh is blocked, so the unit is skipped.
                if ( m_usingNavCutoff )
                {
                    UnityEngine.AI.NavMeshHit hit;
                    UnityEngine.AI.NavMesh.Raycast( transform.position, entityPos, out hit, RALRENOR.Pathfinding.PathUtil.FilterSmallWalkable );

                    if ( hit.hit )
                    {
                        return;
                    }
                }

                // A negative cutoff disables the height check. Otherwise units more than
                // m_heightCutoff above or below the trap are skipped; for example, with a cutoff
                // of 2, a unit 2.5 higher is skipped.
                if ( m_heightCutoff >= 0f )
                {
                    if ( Mathf.Abs( entityPos.y - trapPos.y ) > m_heightCutoff )
                    {
                        return;
                    }
                }

	            float damage = CurrentBattleStats.UnitAttackStrengthMax;
                entity.TakeDamage( OwnerGod, trapPos, damage, DealsExplosive(), m_radius, CurrentBattleStats.ExplosiveForce, EntityType.Invalid, true );
                //spikes
                if ( m_spikeHitCount < m_specialHitSpikes.Length )  
                {
                    m_specialHitSpikes[ m_spikeHitCount ].transform.position = entityPos;
                    m_spikeHitCount++;
                }

                // Checked right after TakeDamage, so it counts units that are destroyed once this
                // hit returns.
                if( isLocalPlayer && entity.IsDestroyed() )
                {
                    ++murderSpree;
                }
            }, EntityType.Unit, _unitTrapFilter );

            if( isLocalPlayer )
            {
                RALRENOR.Achievement.AchievementManager.Instance.FireSpikeTrapMurderSpree( murderSpree );
            }
        }

        protected override void _onTriggeredClient()
        {
            base._onTriggeredClient();

            // Every scattered spike, plus only the pooled spikes placed on hits, plays the unleash
            // animation; false means not retracting.
            for ( int i = 0; i < m_spikes.Length; ++i )
            {
                m_spikes[ i ].ToggleVisuals( false );
            }

            for ( int i = 0; i < m_spikeHitCount; ++i )
            {
                m_specialHitSpikes[ i ].ToggleVisuals( false );
            }

            // A non-master owner never runs _onTriggeredServer, so it repeats the range, navmesh
            // and height tests locally to count kills for its achievement.
            if( !PhotonNetwork.isMasterClient && OwnerGod.IsLocalPlayer() )
            {
                int murderSpree = 0;
                God opponent = OwnerGod.GetOpponent();

                Vector3 pos = GetPos();

                EntityManager.Instance.MapEntitiesOfGodWithinRange( opponent, pos, m_radius, ( Entity entity ) =>
                {
                    // Raycast to check if navigation needs to be checked. //
                    UnityEngine.Vector3 entityPos = entity.GetPos();
                    UnityEngine.Vector3 trapPos = GetPos();

                    if ( m_usingNavCutoff )
                    {
                        UnityEngine.AI.NavMeshHit hit;
                        UnityEngine.AI.NavMesh.Raycast( transform.position, entityPos, out hit, RALRENOR.Pathfinding.PathUtil.FilterSmallWalkable );

                        if ( hit.hit )
                        {
                            return;
                        }
                    }

                    if ( m_heightCutoff >= 0f )
                    {
                        if ( Mathf.Abs( entityPos.y - trapPos.y ) > m_heightCutoff )
                        {
                            return;
                        }
                    }

                    // A unit counts as killed when its health is below UnitAttackStrengthMax, the
                    // damage the master applies.
                    if( ( entity as RALRENOR.Units.Unit ).Health < CurrentBattleStats.UnitAttackStrengthMax )
                    {
                        ++murderSpree;
                    }
                }, EntityType.Unit );

                if( !OwnerGod.IsAI() && murderSpree > 0 )
                {
                    RALRENOR.Achievement.AchievementManager.Instance.FireSpikeTrapMurderSpree( murderSpree );
                }
            }
        }

        protected override void _onResetClient()
        {
            base._onResetClient();
            // Unlike SpikesTrap, the reset finishes as soon as the Reset RPC arrives.
            _onTrapResetFinished();
        }

        private void _retractSpikes()
        {
            // Goes through _playAudioHook, which sends only from the master.
            _playAudioHook( RALRENOR.Audio.TrapAudioPlayer.Hook.Reset );
            m_playedReset = true;
            for ( int i = 0; i < m_spikes.Length; i++ )
            {
                m_spikes[ i ].ToggleVisuals( true );
            }

            for ( int i = 0; i < m_spikeHitCount; ++i )
            {
                m_specialHitSpikes[ i ].ToggleVisuals( true );
            }
        }
    }
}
