/*
 * An IChooserWidgetProvider with fixed answers: 12 magic, war begun, no god, zero units, not AI
 * and no card info provider. Only the card instance list is a real object, an empty one created
 * per provider.
 */
using RALRENOR.GameModes;

namespace RALRENOR.AI
{
    public class TestProvider : IChooserWidgetProvider
    {
        public float GetAvailableMagic()
        {
            return 12;
        }

        public bool WarBegun()
        {
            return true;
        }

        public God GetGod() { return null; }

        public int GetUnitCount(string unitName)
        {
            return 0;
        }

        public CardInstanceList GetCardInstanceList()
        {
            return m_cardInstanceList;
        }

        public bool IsAI
        {
            get { return false; }
        }

        public ICardInfoProvider CardInfoProvider
        {
            get { return null; }
        }

        private CardInstanceList m_cardInstanceList = new CardInstanceList();
    }
}
