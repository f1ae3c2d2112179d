/*
 * Scene component that gives global access, through the static Instance, to each faction's card
 * list as set in the inspector.
 */
using UnityEngine;

namespace RALRENOR.AI
{
    public class DeckRepository : MonoBehaviour
    {
        public CardList HumanCardList;
        public CardList UndeadCardList;
        public CardList DemonCardList;
        public CardList ReservesCardList;

        public static DeckRepository Instance
        {
            get; private set;
        }

        public void Awake()
        {
            // Instance is set in Awake, so other code must read it only after this Awake has run;
            // a second DeckRepository throws instead of replacing the first.
            if(Instance != null)
            {
                throw new System.Exception("Only one DeckRepository allowed");
            }
            Instance = this;
        }

        /// <summary>
        /// ReservesCardList is never returned here, and any faction other than these three gives
        /// null.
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
