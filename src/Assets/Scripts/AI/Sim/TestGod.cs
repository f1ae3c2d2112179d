/*
 * A simulation god implementing IGod and IRegionOwner. Magic, phase, colour, seat and opponent are
 * plain settable properties. Card costs and weight multipliers come from the injected
 * ICardInfoProvider. Its chooser widget provider is a TestGodChooserWidgetProvider bound to this
 * god and the given entity manager.
 */
using System.Collections.Generic;
using UnityEngine;

using RALRENOR.AI;

using IChooserWidgetProvider = RALRENOR.IChooserWidgetProvider;

namespace RALRENOR.AI
{
	public class TestGod : IGod, IRegionOwner
	{
		public TestGod(TestEntityManager entityManager, RALRENOR.GameModes.ICardInfoProvider cardInfoProvider)
		{
			CardInfoProvider = cardInfoProvider;
			CreateChooserWidget(entityManager);
		}

		/// <summary>
		/// The constructor calls this, so ChooserWidgetProvider is set from the start; calling it
		/// again replaces the provider.
		/// </summary>
		public void CreateChooserWidget(TestEntityManager entityManager)
		{
			ChooserWidgetProvider = new TestGodChooserWidgetProvider(this, entityManager);
		}

		public string ID
		{ get; set; }

		public float MagicPool { get; set; }

		public float MagicFillRate { get; set; }

		public bool BetweenRounds { get; set; }

		public bool PreparingForWar { get; set; }

		public Color Color { get; set; }

		public bool IsAI { get; set; }

		public float GetCardCost(CardName card)
		{
			// IsAI is passed through, so the provider can price cards differently for AI and
			// non-AI gods.
			return CardInfoProvider.GetSpawnCost(card,IsAI);
		}

		public float GetWeightMult(CardName card)
		{
			return CardInfoProvider.GetWeightMult(card);
		}

		public int SeatNumber
		{ get; set; }

		/// <summary>
		/// The inverse of PreparingForWar, so a new god with the default false reports that war has
		/// begun.
		/// </summary>
		public bool WarBegun() { return !PreparingForWar; }

		public List<ChooserWidgetElementData> Cards { get; set; }

		public IGod Opponent { get; set; }

		public IGod GetOpponent() { return Opponent; }

		/// <summary>
		/// Nothing in this class assigns it, so it stays null.
		/// </summary>
		public God GetGameGod { get; private set; }

		public IRegionOwner AsRegionOwner { get { return this; } }

		public CardInstanceList GetCardInstanceList() { return CardInstanceList; }

		public IChooserWidgetProvider ChooserWidgetProvider { get; set; }

		public bool IsLocalPlayer()
		{
			return false;
		}

		public Color TeamColor
		{
			get { return Color; }
		}

		public string GodID
		{
			get { return ID; }
		}

		/// <summary>
		/// Appending the hash code distinguishes gods that share an ID.
		/// </summary>
		public override string ToString()
		{
			string str = ID + " - " + GetHashCode();
			return str;
		}

		public CardInstanceList CardInstanceList = new CardInstanceList();

        public RALRENOR.GameModes.ICardInfoProvider CardInfoProvider { get; private set; }
    }
}
