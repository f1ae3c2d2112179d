/*
 * Acts as a singleton relay for one-off game events. A NotifyClientsOf method packs the event's
 * fields into an RPC writer under a NetworkEvent id and sends it. Each receiver unpacks the fields
 * in _onRPCEvent and passes them to every handler registered for that event. Handlers are kept in
 * per-event hash sets, managed through matching Register and Remove methods. Several fields are
 * bit-packed, so the writer and the reader for each event must be changed together, and handlers
 * run only on peers that are not the Photon master client.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using RALRENOR.Achievement;
using RALRENOR.OptNet;
using UnityEngine;

namespace RALRENOR.Net
{
	/// <summary>
	/// This class will serve as the singleton gateway to propagating network messages to the different
	/// various different servers and clients involved.
	/// </summary>
	public class NetworkManager : NetEntity
	{

		private const int MAX_ALLOWED_SPECIFIC_ENTITY_TYPE = 16384; // 2 ^ 14 // 14 bits to play with 

		/// <summary>
		/// Each delegate matches the arguments _onRPCEvent decodes for one event; the bool in
		/// UnitLeveledUpHandler is the packed flag bit set by NotifyClientsOfUnitLeveledUp.
		/// </summary>
		public delegate void ExplosionHandler(string explosionName, Vector3 pos);
		public delegate void ExplosionPosRotHandler(string explosionName, Vector3 pos, Quaternion rot);
		public delegate void ProjectileLaunchedHandler(Vector3 launchPoint, Vector3 target, float time, int entityID, string prefabName);
		public delegate void LevelDataHandler(EntityType entityType, int level, float progress);
		public delegate void StatusEffectHandler(int entityID, int index, bool toAdd, EntityType type);
		public delegate void CombatImpactAudioHandler(EntityType entityType, int netId);
		public delegate void UnitLeveledUpHandler(EntityType entityType, bool localGod);
		public delegate void AwardManaHandler(int manaRestored, int seatNumber, Vector3 effectStart);
		public delegate void SignalClientAchievementHandler(EClientAchievementSignal achievementSignaled);

		/// <summary>
		/// Set in Awake; if more than one NetworkManager wakes, the last one to do so wins.
		/// </summary>
		public static NetworkManager Instance { get; private set; }

		// Various client registrations for recieving explosions
		private HashSet<ExplosionHandler> m_explosionHandlers = new HashSet<ExplosionHandler>();
		// Client registrations
		private HashSet<ExplosionPosRotHandler> m_explosionPosRotHandlers = new HashSet<ExplosionPosRotHandler>();

		/// <summary>
		/// Hash sets of delegates mean registering the same delegate twice keeps a single entry, so
		/// it fires once per event and a single Remove unregisters it.
		/// </summary>
		private HashSet<ProjectileLaunchedHandler> m_projectileHandlers = new HashSet<ProjectileLaunchedHandler>();

		private HashSet<LevelDataHandler> m_levelDataHandlers = new HashSet<LevelDataHandler>();

		private HashSet<StatusEffectHandler> m_statusEffectHandlers = new HashSet<StatusEffectHandler>();

		private HashSet<CombatImpactAudioHandler> m_combatImpactAudioHandlers = new HashSet<CombatImpactAudioHandler>();

		private HashSet<UnitLeveledUpHandler> m_unitLeveledUpHandler = new HashSet<UnitLeveledUpHandler>();

		private HashSet<AwardManaHandler> m_awardManaHandler = new HashSet<AwardManaHandler>();

		private HashSet<SignalClientAchievementHandler> m_achievementClientHandler = new HashSet<SignalClientAchievementHandler>();

		/// <summary>
		/// These values are cast to the byte event id on send and back on receipt, so reordering or
		/// inserting members changes the wire ids and must match on every peer.
		/// </summary>
		public enum NetworkEvent
		{	
			Explosion,
			LevelDataUpdate,
			StatusEffectUpdate,
			CombatImpactAudio,	
			UnitLeveledUp,
			AwardMana,
			OneShotPosQuatScale,
			AchievementClientSignal,
		}

		/// <summary>
		/// Simple singleton pattern
		/// </summary>
		public void Awake()
		{
			Instance = this;
		}

		public void RegisterExplosionHandler(ExplosionHandler handler)
		{
			m_explosionHandlers.Add(handler);
		}

		public void RegisterExplosionPosRotHandler(ExplosionPosRotHandler handler)
		{
			m_explosionPosRotHandlers.Add(handler);
		}

		public void RemoveExplosionHandler(ExplosionHandler handler)
		{
			if (m_explosionHandlers.Contains(handler))
			{
				m_explosionHandlers.Remove(handler);
			}
		}

		public void RemoveExplosionPosRotHandler(ExplosionPosRotHandler handler)
		{
			if (m_explosionPosRotHandlers.Contains(handler))
			{
				m_explosionPosRotHandlers.Remove(handler);
			}
		}

		public void RegisterProjectileLaunchedHandler(ProjectileLaunchedHandler handler)
		{
			m_projectileHandlers.Add(handler);
		}

		public void RegisterAchievementSignalHandler(SignalClientAchievementHandler handler)
		{
			m_achievementClientHandler.Add(handler);
		}

		public void RemoveAchievementSignalHandler(SignalClientAchievementHandler handler)
		{
			if (m_achievementClientHandler.Contains(handler))
			{
				m_achievementClientHandler.Remove(handler);
			}
		}

		public void RemoveProjectileLaunchedHandler(ProjectileLaunchedHandler handler)
		{
			if (m_projectileHandlers.Contains(handler))
			{
				m_projectileHandlers.Remove(handler);
			}
		}	

		public void RegisterStatusEffectHandler(StatusEffectHandler handler)
		{
			m_statusEffectHandlers.Add(handler);
		}

		public void RemoveStatusEffectHandler(StatusEffectHandler handler)
		{
			if (m_statusEffectHandlers.Contains(handler))
			{
				m_statusEffectHandlers.Remove(handler);
			}
		}

		/// <summary>
		/// Any who is interested in receiving level data updates can register, passing a 
		/// handler object
		/// </summary>
		public void RegisterLevelDataUpdate(LevelDataHandler handler)
		{
			m_levelDataHandlers.Add(handler);
		}

		public void RemoveLevelDataUpdate(LevelDataHandler handler)
		{
			if (m_levelDataHandlers.Contains(handler))
			{
				m_levelDataHandlers.Remove(handler);
			}
		}

		public void RegisterCombatImpactAudioHandler(CombatImpactAudioHandler handler)
		{
			m_combatImpactAudioHandlers.Add(handler);
		}

		public void RemoveCombatImpactAudioHandler(CombatImpactAudioHandler handler)
		{
			if (m_combatImpactAudioHandlers.Contains(handler))
			{
				m_combatImpactAudioHandlers.Remove(handler);
			}
		}

		public void RegisterUnitLeveledUpHandler(UnitLeveledUpHandler handler)
		{
			m_unitLeveledUpHandler.Add(handler);
		}

		public void RemoveUnitLeveledUpHandler(UnitLeveledUpHandler handler)
		{
			if (m_unitLeveledUpHandler.Contains(handler))
			{
				m_unitLeveledUpHandler.Remove(handler);
			}
		}

		public void RegisterAwardManaHandler(AwardManaHandler handler)
		{
			m_awardManaHandler.Add(handler);
		}

		public void RemoveAwardManaHandler(AwardManaHandler handler)
		{
			if (m_awardManaHandler.Contains(handler))
			{
				m_awardManaHandler.Remove(handler);
			}
		}		

		/// <summary>
		/// Notify clients to handle an explosion
		/// </summary>
		public void NotifyClientsOfExplosion(string explosionName, Vector3 pos, float scale)
		{
			// Write order is name, position, scale; the Explosion case in _onRPCEvent reads them
			// back in exactly this order.
			GameNetWriter writer = _getRPCWriter((byte)NetworkEvent.Explosion);
			writer.BackingWriter.Write(explosionName);
			writer.WriteEffectPosition3d(pos);
			writer.BackingWriter.Write(scale);
			_sendRPC((byte)NetworkEvent.Explosion);
		}

		public void NotifyClientsOfExplosion(string explosionName, Vector3 pos, Quaternion quat, float scale)
		{
			// Sent under OneShotPosQuatScale rather than Explosion, so receivers route it to the
			// position-and-rotation handlers instead.
			GameNetWriter writer = _getRPCWriter((byte)NetworkEvent.OneShotPosQuatScale);

			writer.BackingWriter.Write(explosionName);
			writer.WriteEffectPosition3d(pos);
			writer.WriteRotation(quat);
			writer.BackingWriter.Write(scale);

			_sendRPC((byte)NetworkEvent.OneShotPosQuatScale);
		}

		public void NotifyClientsOfLevelDataUpdate(EntityType type, int currentLevel, float levelProgress)
		{
			ushort typeNum;
			typeNum = (ushort)type;

			// Entity types take the low 14 bits, so values of 16384 or more would collide with the
			// level bits and are rejected with a logged error.
			if(typeNum >= MAX_ALLOWED_SPECIFIC_ENTITY_TYPE)
			{
				RALRENORLog.Error("Tried to send a specific entity type that is too large while notifying clients of level up data update");
				return;
			}

			// The level goes into the top two bits: level 2 with type 5 gives 2<<14 = 32768, then
			// 32768|5 = 32773. Only levels 0 to 3 fit; higher level bits are lost in the ushort
			// cast.
			currentLevel <<= 14;
			typeNum |= (ushort)currentLevel;

			// Progress in 0..1 is quantised to one byte: 0.5 becomes 127 and decodes to about
			// 0.498.
			byte levelProgress8Bit = (byte)(levelProgress * 255.0f);
			GameNetWriter writer = _getRPCWriter((byte)NetworkEvent.LevelDataUpdate);
			writer.BackingWriter.WriteInt16(typeNum);
			writer.BackingWriter.Write(levelProgress8Bit);

			_sendRPC((byte)NetworkEvent.LevelDataUpdate);
		}

		/// <summary>
		/// Notify clients to display an achievement
		/// </summary>
		public void NotifyClientsOfAchievement(EClientAchievementSignal achievementEarned)
		{
			GameNetWriter writer = _getRPCWriter((byte)NetworkEvent.AchievementClientSignal);
			// The achievement signal travels as a 16-bit value and is cast back to the enum on
			// receipt.
			writer.BackingWriter.WriteInt16((short)achievementEarned);
			_sendRPC((byte)NetworkEvent.AchievementClientSignal);
		}

		public void NotifyClientsOfUnitLeveledUp(EntityType specificType, bool isClientsGod)
		{
			ushort typeNum;
			typeNum = (ushort)specificType;

			// Here the type may use the low 15 bits, because only the top bit carries a flag.
			if(typeNum > MAX_ALLOWED_SPECIFIC_ENTITY_TYPE)
			{
				RALRENORLog.Error("Tried to send a specific entity type that is too large while notifying clients of leveling up");
				return;
			}

			if(isClientsGod)
			{
				// Bit 15 marks the god as the receiving client's own; type 7 with the flag becomes
				// 32775.
				typeNum |= (ushort)32768;
			}

			GameNetWriter writer = _getRPCWriter((byte)NetworkEvent.UnitLeveledUp);
			writer.BackingWriter.WriteInt16(typeNum);

			_sendRPC((byte)NetworkEvent.UnitLeveledUp);
		}

		public void NotifyClientsOfStatusEffectUpdate(int entityId, int index, bool toAdd, EntityType entType)
		{
			GameNetWriter writer = _getRPCWriter((byte)NetworkEvent.StatusEffectUpdate);

			//Set the highest bit to contain data. Means we can only handle 128 different status effects.
			//With the current design, I don't think that's going to be an issue any time soon
			byte buffer = (byte)index;
			// Example: index 5 with toAdd becomes 5|128 = 133; the reader takes bit 7 as the flag
			// and masks the low seven bits back to 5.
			if (toAdd)
			{
				buffer |= (1 << 7);
			}

			// Write order is net id, flag byte, then entity type; the StatusEffectUpdate case
			// reads them in the same order.
			writer.WriteNetId(entityId);
			writer.BackingWriter.Write(buffer);
			writer.BackingWriter.WriteInt16((ushort)entType);

			_sendRPC((byte)NetworkEvent.StatusEffectUpdate);
		}

		public void NotifyClientsOfCombatImpactAudio(EntityType sourceType, int hitId)
		{
            GameNetWriter writer = _getRPCWriter((byte)NetworkEvent.CombatImpactAudio);
			writer.BackingWriter.WriteInt16((short)sourceType);
			writer.WriteNetId(hitId);
			_sendRPC((byte)NetworkEvent.CombatImpactAudio);
		}

		public void NotifyClientsOfAwardMP(int awardedMP, int seatNumber, Vector3 effectPos)
		{
			GameNetWriter writer = _getRPCWriter((byte)NetworkEvent.AwardMana);
			
			// Both values are cut to 16 bits and read back as unsigned, so only 0 to 65535 arrive
			// unchanged; a negative amount such as -1 would arrive as 65535.
			writer.BackingWriter.WriteInt16((short)awardedMP);
			writer.BackingWriter.WriteInt16((short)seatNumber);
			writer.WriteEffectPosition3d(effectPos);

			_sendRPC((byte)NetworkEvent.AwardMana);
		}

		/// <summary>
		/// Decodes an incoming RPC by event id; each case must read fields in exactly the order its
		/// Notify method wrote them. Ids with no case are ignored, and the method returns true for
		/// every id.
		/// </summary>
		protected override bool _onRPCEvent(byte eventId, GameNetReader data)
		{
			NetworkEvent eventType = (NetworkEvent)eventId;

			switch (eventType)
			{
				case NetworkEvent.StatusEffectUpdate:
					{
						int godID = data.ReadNetId();
						byte buffer = data.BackingReader.ReadByte();
						bool toAdd = (buffer & (1 << 7)) != 0;
						int index = buffer & ((1 << 7) - 1);
						EntityType entType = (EntityType)(ushort)data.BackingReader.ReadInt16();

						// The master client decodes the message but never runs the handlers; every
						// case below uses the same guard.
						if (!PhotonNetwork.isMasterClient)
						{
							foreach (StatusEffectHandler handler in m_statusEffectHandlers)
							{
								handler.Invoke(godID, index, toAdd, entType);
							}
						}
					}
					break;
				case NetworkEvent.Explosion:
					{
						string exp = data.BackingReader.ReadString();
						Vector3 pos = data.ReadEffectPosition3d();
                        // Scale is decoded, but the ExplosionHandler signature passes on only the
                        // name and position.
                        float scale = data.BackingReader.ReadFloat();
						if (!PhotonNetwork.isMasterClient)
						{
							foreach (ExplosionHandler handler in m_explosionHandlers)
							{
								handler.Invoke(exp, pos);
							}
						}
					}
					break;
				case NetworkEvent.LevelDataUpdate:
					{
						ushort typeNum;
						typeNum = (ushort)data.BackingReader.ReadInt16();
						// The mask 3<<14 (0xC000) isolates the level bits and the shift restores
						// the level: 32773 yields level 2, and the type mask gives 32773 & 0x3FFF
						// = 5.
						int currentLevel = typeNum & ((3) << (16 - 2));
						currentLevel >>= 14;
						EntityType entityType = (EntityType)(typeNum & ((1 << 14) - 1));
						// Reverses the one-byte quantisation, so the received progress may differ
						// slightly from the value sent.
						float levelProgress = ((float)data.BackingReader.ReadByte()) / 255.0f;
						if (!PhotonNetwork.isMasterClient)
						{
							foreach (LevelDataHandler handler in m_levelDataHandlers)
							{
								handler.Invoke(entityType, currentLevel, levelProgress);
							}
						}
					}
					break;
				case NetworkEvent.AchievementClientSignal:
					{
						EClientAchievementSignal eClientAchievementSignal = (EClientAchievementSignal)data.BackingReader.ReadInt16();
						if (!PhotonNetwork.isMasterClient)
						{
							foreach (SignalClientAchievementHandler handler in m_achievementClientHandler)
							{
								handler.Invoke(eClientAchievementSignal);
							}
						}
					}
					break;					
				case NetworkEvent.CombatImpactAudio:
					{
                        EntityType sourceId = (EntityType)data.BackingReader.ReadInt16();
                        int hitId = data.ReadNetId();
                        if (!PhotonNetwork.isMasterClient)
						{
							foreach (CombatImpactAudioHandler handler in m_combatImpactAudioHandlers)
							{
								handler.Invoke(sourceId, hitId);
							}
						}
					}
					break;
				case NetworkEvent.UnitLeveledUp:
					{
						ushort specificEntityTypeNum = (ushort)data.BackingReader.ReadInt16();
						// Bit 15 is the own-god flag and the low 15 bits are the entity type,
						// mirroring NotifyClientsOfUnitLeveledUp.
						bool isLocalGod = (specificEntityTypeNum & ((1 << 15))) != 0;
						EntityType entityType = (EntityType)(ushort)(specificEntityTypeNum & ((1 << 15) - 1));								
						if (!PhotonNetwork.isMasterClient)
						{
							foreach (UnitLeveledUpHandler handler in m_unitLeveledUpHandler)
							{
								handler.Invoke(entityType, isLocalGod);
							}
						}
					}
					break;
				case NetworkEvent.AwardMana:
					{
						ushort awardedMP = (ushort)data.BackingReader.ReadInt16();
						ushort seatNumber = (ushort)data.BackingReader.ReadInt16();
						Vector3 effectPos = data.ReadEffectPosition3d();
						
						if (!PhotonNetwork.isMasterClient)
						{
							foreach (AwardManaHandler handler in m_awardManaHandler)
							{
								handler.Invoke(awardedMP, seatNumber, effectPos);
							}
						}
					}
					break;
				case NetworkEvent.OneShotPosQuatScale:
					{						
						string exp = data.BackingReader.ReadString();
						Vector3 pos = data.ReadEffectPosition3d();
						// Rotation sits between position and scale, matching the rotation overload
						// of NotifyClientsOfExplosion; scale again is not passed to handlers.
						Quaternion rot = data.ReadRotation();
                        float scale = data.BackingReader.ReadFloat();
						if (!PhotonNetwork.isMasterClient)
						{
							foreach (ExplosionPosRotHandler handler in m_explosionPosRotHandlers)
							{
								handler.Invoke(exp, pos, rot);
							}
						}
						break;
					}				
			}

			return true;
		}

	}

}
