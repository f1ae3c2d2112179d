/*
 * Stands for another networked player. Init binds the God, registers a stream deserializer, and
 * spawns the mask, plus hand models with proximity helpers on platforms with hands. Received
 * values are stored as targets: the first packet snaps the avatar and plays the portal-in, then
 * Update eases the avatar and hands toward the targets each frame. Match start and end events
 * switch the proximity behaviour, and a timer rechecks the weekly champion medal. Destroying the
 * God removes the hands and plays the portal-out.
 */
using System.Collections.Generic;
using RALRENOR.Net;
using UnityEngine;

namespace RALRENOR
{
	public class RemotePlayer : BasePlayer
	{
		public ControllerSetup.ControllerPlatform Platform { get; private set; }

		public GameObject GodArenaBehaviourPrefab;

		public GameObject ChampionMedalPrefab;
		public float ChampionCheckTime = 2f;

		private Vector3 m_actualAvatarPos;
		private Quaternion m_actualAvatarRot;
		private bool m_isUsingHands;
		private Vector3 m_actualLeftHandPos;
		private Quaternion m_actualLeftHandRot;
		private Vector3 m_actualRightHandPos;
		private Quaternion m_actualRightHandRot;
		private bool m_initialAvatarTransformSet;

		private GameObject m_leftHand;
		private GameObject m_leftHandModel;
		private GameObject m_rightHand;
		private GameObject m_rightHandModel;
		private PlayerProximityHelper m_leftHandproxObject;
		private PlayerProximityHelper m_rightHandproxObject;

		private GameObject m_ChampionMedal;
		private float m_championCheckTimer;

		public void Init(God god, ControllerSetup.ControllerPlatform platform, bool usingHandsInitial)
		{
			Init();
			// m_god must be set before the mask load, which reads MaskIndex, and before hand
			// setup, which makes the god's object the helpers' owner.
			m_god = god;
			Platform = platform;
			m_isUsingHands = usingHandsInitial;
			m_god.RegisterDeserializerHook(0, _deserialize);
			RegisterCallbacks();

			m_god.OnMatchEnded += _onMatchEnded;
			m_god.OnMatchBegun += _onMatchBegun;

			_loadMask();
			_setupHands();
		}

		private void _onMatchEnded()
		{
			Debug.Log("#PROXIMITY# remotePlayer _onMatchEnded  m_god: " + m_god.GodIDString);
			// A finished match forces the spectator proximity setting; a new match uses the God's
			// own spectator state.
			_setProximityObject(true);
		}

		private void _onMatchBegun()
		{
			Debug.Log("#PROXIMITY# remotePlayer  _onMatchBegun  m_god: " + m_god.GodIDString);
			_setProximityObject(m_god.IsSpectator());
		}

		// Update is called once per frame
		public virtual void Update()
		{
			if (!m_god)
			{
				// Destroy takes effect at the end of the frame, so the rest of this Update still
				// runs.
				Destroy(gameObject);
			}

			// Moves the avatar a fraction of the remaining gap each frame, about 0.083 of it at 60
			// fps; the 0.9 cap keeps a long frame from snapping it fully onto the target.
			var lerp = Mathf.Clamp(Time.deltaTime*5f, 0, 0.9f);
			transform.position = Vector3.Lerp(transform.position, m_actualAvatarPos, lerp);
			transform.rotation = Quaternion.Lerp(transform.rotation, m_actualAvatarRot, lerp);

			if (m_isUsingHands)
			{
				if (m_leftHand)
				{
					// Hands use the factor without the 0.9 cap; Vector3.Lerp and Quaternion.Lerp
					// clamp it at 1, so frames of 0.2 s or longer snap the hands to the target.
					m_leftHand.transform.position = Vector3.Lerp(m_leftHand.transform.position, m_actualLeftHandPos, Time.deltaTime*5f);
					m_leftHand.transform.rotation = Quaternion.Lerp(m_leftHand.transform.rotation, m_actualLeftHandRot, Time.deltaTime*5f);
					if(!m_leftHand.activeSelf)
					{
						m_leftHand.SetActive(true);
					}
				}
				if (m_rightHand)
				{
					m_rightHand.transform.position = Vector3.Lerp(m_rightHand.transform.position, m_actualRightHandPos, Time.deltaTime*5f);
					m_rightHand.transform.rotation = Quaternion.Lerp(m_rightHand.transform.rotation, m_actualRightHandRot, Time.deltaTime*5f);
					if(!m_rightHand.activeSelf)
					{
						m_rightHand.SetActive(true);
					}
				}
			}
			else
			{
				// When hands are off, the hand objects are hidden, not destroyed.
				if (m_leftHand)
				{
					if(m_leftHand.gameObject.activeSelf)
					{
						m_leftHand.gameObject.SetActive(false);
					}
				}
				if (m_rightHand)
				{
					if(m_rightHand.gameObject.activeSelf)
					{
						m_rightHand.gameObject.SetActive(false);
					}
				}
			}

			// The timer resets to zero instead of carrying the overshoot, so the check runs on the
			// first frame past ChampionCheckTime since the last one.
			m_championCheckTimer += Time.deltaTime;
			if (m_championCheckTimer > ChampionCheckTime)
			{
				m_championCheckTimer = 0f;
				_checkChampionMedal();
			}
		}

		private void _deserialize(PhotonStream stream)
		{
			// Read order must match the sender's write order: position, rotation, hands flag, then
			// the four hand values only when the flag is true; otherwise the previous hand targets
			// stay.
			m_actualAvatarPos = (Vector3)stream.ReceiveNext();
			m_actualAvatarRot = (Quaternion)stream.ReceiveNext();
			m_isUsingHands = (bool)stream.ReceiveNext();
			if (m_isUsingHands)
			{
				m_actualLeftHandPos = (Vector3)stream.ReceiveNext();
				m_actualLeftHandRot = (Quaternion)stream.ReceiveNext();
				m_actualRightHandPos = (Vector3)stream.ReceiveNext();
				m_actualRightHandRot = (Quaternion)stream.ReceiveNext();
			}

			// The first packet places the avatar and hands directly and starts the portal-in, so
			// the avatar does not glide in from where it spawned.
			if (!m_initialAvatarTransformSet)
			{
				transform.position = m_actualAvatarPos;
				transform.rotation = m_actualAvatarRot;
				m_initialAvatarTransformSet = true;
				_portalIn();

				if (m_isUsingHands)
				{
					if (m_leftHand)
					{
						m_leftHand.transform.position = m_actualLeftHandPos;
						m_leftHand.transform.rotation = m_actualLeftHandRot;
					}
					if (m_rightHand)
					{
						m_rightHand.transform.position = m_actualRightHandPos;
						m_rightHand.transform.rotation = m_actualRightHandRot;
					}
				}
			}
		}

		private bool _isHandyPlatform()
		{
			// Every platform other than NonVRJoypad and VRSteam counts as having hands.
			return Platform != ControllerSetup.ControllerPlatform.NonVRJoypad && Platform != ControllerSetup.ControllerPlatform.VRSteam;
		}

		protected override void _setupHands()
		{
			var controllerSetup = FindObjectOfType<ControllerSetup>();
			if (controllerSetup != null && _isHandyPlatform())
			{
				m_leftHandModel = Instantiate(controllerSetup.LeftHandPrefab);
				// The hand models persist across scene loads until _onGodDestroyed removes them;
				// m_leftHand and m_leftHandModel refer to the same object.
				DontDestroyOnLoad(m_leftHandModel);
				m_leftHand = m_leftHandModel;
				m_leftHand.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

				m_rightHandModel = Instantiate(controllerSetup.RightHandPrefab);
				DontDestroyOnLoad(m_rightHandModel);
				m_rightHand = m_rightHandModel;
				m_rightHand.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				
				if (HandsProximityHelperPrefab != null)
				{
					// Helpers are parented under the hand models, so they go with them, and each
					// fades only its own hand model.
					m_leftHandproxObject = Instantiate(HandsProximityHelperPrefab, m_leftHandModel.transform);
					m_leftHandproxObject.name = "LeftHandProximityHelper";
					m_leftHandproxObject.Owner = m_god.gameObject;
					if (m_leftHandproxObject != null)
					{
						var fadingObjList = new List<GameObject> {m_leftHandModel};
						m_leftHandproxObject.SetObjectsToFade(fadingObjList);
					}

					m_rightHandproxObject = Instantiate(HandsProximityHelperPrefab, m_rightHandModel.transform);
					m_rightHandproxObject.name = "RightHandProximityHelper";
					m_rightHandproxObject.Owner = m_god.gameObject;
					if (m_rightHandproxObject != null)
					{
						var fadingObjList = new List<GameObject> {m_rightHandModel};
						m_rightHandproxObject.SetObjectsToFade(fadingObjList);
					}
				}
			}
		}

		protected override void _setProximityObject(bool forceSpectator = false)
		{
			// Base handling runs first; then, only for a forced spectator who uses hands, the hand
			// helpers' UseAlt goes off during the listed round and war states and on in every
			// other state.
			base._setProximityObject(forceSpectator);

			// ----- for oculus hands
			if (forceSpectator)
			{
				if (m_isUsingHands)
				{
					Debug.Log("#PROXIMITY# _setProximityObject for Hands m_god: " + m_god.GodIDString + ", SPECTATOR");
					if (GameManager.Instance.GameState == GameManager.State.PrepareForWar || GameManager.Instance.GameState == GameManager.State.War ||
					    GameManager.Instance.GameState == GameManager.State.SuddenDeath ||
					    GameManager.Instance.GameState == GameManager.State.RoundBegin ||
					    GameManager.Instance.GameState == GameManager.State.RoundOver ||
					    GameManager.Instance.GameState == GameManager.State.DisplayingFactionChoices)
					{
						Debug.Log("#PROXIMITY# _setProximityObject for HANDS m_god: " + m_god.GodIDString + ", UseAlt FALSE, GameManager.Instance.GameState: " + GameManager.Instance.GameState);
						m_leftHandproxObject.UseAlt = false;
						m_rightHandproxObject.UseAlt = false;
					}
					else
					{
						Debug.Log("#PROXIMITY# _setProximityObject for HANDS m_god: " + m_god.GodIDString + ", UseAlt, GameManager.Instance.GameState: " + GameManager.Instance.GameState);
						m_leftHandproxObject.UseAlt = true;
						m_rightHandproxObject.UseAlt = true;
					}
				}
			}
		}

		private void _loadMask()
		{
			// MaskIndex must be a valid index into MaskList; the mask spawns at y -15 and persists
			// across scene loads.
			var maskPrefab = MaskList.MaskList[m_god.MaskIndex].MaskPrefab;
			m_avatarMask = Instantiate(maskPrefab, new Vector3(0, -15f, 0), Quaternion.identity);
			DontDestroyOnLoad(m_avatarMask);

			// enable the champion medal
			_checkChampionMedal();
		}

		private void _checkChampionMedal()
		{
			// The medal shows only while this God's ID equals the weekly champion's PlayFabId; it
			// is created once under the medal locator and destroyed when that stops holding.
			if (m_god != null && RALRENOR.UI.Controllers.WeeklyLeaderboardController.Champion != null && m_god.GodID == RALRENOR.UI.Controllers
				    .WeeklyLeaderboardController.Champion.PlayFabId)
			{
				if (m_ChampionMedal == null && ChampionMedalPrefab != null)
				{
					m_ChampionMedal = Instantiate(ChampionMedalPrefab, _getChampionMedalLocator());
					m_ChampionMedal.transform.SetIdentityLocal();
				}
			}
			else
			{
				if (m_ChampionMedal != null)
				{
					// A destroyed medal compares equal to null in Unity, so a later check can
					// create it again.
					GameObject.Destroy(m_ChampionMedal.gameObject);
				}
			}
		}

		private void _portalIn()
		{
			// Portal-in and portal-out differ only in calling Enter or Exit on a fresh
			// GodEnterArena under this transform, tied to this object and the mask.
			var bak = Instantiate(GodArenaBehaviourPrefab, transform).GetComponent<GodEnterArena>();
			bak.MyParent = gameObject;
			bak.SetParent(m_avatarMask);
			bak.Enter();
		}

		private void _portalOut()
		{
			var bak = Instantiate(GodArenaBehaviourPrefab, transform).GetComponent<GodEnterArena>();
			bak.MyParent = gameObject;
			bak.SetParent(m_avatarMask);
			bak.Exit();
		}

		protected override void _onGodDestroyed()
		{
			base._onGodDestroyed();
			if (m_leftHandModel)
			{
				Destroy(m_leftHandModel);
				m_leftHandModel = null;
			}
			if (m_rightHandModel)
			{
				Destroy(m_rightHandModel);
				m_rightHandModel = null;
			}

			// The portal-out plays after the hand models are gone.
			_portalOut();
		}
	}
}
