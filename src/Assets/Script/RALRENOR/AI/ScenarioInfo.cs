/*
 * Defines the scenario asset that saves a game setup for the AI. It holds notes, a time stamp, the
 * map faction, difficulty, each god's magic, simulation game info, and per-seat lists of entities
 * with their runtime snapshots. The file also defines AttributeModifierInfo, a plain copy of an
 * attribute modifier used inside status effect records.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using RALRENOR.AI.Sim;
using UnityEngine;
using UnityEngine.Serialization;

namespace RALRENOR.AI
{
	[CreateAssetMenu(menuName = "RALRENOR/AI/Scenario")]
	public class ScenarioInfo : ScriptableObject
	{
		[TextArea(3, 10)]
		public string Notes;

		public string TimeStamp;
		public Faction MapFaction;
		public float Difficulty;
		public float[] GodMagic;
		public SimGameInfo GameInfo;
		public List<EntityList> Entities;

		[Serializable]
		public class EntityInfo
		{
			public CardName CardName;
			public RuntimeEntityData RuntimeData;
			public Vector3 Position { get { return RuntimeData.Position; } }

			public override string ToString()
			{
				return "EntityInfo:" + CardName + " Health:" + RuntimeData.Health;
			}
		}

		[Serializable]
		public class EntityList
		{
			[TableList]
			public List<EntityInfo> Entities = new List<EntityInfo>();
			/// <summary>
			/// These attributes let data saved under the field names GodNumber or GodIndex load
			/// into SeatNumber.
			/// </summary>
			[FormerlySerializedAs("GodNumber")][FormerlySerializedAs("GodIndex")]
			public int SeatNumber;
		}
	}

	[Serializable]
	public class ScenarioInfoData
	{
		/// <summary>
		/// Holds the same per-seat entity lists as the asset, without the ScriptableObject wrapper.
		/// </summary>
		public List<ScenarioInfo.EntityList> Entities;
	}

	[Serializable]
	public class AttributeModifierInfo
	{
		public AttributeModifier.ModifierType TypeOfModifier;
		public float Amount;
		public float CurrentTime;
		public bool DamageOwnUnits;

		public void Reset(AttributeModifier attMod)
		{
			TypeOfModifier = attMod.TypeOfModifier;
			Amount = attMod.Amount;
			CurrentTime = attMod.CurrentTime;
			// DamageOwnUnits is read from the modifier's SpellExplosion, not from the modifier
			// itself.
			DamageOwnUnits = attMod.SpellExplosion.DamageOwnUnits;
		}

		public void Reset(AttributeModifierInfo attMod)
		{
			TypeOfModifier = attMod.TypeOfModifier;
			Amount = attMod.Amount;
			CurrentTime = attMod.CurrentTime;
			DamageOwnUnits = attMod.DamageOwnUnits;
		}

		public void Reset(AttributeModifier.ModifierType typeOfModifier, float amount, float currentTime, bool damageOwnUnits)
		{
			TypeOfModifier = typeOfModifier;
			Amount = amount;
			CurrentTime = currentTime;
			DamageOwnUnits = damageOwnUnits;
		}

		public void CloneInto(AttributeModifierInfo clone)
		{
			// Copies the values through the four-value Reset.
			clone.Reset(TypeOfModifier, Amount, CurrentTime, DamageOwnUnits);
		}

		public override string ToString()
		{
			return this.MembersString();
		}
	}
}
