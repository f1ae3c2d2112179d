/*
 * Asset form of DeckRepository's faction-to-card-list lookup, with no static Instance and no check
 * that only one exists.
 */
using UnityEngine;

namespace RALRENOR.AI
{
    [CreateAssetMenu(menuName = "RALRENOR/DeckRepositorySO")]
    public class DeckRepositorySO : ScriptableObject
    {
        public CardList HumanCardList;
        public CardList UndeadCardList;
        public CardList DemonCardList;
        public CardList ReservesCardList;

        /// <summary>
        /// Same mapping as DeckRepository.GetCardList: ReservesCardList can't be reached here, and
        /// other factions return null.
        /// </summary>
        public CardList GetCardList(Faction faction)
        {
            switch (faction)
            {
                case Faction.Human:
                    return HumanCardList;
                case Faction.Undead:
                    return UndeadCardList;
                case Faction.Demon:
                    return DemonCardList;
            }
            return null;
        }
    }
}
