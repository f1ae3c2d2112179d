/*
 * Represents one networked player, human or AI, in a Photon room: it tracks that player's seat,
 * GodState, magic pool, XP and level and flag-tower counts, and turns played cards into spawn
 * requests. Photon instantiation fills identity and stats from instantiation data and sets a flag
 * that Update acts on the next frame, adding the god to the room and setting up voice. Seat
 * assignment sets team colour and layers and moves the state on, and the state changes made here
 * go through _changeState so OnStateChanged listeners see them. Magic accrues each frame only
 * during War or SuddenDeath. OnPhotonSerializeView streams five fixed fields followed by the
 * registered hooks in index order, and spawns reserve net ids before an RPC to the master client,
 * which non-master clients also run locally.
 */
#define RALRENOR_TRACE

using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RALRENOR.Net;
using RALRENOR.Entities;
using RALRENOR.GameModes;
using RALRENOR.GameStates;
using RALRENOR.OptNet;

using Hashtable = ExitGames.Client.Photon.Hashtable;

using ReadOnly = Sirenix.OdinInspector.ReadOnlyAttribute;
using ShowInInspector = Sirenix.OdinInspector.ShowInInspectorAttribute;
using RALRENOR.AI;

namespace RALRENOR
{
	public partial class God : Photon.PunBehaviour, IRegionOwner
	{
		/// <summary>
		/// Set together with GodID and GodIDHash by _setGUID from instantiation data slot 0.
		/// </summary>
		public string GodIDString;
		/// <summary>
		/// Result of StringToHash over GodIDString, so every client that receives the same id
		/// string computes the same hash.
		/// </summary>
		public uint GodIDHash;

		// Controller
		public RemotePlayer RemotePlayerPrefab;

		// Globals
		[Header("God Stats")]
		public float MagicPool;
		/// <summary>
		/// Target transform for mana effects fired toward a god that is not the local player's god,
		/// in AddMagic(int, int, Vector3).
		/// </summary>
		public GameObject ChestLocator;
		public GameObject ManaFloatingEffect;
		public LootShooterData ManaFloatingData;

		[Header("God Layers")]
		// Layers
		public int EntityLayer;
		public int AttackLayer;
		
		// Public Delegates
		// Seat
		public delegate void SeatAssignedHandler(Seat seat);
		/// <summary>
		/// Raised with the new seat from AssignSeat when a non-null seat is given, and from
		/// RpcSeatAssigned.
		/// </summary>
		public event SeatAssignedHandler OnSeatAssigned;

		public delegate void GodCallback();

		public event GodCallback OnSeatVacated;

		// Game Flow
		public event GodCallback OnGameEntered;
		public event GodCallback OnGameExit;

		/// <summary>
		/// Receives both the previous and the new state; _changeState does not compare them, so old
		/// and new can be equal.
		/// </summary>
		public delegate void StateChangeHandler(GodState oldState, GodState newState);
		public event StateChangeHandler OnStateChanged;

		public event GodCallback OnGameWon;
		public event GodCallback OnGameLost;
		public event GodCallback OnDestroyed;
		public event GodCallback OnReadyForNextRound;
		public event GodCallback OnInit;

		public event GodCallback OnMatchEnded;
		public event GodCallback OnMatchBegun;

		public delegate void CancelInviteHandler(bool remainInQueue);
		public event CancelInviteHandler OnInviteCanceled;

		public delegate void FactionChosenHandler(Faction faction);

		// Public Properties
		public string GodID { get; protected set; }
		
		[ShowInInspector]
		public float MagicFillRate { get; private set; }

		public int MaskIndex
		{
			get
			{
				return m_maskIndex;
			}
		}

		public Seat Seat
		{
			get
			{
				return m_seat;
			}
		}

		public Faction Faction
		{
			get
			{
				return m_faction;
			}
			set
			{
				m_faction = value;
			}
		}	
		

		public Faction ArenaChosen
		{
			get
			{
				return m_arenaChosen;
			}
			set
			{
				m_arenaChosen = value;
			}
		}

		public int XP { get; private set; }
		public int Level { get; private set; }

		public string Name { get; protected set; }

		// Photon Voice Props
		public PhotonVoiceRecorder VoiceRecorder { get; set; }
		public PhotonVoiceSpeaker VoiceSpeaker { get; set; }
		public AudioSource VoiceSource { get; set; }

		// State
		[ReadOnly]
		public GodState State;

		// Protected Fields
		protected int m_seatIndex = -1;
		protected Seat m_seat;
		protected int m_maskIndex;
		/// <summary>
		/// Set at the end of OnPhotonInstantiate and cleared by _internalInit after its one-time
		/// setup has run.
		/// </summary>
		protected bool m_needsInitializing = false;
		/// <summary>
		/// Guards _internalAddToRoomOnly so the room's AddGodToRoom runs at most once for this god.
		/// </summary>
		protected bool m_notAddedToRoom = true;

		// Private Fields
		private EntityPopTracker m_popTracker = null;

		// Client Only
		private bool m_wasClientLastFrame = false;
		private int m_totalFlagTowers;

		// Local
		private bool m_isLocalPlayer = false;
		/// <summary>
		/// While true, the local player's Update keeps calling ShowHiddenEntities until a War frame
		/// reveals the hidden entities; ResetHiddenTowersBool arms it again.
		/// </summary>
		private bool m_hasntShownHiddenEntities = true;
		/// <summary>
		/// Ticked every frame during War and SuddenDeath, and looked up by InvokeCard to mark a
		/// card as used.
		/// </summary>
		private CardInstanceList m_cardInstanceList = new CardInstanceList();

		// Serialization hooks
		private SortedList<int, Action<PhotonStream>> m_serializers = new SortedList<int, Action<PhotonStream>>();
		/// <summary>
		/// Both lists are keyed by a caller-chosen index and sorted, so writers and readers run in
		/// ascending index order on every client, after the five fixed fields.
		/// </summary>
		private SortedList<int, Action<PhotonStream>> m_deserializers = new SortedList<int, Action<PhotonStream>>();

		//Mute
		private bool m_isMuted = false;

		private SSTP.PUNVoiceSettingsData m_voiceSettings = null;

		int m_numberOfFlagTowers;
		int m_numberOfEnemyFlagTowers;

		/// <summary>
		/// Set when AssignSeat receives a null seat; ReassignSeatToNewRef uses it to finish the
		/// colour, layer and state setup once the real Seat object arrives.
		/// </summary>
		bool m_alarmPending;

		/// <summary>
		/// Stays Invalid until assigned; _placeFlagTowers uses it as the key into the faction info
		/// list.
		/// </summary>
		Faction m_faction = Faction.Invalid;
		Faction m_arenaChosen = Faction.Invalid;

		#region Init

		/// <summary>
		/// On clients that do not own this view, the next deserialized update overwrites both
		/// values with the owner's.
		/// </summary>
		public void SetXPandLevel(int xp, int level)
		{
			XP = xp;
			Level = level;
		}

		public Color TeamColor
		{
			get
			{
				if (GameManager.Instance != null)
				{
					// Falls back to seat index 0 when there is no seat, so a seatless god gets the
					// first player colour rather than black; black is only returned when no
					// GameManager exists.
					return GameManager.Instance.PlayerDataList.GetColorByIndex( Seat ? SeatNumber : 0, TeamColors.ColorType.Primary );
				}
				return Color.black;
			}
		}

		/// <summary>
		/// Returns a BasePlayer only if the god's parent has one; OnPhotonInstantiate parents
		/// remote gods under their RemotePlayer.
		/// </summary>
		public BasePlayer GetPlayer()
		{
			if (transform.parent != null)
			{
				BasePlayer player = transform.parent.GetComponent<BasePlayer>();
				if (player)
				{
					return player;
				}
			}

			return null;
		}

		/// <summary>
		/// The unit viewer always counts as fighting; otherwise it needs a GameManager with
		/// fighting enabled.
		/// </summary>
		public bool IsFighting
		{
			get
			{
				if ( UnitViewerState.InUnitViewer )
				{
					return true;
				}

				GameManager gameManager = GameManager.Instance;
				return gameManager && gameManager.FightingEnabled;
			}
		}
		#endregion

		#region Monobehaviour Callbacks
		/// <summary>
		/// Starts every god as a spectator before any network data arrives; OnPhotonInstantiate
		/// sets the same state again when the view is created.
		/// </summary>
		public virtual void Awake()
		{
			_changeState(GodState.Spectating);

			m_popTracker = new EntityPopTracker();
			m_wasClientLastFrame = !PhotonNetwork.isMasterClient;

			m_hasntShownHiddenEntities = true;
		}

		public virtual void OnEnterGame()
		{
			RALRENORDebug.Trace("OnEnterGame");

			m_numberOfEnemyFlagTowers = 0;
			m_numberOfFlagTowers = 0;
		

			// Only the master client places flag towers, and only for a god that has left the
			// Spectating state.
			if(!IsSpectator() && PhotonNetwork.isMasterClient)
			{//place flag towers
				_placeFlagTowers();
			}

			if (OnGameEntered != null)
			{
				OnGameEntered();
			}
		}

		public virtual void OnLeaveGame()
		{
			if (OnGameExit != null)
			{
				OnGameExit();
			}
			
		}

	
		/// <summary>
		/// Removes the god from the active room, when one exists, before notifying OnDestroyed
		/// listeners.
		/// </summary>
		public virtual void OnDestroy()
		{
			if (ActiveRoomState.Instance && ActiveRoomState.Instance.Room != null)
			{
				ActiveRoomState.Instance.Room.RemoveGodFromRoom(this);
			}

			if (OnDestroyed != null)
			{
				OnDestroyed();
			}
		}
		/// <summary>
		/// Called at the top of every Update but does work only once per instantiation: room
		/// registration, voice setup, then OnInit, after which the flag is cleared.
		/// </summary>
		protected void _internalInit()
		{
			if( m_needsInitializing )
			{
				_internalAddToRoomOnly();
				_initVoice();

				if (OnInit != null)
				{
					OnInit();
				}

				m_needsInitializing = false;
			}
		}
		/// <summary>
		/// Can also be called on its own; the m_notAddedToRoom guard keeps a later _internalInit
		/// from adding the god a second time.
		/// </summary>
		protected void _internalAddToRoomOnly()
		{
			if( m_notAddedToRoom )
			{
				ActiveRoomState.Instance.Room.AddGodToRoom(this);
				m_notAddedToRoom = false;
			}
		}


		public virtual void Update()
		{
			_internalInit();

			// Magic income and card instance timers advance only in War and SuddenDeath, so pools
			// and card timers hold still during preparation and between rounds.
			if(State == GodState.War || State == GodState.SuddenDeath)
			{
				_updateMagic();
				m_cardInstanceList.Update(Time.deltaTime);
			}

			m_wasClientLastFrame = !PhotonNetwork.isMasterClient;

			if (IsLocalPlayer())
			{
				//show hidden entities after a frame to give system to update and add entities
				ShowHiddenEntities();
			}
		}
		#endregion

		#region Voice
		/// <summary>
		/// AI gods get no voice components. For the local human player with a recorder and a
		/// profile it caches the voice settings, starts with transmission off when self-mute or
		/// non-VR push-to-talk is chosen, and sets up the mic HUD outside VR.
		/// </summary>
		private void _initVoice()
		{
			if( !IsAI() )
			{
				VoiceRecorder = GetComponent<PhotonVoiceRecorder>();
				VoiceSpeaker = GetComponent<PhotonVoiceSpeaker>();
				VoiceSource = GetComponent<AudioSource>();

				if( IsLocalPlayer() && VoiceRecorder != null && PlayerProfile.CurrentPlayer != null)
				{
					m_voiceSettings = PlayerProfile.CurrentPlayer.VoiceSettings;

					//if user has chose to set muted in settings
					if( m_voiceSettings.m_muteSelf || ( !BootstrapMainUI.Instance.isVRMode && m_voiceSettings.m_useNonVRPushToTalk ) )
					{
						VoiceRecorder.Transmit = false;
					}

					m_isMuted = m_voiceSettings.m_muteSelf;

					if (!BootstrapMainUI.Instance.isVRMode)
					{
						UI.Controllers.HUDController.Instance.SetupMicUI(this);
					}
				}
			}
		}

		/// <summary>
		/// Muting always stops transmission. Unmuting only resumes it when push-to-talk is off;
		/// with push-to-talk on, PushToTalkOn decides. m_voiceSettings must already have been
		/// cached by _initVoice.
		/// </summary>
		public void MuteSelf( bool muted )
		{
			if( muted )
			{
				VoiceRecorder.Transmit = false;
			}
			else if( !m_voiceSettings.m_useNonVRPushToTalk )
			{
				VoiceRecorder.Transmit = true;
			}

			m_isMuted = muted;
		}

		/// <summary>
		/// Transmits only for an unmuted player whose settings use push-to-talk; PushToTalkOff
		/// undoes it under the same conditions.
		/// </summary>
		public void PushToTalkOn()
		{
			if( VoiceRecorder != null && !m_isMuted && m_voiceSettings.m_useNonVRPushToTalk )
			{
				VoiceRecorder.Transmit = true;
			}
		}

		public void PushToTalkOff()
		{
			if( VoiceRecorder != null && !m_isMuted && m_voiceSettings.m_useNonVRPushToTalk )
			{
				VoiceRecorder.Transmit = false;
			}
		}

		/// <summary>
		/// Starts transmission for an unmuted player regardless of the push-to-talk setting.
		/// </summary>
		public void OnOpenMicOn()
		{
			if( !m_isMuted )
			{
				VoiceRecorder.Transmit = true;
			}
		}
		#endregion

		#region Casting
		/// <summary>
		/// Resolves the card's randomized prefab to a network prefab index, starts the matching
		/// spawn and deducts the cost. The four kind checks are independent, so a card reporting
		/// two kinds spawns and pays for each. The card instance is marked used even if no kind
		/// matched.
		/// </summary>
		public void InvokeCard(ChooserWidgetElementData elementChosen, Vector3 spawnPos)
		{
			float magicSpent = SpawnCost(elementChosen);

			if ( elementChosen.IsSpell() )
			{
				int prefabIndex = NetManager.Instance.GetPrefabIndex( elementChosen.RandomizedPrefab.name );
				_invokeSpell(prefabIndex, spawnPos);
				SpendMagic(magicSpent);
			}

			if ( elementChosen.IsTower() )
			{
				int prefabIndex = NetManager.Instance.GetPrefabIndex( elementChosen.RandomizedPrefab.name );
				_spawnTower(prefabIndex, spawnPos);

				SpendMagic(magicSpent);
			}

			if ( elementChosen.IsUnit() )
			{
				int prefabIndex = NetManager.Instance.GetPrefabIndex( elementChosen.RandomizedPrefab.name );
				_spawnUnits(prefabIndex, spawnPos, elementChosen.NumUnits, true, elementChosen.FormationPrefab != null ? elementChosen.FormationPrefab.name : null );
				SpendMagic(magicSpent);
			}

			if (elementChosen.IsTrap())
			{
				int prefabIndex = NetManager.Instance.GetPrefabIndex( elementChosen.RandomizedPrefab.name );
				_spawnTrap( prefabIndex, spawnPos );
				SpendMagic( magicSpent );
            }

			// The lookup may return null, in which case no use is recorded.
			var cardInstance = GetCardInstanceList().GetCardInstance(elementChosen);

			if (cardInstance != null)
			{
				cardInstance.OnUse();
			}
		}

		/// <summary>
		/// Cost and population limits come from the card data, which receives whether this god is
		/// AI so each side can be priced differently.
		/// </summary>
		public float SpawnCost(ChooserWidgetElementData data)
		{
			return data.MatchSpawnCost(IsAI());
		}

		public int MaxPopulation(ChooserWidgetElementData data)
		{
			return data.MatchMaxPopulation(IsAI());
		}
		#endregion
		
		#region State Changing
		public void SetLocalPlayer()
		{
			m_isLocalPlayer = true;
		}

		/// <summary>
		/// Enters War, resets the pool to the GameManager's initial value and takes the
		/// fortification manager out of preparation mode.
		/// </summary>
		public void OnWarStarted()
		{
			_changeState(GodState.War);
			_initMagic();

			if(FortificationManager.Instance)
			    FortificationManager.Instance.SwitchPrepareForWar(false);
		}

		public void OnGodWonGame()
		{
			if (OnGameWon != null)
			{
				OnGameWon();
			}
		}

		public void OnGodLostGame()
		{
			if (OnGameLost != null)
			{
				OnGameLost();
			}
		}

		public void OnMatchComplete()
		{
			if (OnMatchEnded != null)
			{
				OnMatchEnded();
			}
		}

		public void OnMatchStarted()
		{
			if ( OnMatchBegun != null )
			{
				OnMatchBegun();
			}
		}

		public void OnGodReadyForNextRound()
		{
			if( OnReadyForNextRound != null )
			{
				OnReadyForNextRound();
			}
		}

		/// <summary>
		/// The single path for state changes in this class; it raises OnStateChanged every time,
		/// even when newState equals the current state.
		/// </summary>
		private void _changeState(GodState newState)
		{
			GodState oldState = State;
			State = newState;

			if (OnStateChanged != null)
			{
				OnStateChanged(oldState, State);
			}
		}

		/// <summary>
		/// Counterpart of OnWarStarted: enters PrepareForWar and turns the fortification manager's
		/// preparation mode on.
		/// </summary>
		public virtual void OnPrepareForWarStarted()
		{
			_changeState(GodState.PrepareForWar);
			
			if(FortificationManager.Instance)
			    FortificationManager.Instance.SwitchPrepareForWar(true);
		}

		public virtual void ResetHiddenTowersBool()
		{
			m_hasntShownHiddenEntities = true;
		}

		public virtual void OnRoundFinished()
		{
			_changeState(GodState.RoundOver);
		}
		#endregion

		#region Magic
		/// <summary>
		/// Subtracts without a lower bound; callers are expected to check GetAvailableMagic first.
		/// </summary>
		public void SpendMagic(float magicAmount)
		{
			MagicPool -= magicAmount;
		}

		/// <summary>
		/// Stores the base rate scaled by the match multiplier for this side, e.g. a base of 1.5
		/// with a user multiplier of 2 gives a MagicFillRate of 3 per second.
		/// </summary>
		public void SetMagicFillrate(float value)
		{
			IMatchSettings matchSettings = GameStates.ActiveRoomState.Instance.MatchSettings;
			float rateMult = IsAI() ? matchSettings.OppMagicMult : matchSettings.UserMagicMult;

			//NOTE : Save values only through Magic Fill Rate
			float warMagicRate = value * rateMult;
			MagicFillRate = warMagicRate;
		}

		/// <summary>
		/// In the unit viewer a fixed amount is reported instead of the real pool, so any card can
		/// be afforded there.
		/// </summary>
		public float GetAvailableMagic()
		{
			if ( UnitViewerState.InUnitViewer )
			{
				return 10000;
			}

			return MagicPool;
		}
		#endregion

		#region Helpers
		public bool IsSpectator()
		{
			return State == GodState.Spectating;
		}

		public bool WarBegun()
		{
			if ( UnitViewerState.InUnitViewer )
			{
				return true;
			}

			return State == GodState.War;
		}

		public void SetMagic(float magicPoints)
		{
			MagicPool = magicPoints;
		}

		public virtual bool IsLocalPlayer()
		{
			return m_isLocalPlayer;
		}

		public PhotonPlayer GetPhotonPlayer()
		{
			return photonView.owner;
		}

		/// <summary>
		/// A plain type test against AIPlayer; subclasses can override it.
		/// </summary>
		public virtual bool IsAI()
		{
			return this is AI.AIPlayer;
		}

		public LayerMask GetEntityLayer()
		{
			return EntityLayer;
		}

		public LayerMask GetAttackLayer()
		{
			return AttackLayer;
		}

		public Color GetColor()
		{
			return Color;
		}

		/// <summary>
		/// Null when there is no GameManager; otherwise the GameManager picks the opponent.
		/// </summary>
		public God GetOpponent()
		{
			if (GameManager.Instance == null)
			{
				return null;
			}

			return GameManager.Instance.GetOpponent(this);
		}

		/// <summary>
		/// -1 means no seat, matching the value streamed by OnPhotonSerializeView for a seatless
		/// god.
		/// </summary>
		public int SeatNumber
		{
			get
			{
				if(!Seat)
				{
					return -1;
				}

				return Seat.SeatNumber;
			}
		}

		public float GetMagicFillRate()
		{
			return MagicFillRate;
		}
		#endregion

		#region Networking
		// Photon View
		public override void OnPhotonInstantiate(PhotonMessageInfo info)
		{
			base.OnPhotonInstantiate(info);

			// Set instantiation data
			/*
			 * 0 - String GUID
			 * 1 - int mask index
			 * 2 - int XP
			 * 3 - int Level
			 * 4 - string name
			 * 5 - Controller Platform
			 * 6 - bool controlling hoverboard
			 * */
			_setSeat();
			// The state is reset to Spectating before the instantiation data is read; slot 0 gives
			// the id, 1 the mask, 2 and 3 XP and level, 4 the name.
			_changeState(GodState.Spectating);

			_setGUID((string)photonView.instantiationData[0]);

			m_maskIndex = (int)photonView.instantiationData[1];

			XP = (int)photonView.instantiationData[2];
			Level = (int)photonView.instantiationData[3];
			Name = (string)photonView.instantiationData[4];

			// Instantiate controller on remote clients
			if(!photonView.isMine && RemotePlayerPrefab != null)
			{
				//Instantiate the remote player controller 
				RemotePlayer remotePlayer = GameObject.Instantiate( RemotePlayerPrefab, Vector3.zero, Quaternion.identity );

				// The remote player controller survives scene loads, and the god is parented under
				// it so GetPlayer can find it.
				GameObject.DontDestroyOnLoad( remotePlayer );

				//Link the remote player to the god directly
				transform.SetParent( remotePlayer.transform );

				ControllerSetup.ControllerPlatform controllerPlatform = (ControllerSetup.ControllerPlatform)photonView.instantiationData[5];
				bool controllingHoverboard = (bool)photonView.instantiationData[6];

				//Initialize the player controller for the global state of the player
				remotePlayer.Init( this, controllerPlatform, controllingHoverboard );
			}

			// Initialization is deferred to the next Update through _internalInit rather than done
			// here.
			m_needsInitializing = true;
		}

		/// <summary>
		/// Throws on a duplicate index because two writers on the same key could not be ordered;
		/// the matching reader must use the same index in RegisterDeserializerHook.
		/// </summary>
		public void RegisterSerializerHook(int index, Action<PhotonStream> writer)
		{
			if( m_serializers.ContainsKey( index ) )
			{
				throw new Exception("Trying to register a serializer for a god but on the same index as something else. Index required to guarantee order of reads/writes.");
			}
			m_serializers.Add( index, writer );
		}

		public void RegisterDeserializerHook(int index, Action<PhotonStream> reader)
		{
			if( m_deserializers.ContainsKey( index ) )
			{
				throw new Exception("Trying to register a deserializer for a god but on the same index as something else. Index required to guarantee order of reads/writes.");
			}
			m_deserializers.Add( index, reader );
		}

		/// <summary>
		/// The fixed fields are written and read in the same order: pool, seat number, state byte,
		/// XP, level. Hooks follow in ascending index order, e.g. hooks on 2 and 5 always run 2
		/// then 5, whatever order they were registered in.
		/// </summary>
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			// Serialize out
			if (stream.isWriting)
			{
				stream.SendNext(MagicPool);
				stream.SendNext(m_seat != null ? m_seat.SeatNumber : -1);
				stream.SendNext((byte)State);
				stream.SendNext(XP);
				stream.SendNext(Level);

				foreach( KeyValuePair<int, Action<PhotonStream>> pair in m_serializers )
				{
					pair.Value(stream);
				}
			}
			// Deserialize in
			else
			{
				// The casts must match the written types exactly: float, int, byte, int, int.
				MagicPool = (float)stream.ReceiveNext();
				int seatNumber = (int)stream.ReceiveNext();
				byte stateByte = (byte)stream.ReceiveNext();
				XP = (int)stream.ReceiveNext();
				Level = (int)stream.ReceiveNext();

				// Only a real change goes through _changeState, so remote listeners do not get an
				// event on every update.
				if( (byte)State != stateByte )
				{
					_changeState( (GodState)stateByte );
				}

				// A remote copy adopts a seat only once, when it has none and the owner sends a
				// real seat number that the GameManager can resolve; the AutoJoinedGame state byte
				// becomes the autoAccept flag.
				if (!m_seat && seatNumber != -1 && GameManager.Instance)
				{
					Seat seat = GameManager.Instance.GetSeat(seatNumber);

					if (seat != null)
					{
						_setSeat(seat);
						_initLocalDataFromSeatAssignment(seatNumber, stateByte == (byte)GodState.AutoJoinedGame);
					}
				}

				foreach (KeyValuePair<int, Action<PhotonStream>> pair in m_deserializers)
				{
					pair.Value(stream);
				}
			}
		}
		/// <summary>
		/// Sent to all targets including this client, so OnInviteCanceled fires locally as well.
		/// </summary>
		public void CancelInvite(bool remainInQueue)
		{
			photonView.RPC("RpcCancelInvite", PhotonTargets.All, remainInQueue);
		}
		#endregion

		#region Seat
		static void _log(string log)
		{
		}

		/// <summary>
		/// Hides the mic HUD for the local non-VR player while the seat changes and shows it again
		/// afterwards; a null seat stores index -1.
		/// </summary>
		private void _setSeat(Seat seat = null)
		{
			if(IsLocalPlayer() && !BootstrapMainUI.Instance.isVRMode && UI.Controllers.HUDController.HasInstance )
			{
				UI.Controllers.HUDController.Instance.SetMicUIEnabled( false );
			}

			string innerLine = seat != null ? "[setting seat]" : "[set seat to NULL]";

			_log(__FUNCTION_._ + " Begin: " + innerLine + ", m_seatIndex = " + m_seatIndex);
			m_seat = seat;
			m_seatIndex = seat != null ? seat.SeatNumber : -1;

			innerLine = seat != null ? "[setting seat]" : "[set seat to NULL]";
			_log(__FUNCTION_._ + " End: " + innerLine + ", m_seatIndex = " + m_seatIndex);

			if(IsLocalPlayer() && !BootstrapMainUI.Instance.isVRMode && UI.Controllers.HUDController.HasInstance )
			{
				UI.Controllers.HUDController.Instance.SetMicUIEnabled( true );
			}
		}

		/// <summary>
		/// Local player is moving to spectators and must vacate their seat.
		/// </summary>
		public void VacateSeat()
		{
			if(m_seat == null)
			{
				_log("God was asked to vacate his seat but he didn't think he had one: " + GodIDString);
				return;
			}

			_log("SEAT BEING VACATED FOR " + GodIDString);
			_setSeat(null);

			// Not gonna wait for RPC/photon observed state. Wanna be immediate changes.
			if(!GameManager.Instance.AIPlayerPresent)
			{
				// Outside AI matches the state returns to Spectating right away and is announced
				// to the other clients; with an AI player present the state is left unchanged.
				_returnToSpectating();
			}

			if(OnSeatVacated != null)
			{
				OnSeatVacated();
			}
		}

		/// <summary>
		/// A null seat defers the colour, layer and state setup through m_alarmPending; a real seat
		/// sets them up now, updates the local HUD and raises OnSeatAssigned.
		/// </summary>
		public void AssignSeat(Seat seat, int seatNumber, bool autoAccept)
		{
			if(!BootstrapMainUI.Instance.isVRMode && IsLocalPlayer())
			{
				UI.Controllers.HUDController.Instance.SetMicUIEnabled( false );
			}

			_setSeat(seat);

			// Overwrites the -1 that _setSeat stores for a null seat, so GetCachedSeatNumber still
			// reports the intended seat while the Seat object is pending.
			m_seatIndex = seatNumber;

			if (seat == null)
			{
				// Do this when Seat is ready
				m_alarmPending = true;
			}
			else
			{
				_initLocalDataFromSeatAssignment(seat.SeatNumber, autoAccept);

				if(!BootstrapMainUI.Instance.isVRMode && IsLocalPlayer())
				{
					UI.Controllers.HUDController.Instance.SetPlayerName( Name, seat.SeatNumber, seat.AISeat );
					UI.Controllers.HUDController.Instance.SetMicUIEnabled( true );
				}

				if (OnSeatAssigned != null)
				{
					OnSeatAssigned(m_seat);
				}
			}
		}

		/// <summary>
		/// The seat must be non-null when a setup is pending, because its SeatNumber is read; the
		/// deferred setup always uses autoAccept false, so the state becomes DecidingWhetherToPlay.
		/// </summary>
		public void ReassignSeatToNewRef(Seat seat)
		{
			_setSeat(seat);

			if (m_alarmPending)
			{
				_initLocalDataFromSeatAssignment(seat.SeatNumber, false);
				m_alarmPending = false;
			}
		}

		public int GetCachedSeatNumber()
		{
			return m_seatIndex;
		}

		/// <summary>
		/// Copies the seat's primary colour, entity layer and attack layer from the player data
		/// list, then moves to AutoJoinedGame or DecidingWhetherToPlay depending on autoAccept.
		/// </summary>
		private void _initLocalDataFromSeatAssignment(int seatNumber, bool autoAccept)
		{
			PlayerDataList playerList = GameManager.Instance.PlayerDataList;

			Color = playerList.GetColorByIndex(seatNumber, TeamColors.ColorType.Primary);
			EntityLayer = playerList.GetEntityLayerByIndex(seatNumber);
			AttackLayer = playerList.GetAttackLayerByIndex(seatNumber);

			if (autoAccept)
			{
				_changeState(GodState.AutoJoinedGame);
			}
			else
			{
				_changeState(GodState.DecidingWhetherToPlay);
			}
		}

		/// <summary>
		/// Winners, and losers when the match does not evict them, return to WaitingToPlay; an
		/// evicted loser goes to Spectating unless it is already spectating.
		/// </summary>
		public virtual void OnGameOver(bool winner)
		{
			bool instantLoser = GameStates.ActiveRoomState.Instance.MatchSettings.EvictLoser;

			if (winner || !instantLoser)
			{
				_changeState(GodState.WaitingToPlay);
			}
			else if (State != GodState.Spectating)
			{
				_changeState(GodState.Spectating);
			}
		}
		#endregion

		#region Pop Tracking
		/// <summary>
		/// Counts only flag towers lost during War, on the local player's god. With 3 towers, one
		/// loss leaves 2 and plays TowerLost; the next leaves 1 and plays OneTowerLeft; losing the
		/// last plays nothing.
		/// </summary>
		public virtual void OnTowerDestroyed(Tower tower)
		{
			if( tower as FlagTower != null && GameManager.State.War == GameManager.Instance.GameState && IsLocalPlayer())
			{
				m_numberOfFlagTowers--;

				// The narrator stays silent while the EntityManager is removing entities in bulk,
				// though the count still drops.
				if ( ! ( EntityManager.Instance ? EntityManager.Instance.IsRemovingEntities : false ) )
				{
					if ( m_numberOfFlagTowers > 1 )
					{
						UI.Narrator.Instance.Play(Audio.NarratorAudioPlayer.Hook.TowerLost);
					}
					else if ( m_numberOfFlagTowers == 1 )
					{
						UI.Narrator.Instance.Play(Audio.NarratorAudioPlayer.Hook.OneTowerLeft);
					}
				}
				
			}
		}

		public virtual void OnTrapDestroyed(Trap trap)
		{
		}

		public virtual void OnAddEntity(Entity e)
		{
		}

		/// <summary>
		/// Mirrors OnTowerDestroyed for the opponent's flag towers, announcing a loss only while at
		/// least one enemy tower remains.
		/// </summary>
		public virtual void OnOpponentTowerDestroyed(Tower tower)
		{
			if (tower as FlagTower != null && GameManager.State.War == GameManager.Instance.GameState && IsLocalPlayer())
			{
				m_numberOfEnemyFlagTowers--;

				bool isRemoving = EntityManager.Instance ? EntityManager.Instance.IsRemovingEntities : false;

				if ( m_numberOfEnemyFlagTowers > 0 && !isRemoving )
				{
					RALRENOR.UI.Narrator.Instance.Play(Audio.NarratorAudioPlayer.Hook.EnemyTowerLost);
				}
			}
		}

		public virtual void OnOpponentTrapDestroyed(Trap trap)
		{
		}

		/// <summary>
		/// Only entities of type Unit owned by this god receive the victory or defeat call.
		/// </summary>
		public virtual void SignalGameWon()
		{
			EntityManager.Instance.MapEntitiesOfGod(this, entity => entity.OnVictory(), EntityType.Unit);
		}

		public virtual void SignalGameLost()
		{
			EntityManager.Instance.MapEntitiesOfGod(this, entity => entity.OnDefeat(), EntityType.Unit);
		}
		#endregion

		#region GUI Signals
		public virtual void OnDecidedToPlay()
		{
			_changeState(GodState.WaitingToPlay);
		}
		#endregion

		#region Unit Handling
		public void AddUnitpopAlive(int startId, string sheetName, int count)
		{
			m_popTracker.AddUnitpopAlive(startId, sheetName, count);
		}
		
		public void ReduceUnitpopAlive(int startId, string sheetName, int count)
		{
			m_popTracker.ReduceUnitpopAlive(startId, sheetName, count);
		}
		
		public void AddUnitpopAlive(Entity e)
		{
			m_popTracker.AddUnitpopAlive(e);
		}
		
		public void ReduceUnitpopAlive(Entity e)
		{
			m_popTracker.ReduceUnitpopAlive(e);
		}

		public int GetUnitCount(string unitName)
		{
			return m_popTracker.GetUnitCount(unitName);
		}

		public void ClearUnitCount()
		{
			m_popTracker.ClearEntityPopTracker();
		}

		/// <summary>
		/// Each call adds one own tower and one enemy tower to the counts that the destruction
		/// handlers decrement; OnEnterGame resets both to zero.
		/// </summary>
		public void AddFlagTowerPair()
		{
			m_numberOfFlagTowers++;
			m_numberOfEnemyFlagTowers++;
		}
		#endregion

		public CardInstanceList GetCardInstanceList()
		{
			return m_cardInstanceList;
		}

		/// <summary>
		/// Runs only during War. It activates every entity flagged ShouldInitiallyHide and clears
		/// the flag, then disarms itself so the search runs once until ResetHiddenTowersBool.
		/// </summary>
		public void ShowHiddenEntities()
		{
			if (m_hasntShownHiddenEntities)
			{
				if (GameManager.Instance.GameState == GameManager.State.War)
				{
					EntityManager.Instance.MapEntities( entity =>
					{
						entity.ShouldInitiallyHide = false;
						entity.gameObject.SetActive( true );

					}, filter: e => e.ShouldInitiallyHide );

					m_hasntShownHiddenEntities = false;
				}
			}
		}

		/// <summary>
		/// Does the same colour and layer setup as _initLocalDataFromSeatAssignment without
		/// touching the state, and does nothing for seat -1.
		/// </summary>
		public void _setupSeatCommon( int seatNumber )
		{
			if ( seatNumber == -1 )
			{
				return;
			}

			PlayerDataList playerList = GameManager.Instance.PlayerDataList;

			Color = playerList.GetColorByIndex( seatNumber, TeamColors.ColorType.Primary );
			EntityLayer = playerList.GetEntityLayerByIndex( seatNumber );
			AttackLayer = playerList.GetAttackLayerByIndex( seatNumber );
		}

		protected virtual bool _isNonLocalPlayer()
		{
			return !IsLocalPlayer();
		}

		protected virtual bool _isMasterClient()
		{
			return PhotonNetwork.isMasterClient;
		}

		protected void _initMagic()
		{
			MagicPool = GameManager.Instance.InitialMagicPool;
		}

		/// <summary>
		/// Spawns one stronghold for this god's faction at each region's flag location, tags it
		/// with the region id and reserves one net id per tower.
		/// </summary>
		void _placeFlagTowers()
		{
			if(m_seat != null && m_seat.Regions!= null)
			{
				for(int i =0; i < m_seat.Regions.Length; ++i)
				{
					//spawn flag tower based on faction and godid(side)
					Region region = m_seat.Regions[i];
					EntitySpawnOptions flagTowerSpawnData = new EntitySpawnOptions( GameplayDataManager.Instance.Data.FactionInfoList.FactionInfos[Faction].FactionStronghold,  region.FlagLocation.position);
					flagTowerSpawnData.InstanceParams.WriteRegionId( region.ID );

					if (PhotonNetwork.isMasterClient)
					{
						flagTowerSpawnData.NetId = RALRENOR.OptNet.NetManager.Instance.AssignNetIdForServer(1);
					}
					else
					{
						flagTowerSpawnData.NetId = RALRENOR.OptNet.NetManager.Instance.AssignNetIdForClient(1);
					}

					EntityManager.Instance.SpawnEntities( this, flagTowerSpawnData );
				}
			}
		}

		/// <summary>
		/// Uses unscaled time unless an AI player is present, so time scaling affects income only
		/// in AI matches. At a fill rate of 2 with dt 0.5, 1 point is added before clamping.
		/// </summary>
		void _updateMagic()
		{
			float dt = Time.unscaledDeltaTime;

			if (GameManager.Instance != null && GameManager.Instance.AIPlayerPresent)
			{
				dt = Time.deltaTime;
			}

			float magicToAdd = MagicFillRate * dt;

			AddMagic(magicToAdd);
		}

		/// <summary>
		/// The GameManager, when present, clamps the pool in place after every addition.
		/// </summary>
		public void AddMagic(float amount)
		{
			MagicPool += amount;
			if(GameManager.Instance)
			    GameManager.Instance.ClampMagic(ref MagicPool);
		}

		/// <summary>
		/// Credits the god in the given seat, not necessarily this one, and fires one mana effect
		/// per point. Effects fly to that god's chest locator, or to the camera with a downward
		/// offset when it is the local player's god. Zero or negative amounts add magic but fire no
		/// effects.
		/// </summary>
		public void AddMagic(int amount, int seatNumber, Vector3 startEffectPos)
		{
			God god = GameManager.Instance.GetGodInSeat(seatNumber);

			if(god)
			{
				god.AddMagic(amount);

				if (god != Player.LocalPlayer.God)
				{
					//shoot multiple
					for (int i = 0; i < amount; ++i)
					{
						LootShooter.Fire(ManaFloatingEffect, startEffectPos, god.ChestLocator.transform, ManaFloatingData, Vector3.zero);
					}
				}
				else
				{
					for (int i = 0; i < amount; ++i)
					{
						LootShooter.Fire(ManaFloatingEffect, startEffectPos, Camera.main.transform, ManaFloatingData, new Vector3(0, -3, 0));
					}
				}
			}
		}

		/// <summary>
		/// The caller supplies the net id; the request goes only to the master client and nothing
		/// is spawned locally here.
		/// </summary>
		public void ClientSpawnSpecialUnits(int netID, string prefabName, Vector3 pos, int num, string formationPrefab = null)
		{
			int prefabIndex = NetManager.Instance.GetPrefabIndex( prefabName );
			photonView.RPC( "RpcSpawnUnits", PhotonTargets.MasterClient, prefabIndex, pos, num, true, formationPrefab, netID );
		}

		private void _invokeSpell( int prefabIndex, Vector3 pos )
		{
			photonView.RPC( "RpcInvokeSpell", PhotonTargets.MasterClient, prefabIndex, pos );
		}

		/// <summary>
		/// The state changes locally before the RPC, so this client does not wait for the network
		/// round trip.
		/// </summary>
		private void _returnToSpectating()
		{
			_changeState(GodState.Spectating);
			photonView.RPC("RpcReturnToSpectating", PhotonTargets.Others);
		}

		/// <summary>
		/// On the master client the RPC to MasterClient runs the spawn here. A non-master client
		/// reserves a client-side id, asks the master to spawn with it and spawns the same tower
		/// locally with that id; units and traps follow the same pattern.
		/// </summary>
		private void _spawnTower(int prefabIndex, Vector3 pos)
		{
			int netEntityId;
			
			if (PhotonNetwork.isMasterClient)
			{
				netEntityId = NetManager.Instance.AssignNetIdForServer(1);
				photonView.RPC("RpcSpawnTower", PhotonTargets.MasterClient, prefabIndex, pos, netEntityId);
			}
			else
			{
				netEntityId = NetManager.Instance.AssignNetIdForClient(1);

				photonView.RPC("RpcSpawnTower", PhotonTargets.MasterClient, prefabIndex, pos, netEntityId);
				RpcSpawnTower(prefabIndex, pos, netEntityId);
			}

			
		}

		/// <summary>
		/// Reserves one id block sized to numUnits, so every unit in the formation can take an id
		/// from it on every client.
		/// </summary>
		private void _spawnUnits(int prefabIndex, Vector3 pos, int numUnits, bool snapToNavmesh, string formationPrefab)
		{
			int netEntityId;

			if (PhotonNetwork.isMasterClient)
			{
				netEntityId = NetManager.Instance.AssignNetIdForServer(numUnits);
				photonView.RPC("RpcSpawnUnits", PhotonTargets.MasterClient, prefabIndex, pos, numUnits, true, formationPrefab, netEntityId);
			}
			else
			{
				netEntityId = NetManager.Instance.AssignNetIdForClient(numUnits);

				photonView.RPC("RpcSpawnUnits", PhotonTargets.MasterClient, prefabIndex, pos, numUnits, true, formationPrefab, netEntityId);
				RpcSpawnUnits(prefabIndex, pos, numUnits, true, formationPrefab, netEntityId);
			}
		}

		private void _spawnTrap( int prefabIndex, Vector3 pos )
		{
			int netEntityId;

			if ( PhotonNetwork.isMasterClient )
			{
				netEntityId = NetManager.Instance.AssignNetIdForServer( 1 );
				photonView.RPC( "RpcSpawnTrap", PhotonTargets.MasterClient, prefabIndex, pos, netEntityId );
			}
			else
			{
				netEntityId = NetManager.Instance.AssignNetIdForClient( 1 );

				photonView.RPC( "RpcSpawnTrap", PhotonTargets.MasterClient, prefabIndex, pos, netEntityId );
				RpcSpawnTrap( prefabIndex, pos, netEntityId );
			}
		}

		/// <summary>
		/// Only inside the unit viewer is a null id replaced with a fixed name before the hash is
		/// taken.
		/// </summary>
		void _setGUID(string guid)
		{
			if( UnitViewerState.InUnitViewer && guid == null )
			{
				guid = "_UnitViewerOpponent";
			}

			GodID = guid;
			GodIDString = guid;
			GodIDHash = StringToHash(guid);
		}

		/// <summary>
		/// Starts at 0 and, for each character, multiplies by the constant and XORs in the
		/// character's low 8 bits, wrapping in unsigned arithmetic. For "a" the result is 97; an
		/// empty string yields 0.
		/// </summary>
		public static uint StringToHash(string str)
		{
			uint hash = 0;

			for (uint i = 0; i < str.Length; ++i)
			{
				hash *= 2166136261;
				hash ^= (byte)str[(int)i];
			}

			return hash;
		}

		#region RPCs
		/// <summary>
		/// Resolves the seat by number and raises OnSeatAssigned; unlike AssignSeat it does not set
		/// colour, layers or state.
		/// </summary>
		[PunRPC]
		public void RpcSeatAssigned(int seatNumber)
		{
			_setSeat(GameManager.Instance.GetSeat(seatNumber));

			if (OnSeatAssigned != null)
			{
				OnSeatAssigned(m_seat);
			}
		}

		[PunRPC]
		public void RpcReturnToSpectating()
		{
			_changeState(GodState.Spectating);
		}

		[PunRPC]
		public void RpcInvokeSpell(int prefabIndex, Vector3 spawnPosition)
		{
			SpellManager.Instance.InvokeSpellForGod(this, prefabIndex, spawnPosition);
		}

		/// <summary>
		/// Nothing spawns unless the point lies over a region. The tower keeps its prefab's facing
		/// setting and the given net id, and once spawned it is registered with the fortification
		/// manager.
		/// </summary>
		[PunRPC]
		public void RpcSpawnTower(int netPrefabIndex, Vector3 spawnPosition, int netId)
		{
			Region region = RegionManager.Instance.GetRegionUnderPoint(spawnPosition);
			if ( region != null )
			{
				var prefab = NetManager.Instance.GetPrefabAtIndex(netPrefabIndex);
				Tower tower = prefab.GetComponent<Tower>();

				var spawnData = new EntitySpawnOptions(prefab, spawnPosition);
				spawnData.InstanceParams.WriteRegionId( region.ID );

				spawnData.SpawnFacingOpponentHalf = tower.SpawnFacingOpponentHalf;
				spawnData.NetId = netId;

				EntityManager.Instance.SpawnEntities( this, spawnData, _onTowerSpawned );
			}
		}

		/// <summary>
		/// Uses only the first spawned object, which must carry a Tower component.
		/// </summary>
		void _onTowerSpawned(GameObject[] aGOs)
		{
			Tower tower = aGOs[0].GetComponent<Tower>();
			FortificationManager.Instance.AddSpawnedFortification(tower, this);
		}

		/// <summary>
		/// Traps spawn world-aligned, tagged with the region under the point, and are registered as
		/// fortifications once spawned.
		/// </summary>
		[PunRPC]
		public void RpcSpawnTrap( int netPrefabIndex, Vector3 spawnPosition, int netId )
		{
			Region region = RegionManager.Instance.GetRegionUnderPoint( spawnPosition );
			if ( region != null )
			{
				var spawnData = new EntitySpawnOptions( NetManager.Instance.GetPrefabAtIndex( netPrefabIndex ), spawnPosition );
				spawnData.InstanceParams.WriteRegionId( region.ID );

				spawnData.WorldAligned = true;
				spawnData.NetId = netId;

				EntityManager.Instance.SpawnEntities( this, spawnData, _onTrapSpawned );
			}
		}

		/// <summary>
		/// Units spawn in a team-facing formation, using the named formation prefab when one is
		/// given.
		/// </summary>
		[PunRPC]
		public void RpcSpawnUnits(int netPrefabIndex, Vector3 spawnPosition, int numUnits, bool shouldSnapToNavMesh, string formationPrefab, int netId)
		{
			Region region = RegionManager.Instance.GetRegionUnderPoint(spawnPosition);
			if (region != null)
			{
				var spawnData = new EntitySpawnOptions(NetManager.Instance.GetPrefabAtIndex(netPrefabIndex), spawnPosition)
				{
					NeedsFormation = true,
					FormationPrefab = formationPrefab,
					FormationOrient = EntitySpawnOptions.FormationOrientation.TeamFacing,
					NumToSpawn = numUnits,
					NetId = netId,
				};

				EntityManager.Instance.SpawnEntities(this, spawnData);
			}
		}

		/// <summary>
		/// A thin wrapper that credits the god in seatNumber and plays the mana effects from
		/// effectPos.
		/// </summary>
		public void AwardMP( int magicPoints, int seatNumber, Vector3 effectPos )
		{
			AddMagic( magicPoints, seatNumber, effectPos );
		}

		[PunRPC]
		public void RpcAwardMP(float magicPoints)
		{
			AddMagic(magicPoints);
		}

		/// <summary>
		/// Looks up the entity by net id and removes it from its owner god's spawned
		/// fortifications.
		/// </summary>
		[PunRPC]
		public void RpcRefundEntity(int netId)
		{
			Entity entity = EntityManager.Instance.GetEntityWithId(netId);

			FortificationManager.Instance.RemoveSpawnedFortification(entity, entity.OwnerGod);
		}

		[PunRPC]
		public void RpcCancelInvite(bool remainInQueue)
		{
			if( OnInviteCanceled != null )
			{
				OnInviteCanceled( remainInQueue );
			}
		}

		void _onTrapSpawned(GameObject[] aGOs)
		{
			Trap trap = aGOs[0].GetComponent<Trap>();
			FortificationManager.Instance.AddSpawnedFortification(trap, this);
		}
		#endregion

		/// <summary>
		/// Values travel over the network as single bytes in OnPhotonSerializeView, so reordering
		/// or inserting members changes what remote clients decode.
		/// </summary>
		public enum GodState
		{
			Spectating,
			DecidingWhetherToPlay,
			AutoJoinedGame,
			WaitingToPlay,
			PrepareForWar,
			War,
			RoundOver,
			SuddenDeath,
			NONE,
		}

		public enum AudioHook
		{
			TowerLost,
			EnemyTowerLost,
			OneTowerLeft
		};
	}
}
