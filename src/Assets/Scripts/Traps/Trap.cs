/*
 * Base for placed traps: networked entities that take no damage, fire when an enemy unit enters
 * their trigger, apply their effect, then reset, or are removed once their uses run out. A fire
 * request reaches _rpcRequestFire as an RPC. The master then counts down DelayBeforeTrigger in
 * Update, runs _onTriggeredServer and broadcasts Trigger, which spends a use and runs
 * _onTriggeredClient on each client. After m_resetTime seconds the master calls _reset and
 * broadcasts Reset, and subclasses call _onTrapResetFinished once their reset is done.
 * Highlighting and audio hooks also travel as RPCs, so their state changes in the handlers, not at
 * the call site.
 */
namespace RALRENOR
{
    using TMPro;
    using RALRENOR.Audio;
    using RALRENOR.Entities;
    using RALRENOR.OptNet;
    using RALRENOR.Units;
    using RALRENOR.Units.Data;
    using UnityEngine;

    public class Trap : Entity
    {
        /// <summary>
        /// Values are sent as bytes, so the member order is the wire format; reordering or
        /// inserting members changes what each client decodes.
        /// </summary>
        enum TrapRPC : byte
        {
            RequestFire,
            Trigger,
            Reset,
            PlayHook,
            Highlight,
            QueueVisualUpdate
        };

        public float TextHeightAboveTrigger = 0.1f;
        public GameObject TriggerVisuals;
        public GameObject UnleashedView;
        public GameObject Highlight;
        public Transform UsesRoot;
        public TextMeshPro[] UsesTexts;
        public TrapAudioPlayer AudioPlayer;
        public float DelayBeforeTrigger;
        public bool TestFire;

        /// <summary>
        /// Region read from the network instantiate data; it stays -1 if that read never happens.
        /// </summary>
        private int m_regionID = -1;

        private MaterialSwapper m_swapper;
        private bool m_isHighlighted;
        private Renderer[] m_visualRenderers;
        private float m_elapsedHighlightTime;
        /// <summary>
        /// Starting at -1 makes the first _updateUsesText call write the text for any non-negative
        /// count.
        /// </summary>
        private int m_numBeingDisplayed = -1;

        private AudioSource m_audioSource;
        private Transform m_cameraTransform;

        public int  NumUsesLeft { get; private set; }

        protected float     m_delayTimer;
        private bool        m_pendingTrigger;
        protected bool      m_hasUnleashed;
        /// <summary>
        /// Seconds since firing, counted only on the master and zeroed in _reset.
        /// </summary>
        protected float     m_timeSinceActivation;
        protected float     m_resetTime;
        /// <summary>
        /// Damage radius taken from UnitAttackMaxRange; subclasses use it in their range queries.
        /// </summary>
        protected float     m_radius;

        protected TrapTrigger m_trapTrigger;

        public override void Awake()
        {
            base.Awake();

            SetHighlight( false );
            _setUnleashedViewActive( false );

            NumUsesLeft = CurrentBattleStats.NumUses;
            _updateUsesText();

            m_audioSource = GetComponent< AudioSource >();
            m_visualRenderers = GetComponentsInChildren< Renderer >();
            m_cameraTransform = Camera.main.transform;

            m_swapper = new MaterialSwapper();

            m_radius = CurrentBattleStats.UnitAttackMaxRange;

            m_trapTrigger = GetComponentInChildren< TrapTrigger >();
            // The trigger volume is scaled to twice UnitAttackMinRange and the uses text sits just
            // above it. For example, a min range of 1.5 gives a scale of 3 and puts the text at
            // height 1.6.
            m_trapTrigger.SetTriggerScale( CurrentBattleStats.UnitAttackMinRange * 2f );
            m_resetTime = CurrentBattleStats.ResetTime;

            UsesRoot.localPosition = new Vector3( 0f, CurrentBattleStats.UnitAttackMinRange + TextHeightAboveTrigger, 0f );
        }

        /// <summary>
        /// Skips units that are still group spawning; subclasses pass this filter to their range
        /// queries.
        /// </summary>
        protected bool _unitTrapFilter( Entity entity )
        {
            return !entity.GetGroupSpawning();
        }

        protected override void _godsReadyCallback()
        {
            base._godsReadyCallback();

            // Every child object moves to the owner's attack layer.
            EntityUtil.ApplyToAllChildren( transform, ( Transform transform ) =>
            {
                transform.gameObject.layer = ( int )OwnerGod.GetAttackLayer();
            } );

            // Registration with the EntityManager happens here, once the owner is known and the
            // region ID from the instantiate data can be looked up.
            Region region = RegionManager.Instance.GetRegionWithID( m_regionID );
            OnSpawned( region );
            SetHighlight( false );

            // Trigger visuals and the uses text are hidden from everyone but the owner.
            if ( !OwnerGod.IsLocalPlayer() )
            {
                TriggerVisuals.SetActive( false );
                UsesRoot.gameObject.SetActive( false );
                SetHighlight( false );
            }
        }

        public override void Update()
        {
            base.Update();

            // Nothing below runs until the network instantiate is done.
            if ( !Instantiated )
            {
                return;
            }

            _updateUsesBillboard();

            // Inspector switch that fires the trap once and then clears itself.
            if ( TestFire )
            {
                Fire();
                TestFire = false;
            }

            // BELOW IS ALL JUST OWNER RPC SHIT. HOST ONLY //
            if ( PhotonNetwork.isMasterClient )
            {
                // A pending request waits out the delay. If the trap is still unleashed, as a
                // Permanent trap can be, the timer keeps running below zero and the trigger fires
                // on the first frame after _reset clears m_hasUnleashed.
                if ( m_pendingTrigger )
                {
                    m_delayTimer -= Time.deltaTime;
                    if ( m_delayTimer < 0f && !m_hasUnleashed )
                    {
                        m_pendingTrigger = false;
                        m_hasUnleashed = true;
                        _onTriggeredServer();
                        // The server effect runs first, then the Trigger RPC that spends the use
                        // on clients, then the trigger sound.
                        _sendRPC( ( byte )TrapRPC.Trigger );
                        _playAudioHook( TrapAudioPlayer.Hook.Trigger );
                    }
                }

                if ( m_hasUnleashed )
                {
                    m_timeSinceActivation += Time.deltaTime;
                    // With a ResetTime of 3, the reset runs on the first frame at or after 3
                    // seconds since the trigger.
                    if ( m_timeSinceActivation >= m_resetTime )
                    {
                        _reset();
                    }
                }
            }

            if ( m_isHighlighted )
            {
                God owner = OwnerGod;

                // A sine wave is mapped from -1..1 to 0..1 and then onto the min..max bias.
                // Elapsed 0 gives the midpoint, and pi/2 gives the max.
                m_elapsedHighlightTime += Time.deltaTime * Player.LocalPlayer.HighlightSpeed;
                float bias = ( Mathf.Sin( m_elapsedHighlightTime ) + 1f ) / 2f;
                _setHighlightBias( bias * ( Player.LocalPlayer.HighlightMaxBias - Player.LocalPlayer.HighlightMinBias ) + Player.LocalPlayer.HighlightMinBias );
            }

            _updateUsesText();
        }

        protected override bool _onNetInstantiate( GameNetReader reader )
        {
            base._onNetInstantiate( reader );

            // Stored here so _godsReadyCallback can look up the region later.
            m_regionID = reader.ReadRegionId();

            return true;
        }

        /// <summary>
        /// Dying spends all uses and goes straight to the end-of-reset path, which removes the
        /// trap.
        /// </summary>
        public override void Die()
        {
            NumUsesLeft = 0;
            _onTrapResetFinished();
        }

        public virtual void OnSpawned( Region region )
        {
            EntityManager.Instance.AddEntity( this );
        }

        public bool IsAbleToBeTriggered()
        {
            // True whenever the trap is not unleashed; remaining uses and pending requests are not
            // checked here.
            return !m_hasUnleashed;
        }

        public void Fire()
        {
            // Sent as an RPC, so the RequestFire handler decides whether the request is accepted.
            _sendRPC( ( byte )TrapRPC.RequestFire );
        }

        public void SetHighlight( bool shouldHighlight )
        {
            if ( Highlight != null )
            {
                // Only the owner's client can show the highlight; every other client hides it.
                if ( OwnerGod != null && OwnerGod.IsLocalPlayer() )
                {
                    Highlight.SetActive( shouldHighlight );
                }
                else
                {
                    Highlight.SetActive( false );
                }
            }
        }

        public void TrapTriggered( Collider other )
        {
            // In normal play only the master handles the trigger, and it requires a living enemy
            // unit. In the unit viewer, any client runs the same check.
            if ( !UnitViewerState.InUnitViewer )
            {
                if ( PhotonNetwork.isMasterClient )
                {
			        Unit unit = other.gameObject.GetComponent<Unit>();
			        if ( unit != null && !unit.IsDead() && unit.OwnerGod != OwnerGod )
			        {
				        _rpcRequestFire();
			        }
                }
            }
            else
            {
		        Unit unit = other.gameObject.GetComponent<Unit>();
		        if ( unit != null && !unit.IsDead() && unit.OwnerGod != OwnerGod)
		        {
			        _rpcRequestFire();
		        }
            }
        }

        /// <summary>
        /// Traps never report destruction, and the damage, damage-over-time and heal overrides
        /// below do nothing.
        /// </summary>
        public override bool IsDestroyed()
        {
            return false;
        }

        public override void TakeDamage(God attackingGod, Vector3 pos, float damage, bool isExplosive, float explosionRange = 0f, float explosionForce = 0f, EntityType entityType = EntityType.Invalid, bool ignoreInvulnerability = false, UnitKeywordStats attackerKeywordStats = null, bool ignoreArmor = false )
        {
        }

        public override void TakeDamageOverTime(God attackingGod, Vector3 pos, float damage, EntityType entityType)
        {
        }

        public override void Heal( God fromGod, float healthBack, EntityType byType )
        {
        }

        public override DamageableMaterial GetDamageableMaterial()
        {
            return DamageableMaterial.Flesh;
        }

        /// <summary>
        /// Returns the current position whatever the time.
        /// </summary>
        public override Vector3 PredictPositionAfterTime( float time )
        {
            return GetPos();
        }

        public override void SetHighlighted( bool isHighlighted )
        {
            // Skips sending when already in the requested state; the state itself only changes in
            // _setHighlight when the RPC arrives.
            if( m_isHighlighted == isHighlighted )
            {
                return;
            }

            // The payload is written before the send.
            _getRPCWriter( ( byte )TrapRPC.Highlight ).WriteBool( isHighlighted );
            _sendRPC( ( byte )TrapRPC.Highlight );
        }

        public override Bounds GetBounds()
        {
            return m_trapTrigger.GetTriggerBounds();
        }

        protected void _setUnleashedViewActive( bool active )
        {
            if ( UnleashedView )
            {
                UnleashedView.SetActive( active );
            }
        }

        protected void _triggerVisualUpdate()
        {
            _sendRPC( ( byte )TrapRPC.QueueVisualUpdate );
        }

        protected void _reset()
        {
            // Runs only on the master: the server hook, then the local flags are cleared, then the
            // Reset RPC runs each client's _onResetClient.
            _onResetServer();
            m_hasUnleashed = false;
            m_timeSinceActivation = 0f;
            _sendRPC( ( byte )TrapRPC.Reset );
        }

        protected void _onTrapResetFinished()
        {
            _setUnleashedViewActive( false );
            // With no uses left, the trap leaves the EntityManager, the master destroys the
            // object, and the owner's local client gives back one unit of population. Otherwise
            // the owner sees the trigger visuals and uses text again.
            if ( NumUsesLeft <= 0 )
            {
                EntityManager.Instance.OnEntityDestroyed( this );
                if ( PhotonNetwork.isMasterClient )
                {
                    Destroy( gameObject );
                }

                if ( OwnerGod && OwnerGod.IsLocalPlayer() )
                {
                    OwnerGod.ReduceUnitpopAlive( NetId, SpreadsheetName, 1 );
                }
            }
            else
            {
                if ( OwnerGod && OwnerGod.IsLocalPlayer() )
                {
                    TriggerVisuals.SetActive( true );
                    UsesRoot.gameObject.SetActive( true );
                }
            }
        }

        protected void _playAudioHook( TrapAudioPlayer.Hook hook )
        {
            // Only the master broadcasts sounds, so calls on other clients do nothing.
            if ( PhotonNetwork.isMasterClient )
            {
                _getRPCWriter( ( byte )TrapRPC.PlayHook ).WriteByte( ( byte )hook );
                _sendRPC( ( byte )TrapRPC.PlayHook );
            }
        }

        protected virtual void _onTriggeredClient()
        {
            EntityManager.Instance._triggerEntityEvent( this, Entity.EntityCallbackType.TRAP_TRIGGERED );
        }

        protected virtual void _onTriggeredServer()
        {
        }

        protected virtual void _onResetClient()
        {
        }

        protected virtual void _onResetServer()
        {
        }

        protected virtual void _onVisualUpdateClient()
        {
        }

        private void _setHighlight( bool highlighted )
        {
            base.SetHighlighted( highlighted );
            m_isHighlighted = highlighted;

            if ( highlighted )
            {
                // Materials are swapped to instances only once; then every renderer shows the
                // local player's highlight material and the pulse restarts.
                if( !m_swapper.IsInstanced )
                {
                    m_swapper.SetMaterialInstance( m_visualRenderers );

                    for( int i = 0; i < m_visualRenderers.Length; ++i )
                    {
                        m_visualRenderers[ i ].sharedMaterial = Player.LocalPlayer.HighlightMaterial;
                    }

                    m_elapsedHighlightTime = 0f;
                }
            }
            else
            {
                m_swapper.RestoreSharedMatMaterial();
            }
        }

        private void _updateUsesBillboard()
        {
            // Direction from the camera to the text, flattened to the ground plane, so the text
            // turns about the vertical axis only.
            Vector3 dir = UsesRoot.position - m_cameraTransform.position;
            dir.y = 0f;
            dir.Normalize();
            UsesRoot.forward = dir;
        }

        private void _updateUsesText()
        {
            // Writes every text copy, but only when the count has changed.
            if ( NumUsesLeft != m_numBeingDisplayed )
            {
                for ( int i = 0; i < UsesTexts.Length; ++i )
                {
                    UsesTexts[ i ].text = NumUsesLeft.ToString();
                }
                m_numBeingDisplayed = NumUsesLeft;
            }
        }

        private void _setHighlightBias( float bias )
        {
            for ( int i = 0; i < m_visualRenderers.Length; ++i )
            {
                // Writes _Bias on whatever material each renderer holds, which after
                // _setHighlight(true) is the highlight material.
                m_visualRenderers[ i ].sharedMaterial.SetFloat( "_Bias", bias );
            }
        }

        protected override bool _onRPCEvent( byte eventId, GameNetReader data )
        {
            // The base handler gets first claim on every event ID; returning false tells the
            // caller this class did not handle it.
            if ( base._onRPCEvent( eventId, data ) )
            {
                return true;
            }

            switch ( ( TrapRPC )( eventId ) )
            {
                case TrapRPC.RequestFire:
                {
                    _rpcRequestFire();
                    return true;
                }
                case TrapRPC.Reset:
                {
                    _rpcReset();
                    return true;
                }
                case TrapRPC.Trigger:
                {
                    _rpcTrigger();
                    return true;
                }
                case TrapRPC.QueueVisualUpdate:
                {
                    _rpcQueueVisualUpdate();
                    return true;
                }
                case TrapRPC.Highlight:
                {
                    _rpcHighlight( data.ReadBool() );
                    return true;
                }
                case TrapRPC.PlayHook:
                {
                    _rpcPlayHook( ( TrapAudioPlayer.Hook )data.ReadByte() );
                    return true;
                }
            }

            return false;
        }

        private void _rpcHighlight( bool highlight)
        {
            _setHighlight( highlight );
        }

        private void _rpcRequestFire()
        {
            // Ignored when no uses are left, when a request is already pending, or while unleashed
            // unless the trap is Permanent.
            if ( NumUsesLeft <= 0 || ( m_hasUnleashed && !CurrentBattleStats.Permanent ) || m_pendingTrigger )
            {
                return;
            }

            m_pendingTrigger = true;
            m_delayTimer = DelayBeforeTrigger;
        }

        private void _rpcTrigger()
        {
            // Permanent traps never spend uses. Otherwise a NumUses of 3 drops to 2 here on each
            // client.
            if( !CurrentBattleStats.Permanent )
            {
                --NumUsesLeft;
            }
            m_hasUnleashed = true;
            TriggerVisuals.SetActive( false );
            UsesRoot.gameObject.SetActive( false );
            _setUnleashedViewActive( true );
            _onTriggeredClient();
        }

        private void _rpcQueueVisualUpdate()
        {
            _onVisualUpdateClient();
        }

        private void _rpcReset()
        {
            // The subclass hook runs before the flag is cleared, on every client.
            _onResetClient();
            m_hasUnleashed = false;
        }

        private void _rpcPlayHook( TrapAudioPlayer.Hook hook )
        {
            AudioPlayer.Play( hook, m_audioSource, gameObject );
        }
    }
}
