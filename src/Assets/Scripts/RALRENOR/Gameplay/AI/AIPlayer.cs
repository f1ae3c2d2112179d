/*
 * Runs a computer-controlled god on top of God, and only the Photon owner sets up its visuals,
 * tactics data, console toggles and event hooks in Awake. Seat assignment runs the match settings'
 * AI setup, spawns the mask and plays the portal-in effect. Entering WaitingToPlay or
 * PrepareForWar creates the AIBrain, and the war and round-over states signal it. Each owner
 * Update accepts invitations, submits the faction, presses ready, and passes the brain's chosen
 * action through _attempAction's checks before the card is invoked. Remote copies only add
 * themselves to the room, and the master's OnDestroy tells them by RPC to destroy themselves.
 */
using System;
using I2.Loc;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.GameModes;
using RALRENOR.GameModes.Trials;
using RALRENOR.Maps;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using RALRENOR.Net;
using RALRENOR.Pathfinding;
using RALRENOR.Rules;

namespace RALRENOR.AI
{
	public class AIPlayer : God
	{
		/// <summary>
		/// Seconds after a fire-from-sky trigger during which _inFireballArea rejects actions
		/// inside the spell radius; the radius default is replaced by each trigger.
		/// </summary>
		[TitleAttribute("AIPlayer")]
		public float FireballNoSpawnTime = 5.0f;
		private float m_fireballRadius = 5;

		public const string AIGodID = "__IAMTHEAIGOD__";

		/// <summary>
		/// Set to true on every Update by any AIPlayer, remote copies included.
		/// </summary>
		public static bool BrainKeepalive;

		/// <summary>
		/// Toggled by the ai.enable and ai.disable console commands; when false,
		/// _updateStateMainGameplay still handles the ready button but skips _updateAI.
		/// </summary>
		public static bool AIEnabled = true;

		public PlayerName PlayerNameSlot;

		public DifficultyList DifficultyList;
		public AITacticsData TacticsData;
		public AITacticsData OriginalTrialsTacticsData;

		public MaskData MaskList;

		/// <summary>
		/// Uncloned entry from DifficultyList; _updateDifficulty reads its rubber-band bound and
		/// both difficulty values from here, while DifficultyInfo holds a cloned copy.
		/// </summary>
		public DifficultyInfo BaseDifficultyInfo;

		/// <summary>
		/// Starts at the skill level passed to Init, then each AI update replaces it with the base
		/// or rubber-band difficulty.
		/// </summary>
		public float DynamicSkillLevel;

		public GameObject GodArenaBehaviourPrefab;
		public TrialOpponents Opponents;

		// Here to make sure AICache is initialized when AIPlayer is spawned
		[InfoBox("Here to make sure AICache is initialized when AIPlayer is spawned")]
		public AICache AICache;

		[NonSerialized]
		public DifficultyInfo DifficultyInfo;

		[Serializable]
		public class DefaultCardsForFaction
		{
			public Faction Faction;
			public CardList Cards;
		}

		public static bool AIDebug => RALRENORDebug.AIDebug;

		/// <summary>
		/// Seconds in PrepareForWar after which the AI presses ready even if it could still act.
		/// </summary>
		const float MAX_WAIT_TIME = 10.0f;

		[FormerlySerializedAs("PFB_ProximityHelper")]
		public PlayerProximityHelper ProximityHelperPrefab;

		public List<DefaultCardsForFaction> DefaultCards;

		/// <summary>
		/// Null until WaitingToPlay or PrepareForWar is entered and again after _shutdownBrain, so
		/// most callers check it first.
		/// </summary>
		AIBrain m_aiBrain;

		/// <summary>
		/// Reset on every state change and advanced in Update; only the PrepareForWar timeout reads
		/// it.
		/// </summary>
		float m_timeInState;

		VisualGod m_visualGod;

		GameObject m_proxObject;
		GameObject m_avatarMask;

		AIMoveController m_aiMoveController;

		List<ChooserWidgetElementData> m_cards;

		public List<ChooserWidgetElementData> Cards
		{
			get => m_cards;
			set => m_cards = value;
		}

		/// <summary>
		/// Set on application quit so OnDestroy does not instantiate the exit effect while the
		/// application shuts down.
		/// </summary>
		bool m_isQuiting;

		TrialOpponents.Opponent m_opponent;

		public static IMatchSettings MatchSettings => GameManager.Instance.MatchSettings;

		bool IsRemoteAI => !photonView.isMine;

		/// <summary>
		/// Non-owners return before base.Awake, so remote copies never get event handlers or a move
		/// controller, and Update short-circuits for them. The fire-from-sky handler is removed
		/// before it is added so it is registered once.
		/// </summary>
		public override void Awake()
		{
			if (!photonView.isMine)
			{
				return;
			}

			m_visualGod = new VisualGod(PlayerNameSlot);

			AITactics.AITacticsData = _getTacticsDataForMatch();

			base.Awake();
			SmartConsole.RegisterCommand("ai.enable", "", (args) => { AIEnabled = true; });
			SmartConsole.RegisterCommand("ai.disable", "", (args) => { AIEnabled = false; });

			EnemyTowerTracker.AiInstance = this;

			//setup the reactions to game events
			OnSeatAssigned += _startingSeatAssigned;
			OnStateChanged += _onStateChanged;
			OnMatchEnded += _onMatchEnded;

			m_aiMoveController = GetComponent<AIMoveController>();
			m_aiMoveController.TurnTo(Map.Instance.TableCenter.position);

			FireFromSkyManager.Instance.OnSpellTriggered -= _fireFromSkyTriggered;
			FireFromSkyManager.Instance.OnSpellTriggered += _fireFromSkyTriggered;
		}

		/// <summary>
		/// Only the latest spell is remembered; a new trigger replaces the position and radius and
		/// restarts the no-spawn timer.
		/// </summary>
		private void _fireFromSkyTriggered(Vector3 pos, float radius)
		{
			m_fireballPosition = pos;
			m_fireballRadius = radius;

			m_timeSinceFireball = 0f;
		}

		/// <summary>
		/// The timer is reset for every transition; states without a case here, such as
		/// SuddenDeath, only reset it.
		/// </summary>
		void _onStateChanged(GodState oldState, GodState newState)
		{
			m_timeInState = 0;

			switch (newState)
			{
				case GodState.WaitingToPlay:
					_onWaitingToPlayEnter();
					break;
				case GodState.PrepareForWar:
					_onPrepareForWarEnter();
					break;
				case GodState.War:
					_onWarEnter();
					break;
				case GodState.RoundOver:
					_onRoundOverEnter();
					break;
			}
		}

		public void OnEnterRoom()
		{
			if (PhotonNetwork.isMasterClient)
			{
				m_needsInitializing = true;
			}
		}

		public void OnApplicationQuit()
		{
			m_isQuiting = true;
		}

		/// <summary>
		/// Unsubscribes from the singleton first, using Unity's object check in case it is already
		/// destroyed, then plays the exit effect, stops the brain, and lastly has the master tell
		/// the other clients to destroy their copies.
		/// </summary>
		public override void OnDestroy()
		{
			if (FireFromSkyManager.Instance)
				FireFromSkyManager.Instance.OnSpellTriggered -= _fireFromSkyTriggered;

			if (!m_isQuiting)
			{
				_portalOut();
			}

			_shutdownBrain();

			base.OnDestroy();

			if (PhotonNetwork.connected && PhotonNetwork.isMasterClient)
			{
				photonView.RPC("KillMeImHereDoItDoItNow", PhotonTargets.Others);
			}
		}

		/// <summary>
		/// Received on the other clients when the master's AIPlayer is destroyed, so they drop
		/// their copies too.
		/// </summary>
		[PunRPC]
		public void KillMeImHereDoItDoItNow()
		{
			Debug.Log("#AI#" + __FUNCTION_._ + " Killing AIPlayer Object");
			Destroy(gameObject);
		}

		/// <summary>
		/// Called from OnGameOver, _onMatchEnded and OnDestroy; a later call finds the brain null
		/// and does nothing.
		/// </summary>
		[Button]
		void _shutdownBrain()
		{
			m_aiBrain?.ShutDown();
			m_aiBrain = null;
		}

		/// <summary>
		/// The brain gets Cards as they stand at this moment, so Init needs to have run for it to
		/// have a deck.
		/// </summary>
		void _createBrain()
		{
			StaticPathFinder pathFinder = StaticNavMesh.Instance.GetPathFinder();
			AITacticsData tacticsData = _getTacticsDataForMatch();
			m_aiBrain = new AIBrain(this, Cards, tacticsData, pathFinder);
		}

		/// <summary>
		/// A Trials match whose settings carry tactics data overrides the inspector TacticsData;
		/// any other match keeps the inspector value.
		/// </summary>
		AITacticsData _getTacticsDataForMatch()
		{
			AITacticsData tacticsData = TacticsData;

			if (MatchSettings is TheTrialsMatchSettings trialsSettings)
			{
				if (trialsSettings.TacticsData)
				{
					tacticsData = trialsSettings.TacticsData;
				}
			}

			return tacticsData;
		}

		/// <summary>
		/// With filterByPlayers, the faction deck keeps only cards whose UnlockLevel is at most the
		/// current player's level: at level 5, cards unlocking at 3 and 5 stay and one at 6 is
		/// dropped. Otherwise deck stays null and the other overload uses the full faction list.
		/// </summary>
		public void Init(Faction faction, float skillLevel, bool filterByPlayers)
		{
			var factionCards = DefaultCards.Find(defaultCards => defaultCards.Faction == faction);
			List<CardName> deck = null;

			if (factionCards != null && filterByPlayers)
			{
				var level = PlayerProfile.CurrentPlayer.Level;
				deck = factionCards.Cards.GetAllCards().Where(c => c.Data.UnlockLevel <= level).Select(c => c.Data.CardName).ToList();
			}

			Init(faction, skillLevel, deck);
		}

		/// <summary>
		/// An explicit deck wins over the faction defaults, and if neither exists Cards keeps its
		/// previous value. DifficultyInfo is cloned so changes to it do not touch the list's entry.
		/// The name falls back to a fixed string when the opponent's term has no translation.
		/// </summary>
		public void Init(Faction faction, float skillLevel, List<CardName> deck)
		{
			RALRENORDebug.Trace("AIPlayer.Init:{0} difficulty:{1}", faction, skillLevel);
			DifficultyInfo = DifficultyList.GetDifficultyInfo(skillLevel).Clone();

			var factionCards = DefaultCards.Find(defaultCards => defaultCards.Faction == faction);

			if (deck != null)
			{
				Cards = TacticsData.CommonData.GetChooserWidgetElementDatas(deck).ToList();
			}
			else if (factionCards != null)
			{
				Cards = factionCards.Cards.GetAllCards().Select(c => c.Data).ToList();
			}

			BaseDifficultyInfo = DifficultyList.GetDifficultyInfo(skillLevel);
			DynamicSkillLevel = skillLevel;

			Faction = faction;

			m_aiBrain?.SetConfig(Cards);

			_setOpponentIfUnset();

			Name = LocalizationManager.GetTranslation(m_opponent.NameTerm) ?? "SeePeeYou";
		}

		/// <summary>
		/// SetupAI runs first, then the mask is rebuilt for the opponent, and the portal effect is
		/// parented to that mask before the seat is set up.
		/// </summary>
		public void _startingSeatAssigned(Seat seat)
		{
			GameManager.Instance.MatchSettings.SetupAI(this);

			_reinitMask();

			_portalIn();

			_setupSeatCommon(seat.SeatNumber);
		}

		void _portalIn()
		{
			var worldArena = Instantiate(GodArenaBehaviourPrefab, transform);
			var enter = worldArena.GetComponent<GodEnterArena>();
			enter.MyParent = gameObject;
			enter.SetParent(m_avatarMask ? m_avatarMask : gameObject);
			enter.Enter();
		}

		/// <summary>
		/// The exit effect is not parented to this object and survives scene loads, so it can play
		/// after this object is destroyed.
		/// </summary>
		void _portalOut()
		{
			var worldArena = Instantiate(GodArenaBehaviourPrefab, transform.position, transform.rotation);
			DontDestroyOnLoad(worldArena);

			var exit = worldArena.GetComponent<GodEnterArena>();
			exit.SetParent(m_avatarMask ? m_avatarMask : gameObject);
			exit.Exit();
		}

		public override bool IsLocalPlayer()
		{
			return false;
		}

		/// <summary>
		/// BrainKeepalive is set before the remote check, so remote copies set it too. Only the
		/// owner advances timers and runs the state handlers.
		/// </summary>
		public override void Update()
		{
			BrainKeepalive = true;

			if (IsRemoteAI)
			{
				_internalAddToRoomOnly();
				return;
			}

			base.Update();

			m_timeInState += Time.deltaTime;
			m_timeSinceFireball += Time.deltaTime;

			ShowHiddenEntities();

			switch (State)
			{
				case GodState.DecidingWhetherToPlay:
				case GodState.AutoJoinedGame:
					GameManager.Instance.GodAcceptedInvitationToPlay(this);
					break;

				case GodState.WaitingToPlay:
					_updateStateWaitingToPlay();
					break;

				case GodState.PrepareForWar:
				case GodState.War:
				case GodState.SuddenDeath:
					_updateStateMainGameplay();
					break;
			}

		}

		[System.Diagnostics.Conditional("AI_DEBUG")]
		void _updateDebug()
		{
		}

		void _onWarEnter()
		{
			if (IsRemoteAI)
			{
				return;
			}

			_initMagic();
			m_aiBrain.SignalGameStart(this);
		}

		public override void OnGameOver(bool winner)
		{
			_shutdownBrain();

			base.OnGameOver(winner);
		}

		void _onMatchEnded()
		{
			_shutdownBrain();
		}

		void _onWaitingToPlayEnter()
		{
			if (m_aiBrain == null)
			{
				_createBrain();
			}
		}

		/// <summary>
		/// On later rounds the match settings re-run AI setup and the brain is given the refreshed
		/// Cards; round 0 keeps the cards from Init.
		/// </summary>
		void _onPrepareForWarEnter()
		{
			if (m_aiBrain == null)
			{
				_createBrain();
			}

			var game = GameManager.Instance;
			if (game.RoundNumber > 0)
			{
				game.MatchSettings.SetupAI(this);

				m_aiBrain.SetupCards(Cards);
			}

			m_aiBrain.SignalGameStart(this);
		}

		void _onRoundOverEnter()
		{
			m_aiBrain.SignalRoundOver();
		}

		/// <summary>
		/// The mask is built once and kept until _reinitMask destroys it, falling back to the first
		/// MaskList entry with a prefab. A new proximity helper that fades the mask is instantiated
		/// on every call.
		/// </summary>
		void _initMaskAndProximity()
		{
			if (m_avatarMask == null)
			{
				_setOpponentIfUnset();

				var mask = m_opponent.Mask;
				if (m_opponent != null)
				{
					mask = m_opponent.Mask;
				}

				if (mask == null)
				{
					RALRENORLog.Error("mask is null, trying others");
					mask = _getFirstValidMask();
				}

				m_avatarMask = Instantiate(mask);
				m_avatarMask.transform.parent = transform;
				m_avatarMask.transform.SetIdentityLocal();

				m_visualGod.AvatarMask = m_avatarMask;
			}

			if (ProximityHelperPrefab != null)
			{
				PlayerProximityHelper proxHelper = Instantiate(ProximityHelperPrefab, transform);

				proxHelper.Owner = gameObject;

				m_proxObject = proxHelper.gameObject;

				var objectsToFade = new List<GameObject>() { m_avatarMask };
				proxHelper.SetObjectsToFade(objectsToFade);
			}
		}

		void _setOpponentIfUnset()
		{
			if (m_opponent == null)
			{
				m_opponent = GameManager.Instance.MatchSettings.GetOpponent() ?? Opponents.GetRandomOpponent();
			}
		}

		GameObject _getFirstValidMask()
		{
			for (var i = 0; i < MaskList.MaskList.Count; i++)
			{
				var maskLevel = MaskList.MaskList[i];
				if (maskLevel.MaskPrefab)
				{
					return maskLevel.MaskPrefab;
				}
			}

			return null;
		}

		/// <summary>
		/// Destroys any existing mask and proximity helper through their references, so
		/// _initMaskAndProximity builds both again.
		/// </summary>
		void _reinitMask()
		{
			RALRENOR_GameObjectExtensions.DestroyIf(ref m_avatarMask, -1f);
			RALRENOR_GameObjectExtensions.DestroyIf(ref m_proxObject, -1f);

			_initMaskAndProximity();

			m_visualGod.SetPlayerName(this, true);
		}

		/// <summary>
		/// In PrepareForWar the AI presses ready only if the game does not already count it as
		/// ready (isGodReady holds that negation) and one trigger holds. The triggers are a pool
		/// under 0.5 (e.g. 0.3), more than 10 seconds in the state, or no brain or no good action
		/// left.
		/// </summary>
		void _updateStateMainGameplay()
		{
			if (State == GodState.PrepareForWar)
			{
				var game = GameManager.Instance;
				if (game != null)
				{
					var isPoolEmpty = MagicPool < 0.5f;
					var tooLong = m_timeInState > MAX_WAIT_TIME;
					var doneCardPlays = m_aiBrain == null || m_aiBrain.NoGoodAction;
					var isGodReady = !game.IsGodReadyToPlay(this);

					if (isGodReady && (isPoolEmpty || tooLong || doneCardPlays))
					{
						game.AIGodPressedReadyButton(this);
					}
				}
			}

			if (AIEnabled)
			{
				_updateAI();
			}
		}

		/// <summary>
		/// The difficulty is updated before the brain runs, and the brain's game state is refreshed
		/// before it is asked for an action it can pay for from the current MagicPool.
		/// </summary>
		void _updateAI()
		{
			if (m_aiBrain == null)
			{
				return;
			}

			_updateDifficulty();
			m_aiBrain.Update();
			m_aiBrain.UpdateGameState(this);
			var act = m_aiBrain.PopChosenAction(MagicPool);

			if (act != null)
			{
				_attempAction(act);
			}
		}

		/// <summary>
		/// Checks run in order, and any failure drops the action: the point must be outside a
		/// recent fireball and have a small-walkable NavMesh point within 10 units, which then
		/// replaces it. That point must lie in a region that is unowned or owned by this god,
		/// unless the card is a spell, and the card must be affordable and playable. After a play
		/// the brain state is refreshed so it sees the reduced pool.
		/// </summary>
		void _attempAction(AIBrain.ActionData action)
		{
			var card = _getCardInstance(action.Card);
			var cardData = AIUtil.GetCardData(TacticsData.CommonData, action.Card);
			var p = action.Position;

			if (_inFireballArea(p)) return;

			if (NavMesh.SamplePosition(p, out var hit, 10.0f, PathUtil.FilterSmallWalkable))
			{
				p = hit.position;
			}
			else
			{
				return;
			}

			var region = RegionManager.Instance.GetRegionUnderPoint(p);
			if (region != null)
			{
				var eligableRegion = region.OwnerGod == null || region.OwnerGod == this || cardData.IsSpell();

				if (_canAfford(cardData) && card.CanBePlayed(false)
					&& eligableRegion)
				{
					_doAction(cardData, p);

					m_aiMoveController.TurnTo(p);

					m_aiBrain.UpdateGameState(this);
				}
			}
		}

		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		static void _addDebugLog(string data)
		{
			if (!AIDebug)
				return;

			AIBrain.DebugLog.Enqueue(data);
		}
		[System.Diagnostics.Conditional("DEBUG")]
		void _error(string s)
		{
		}

		/// <summary>
		/// Example: with a RubberBandBound of 0.5, an adjudication of 0.7 switches to
		/// RubberBandDifficulty, and 0.5 or less restores the base Difficulty.
		/// </summary>
		void _updateDifficulty()
		{
			if (m_aiBrain.BattleAdjudication > BaseDifficultyInfo.RubberBandBound)
			{
				DynamicSkillLevel = BaseDifficultyInfo.RubberBandDifficulty;
			}
			else
			{
				DynamicSkillLevel = BaseDifficultyInfo.Difficulty;
			}
		}

		bool _canAfford(ChooserWidgetElementData cardData)
		{
			return MagicPool >= SpawnCost(cardData);
		}

		private float m_timeSinceFireball;
		private Vector3 m_fireballPosition;

		/// <summary>
		/// Both limits must hold. With a radius of 5 and a no-spawn time of 5, a point 4 units away
		/// is rejected 3 seconds after the trigger but allowed after 6 seconds.
		/// </summary>
		bool _inFireballArea(Vector3 pos)
		{
			if ((m_timeSinceFireball < FireballNoSpawnTime) && MathUtil.WithinDistance(m_fireballPosition, pos, m_fireballRadius))
				return true;

			return false;
		}

		CardInstance _getCardInstance(CardName card)
		{
			return GetCardInstanceList().GetCardInstance(card);
		}

		/// <summary>
		/// Inspector button that plays a card at the NavMesh point nearest the origin within 3
		/// units, skipping the fireball, region, cost and playability checks.
		/// </summary>
		[Button]
		public void TestDoAction(CardName card)
		{
			var cardData = AIUtil.GetCardData(TacticsData.CommonData, card);
			NavMesh.SamplePosition(Vector3.zero, out var hit, 3.0f, PathUtil.FilterSmallWalkable);
			_doAction(cardData, hit.position);
		}

		void _doAction(ChooserWidgetElementData card, Vector3 vSpawnPos)
		{
			InvokeCard(card, vSpawnPos);
		}

		public class ScreenLogger
		{
			Vector2 m_pos;

			public void DrawString(string s)
			{
				m_pos += Vector2.up * MAX_WAIT_TIME;
			}
		}

		/// <summary>
		/// Each of these notifications runs the base handling first, then forwards it to the brain
		/// if one exists.
		/// </summary>
		public override void OnTowerDestroyed(Tower tower)
		{
			base.OnTowerDestroyed(tower);
			if (m_aiBrain != null)
			{
				m_aiBrain.OnTowerDestroyed(tower);
			}
		}

		public override void OnOpponentTowerDestroyed(Tower tower)
		{
			base.OnOpponentTowerDestroyed(tower);
			if (m_aiBrain != null)
			{
				m_aiBrain.OnOpponentTowerDestroyed(tower);
			}
		}

		public override void OnAddEntity(RALRENOR.Entities.Entity entity)
		{
			base.OnAddEntity(entity);
			if (m_aiBrain != null)
			{
				m_aiBrain.OnAddEntity(entity);
			}
		}

		/// <summary>
		/// The faction is submitted only while the game waits for faction choices, the god has a
		/// seat and a brain, and it is not yet counted ready. Spectators never submit.
		/// </summary>
		void _updateStateWaitingToPlay()
		{
			if (IsSpectator()) { return; }

			var gameMgr = GameManager.Instance;
			if (gameMgr.GameState == GameManager.State.WaitingForFactionChoices && Seat && m_aiBrain != null && !gameMgr.IsGodReadyToPlay(this))
			{
				gameMgr.FactionChosenForGod(this, Seat, Faction);
			}
		}

		[Button, UsedImplicitly]
		void _openLogFile()
		{
			AITactics.OpenLogFile();
		}

		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		void _log(object o)
		{
		}
	}
}
