/*
 * Answers chooser widget queries for a TestGod. Magic comes from the god's MagicPool, unit counts
 * come from the entity manager by card name, and the card list and card info come from the god.
 * WarBegun always returns true.
 */
using JetBrains.Annotations;
using RALRENOR.GameModes;

namespace RALRENOR.AI
{
	public class TestGodChooserWidgetProvider : IChooserWidgetProvider
	{
		/// <summary>
		/// Both arguments are required; either one being null throws ArgumentNullException.
		/// </summary>
		public TestGodChooserWidgetProvider([NotNull] TestGod god, [NotNull] TestEntityManager entityManager)
		{
			if (god == null) throw new System.ArgumentNullException("god");
			if (entityManager == null) throw new System.ArgumentNullException("entityManager");

			m_god = god;
			m_entityManager = entityManager;
		}

		public float GetAvailableMagic()
		{
			return m_god.MagicPool;
		}

		public bool WarBegun()
		{
			return true;
		}

		/// <summary>
		/// Converts the name to a CardName with AIUtil.GetCardName, then counts this god's entities
		/// with that exact name.
		/// </summary>
		public int GetUnitCount(string name)
		{
			var cardName = AIUtil.GetCardName(name);
			return m_entityManager.CountEntitiesOfGod(m_god, cardName);
		}

		public CardInstanceList GetCardInstanceList()
		{
			return m_god.GetCardInstanceList();
		}

		public bool IsAI
		{
			get { return m_god.IsAI; }
		}

		public RALRENOR.GameModes.ICardInfoProvider CardInfoProvider
		{
			get { return m_god.CardInfoProvider; }
		}

		
		/// <summary>
		/// Returns the god's GetGameGod, which the TestGod class never assigns.
		/// </summary>
		public RALRENOR.God GetGod() { return m_god.GetGameGod; }

		private TestEntityManager m_entityManager;
		private TestGod m_god;
	}
}
