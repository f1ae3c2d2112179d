/*
 * Serializable record pairing a card name with two averaged attack timings.
 */
using System;
using RALRENOR.AI;

namespace RALRENOR.Entities
{
	[Serializable]
	public class EntityExtraData
	{
		public CardName CardNameForRef;
		public float AvgAttackLength;
		public float AvgAttackTime;
	}
}
