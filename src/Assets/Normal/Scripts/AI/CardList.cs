/*
 * Holds an AI deck's cards as a Unity asset, split into five category lists (towers, traps, units,
 * minor spells, major spells), and builds, merges and trims such lists at runtime. Create sorts
 * looked-up cards into the categories, Merge joins two lists category by category, and Filter
 * removes cards from the lists in place. GetAllCards and GetAllCardNames cache a flattened view in
 * fields that are not serialized, and OnValidate drops those caches. Changes made to the five
 * lists after the first call are therefore seen only once the caches are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALRENOR.Rules;
using UnityEngine;

namespace RALRENOR.AI
{
    [CreateAssetMenu(menuName = "RALRENOR/AI/CardList")]
    public class CardList: ScriptableObject
    {
        public List<ChooserWidgetElement> TowerCards = new List<ChooserWidgetElement>();

        public List<ChooserWidgetElement> TrapCards = new List<ChooserWidgetElement>();

        public List<ChooserWidgetElement> UnitCards = new List<ChooserWidgetElement>();

        public List<ChooserWidgetElement> MinorSpellCards = new List<ChooserWidgetElement>();

        public List<ChooserWidgetElement> MajorSpellCards = new List<ChooserWidgetElement>();

        /// <summary>
        /// Concatenation of the five lists in tower, trap, unit, minor spell, major spell order,
        /// built once by GetAllCards.
        /// </summary>
        [NonSerialized]
        private List<ChooserWidgetElement> m_allCards;

        /// <summary>
        /// Card names of m_allCards in the same order, built once by GetAllCardNames.
        /// </summary>
        [NonSerialized]
        private List<CardName> m_cardNameList;

        /// <summary>
        /// Unity calls this in the editor when the asset is loaded or edited, so clearing both
        /// caches makes the next GetAllCards and GetAllCardNames rebuild from the current lists.
        /// </summary>
        public void OnValidate()
        {
            m_allCards = null;
            m_cardNameList = null;
        }

        public static CardList Create(List<CardName> allCards, CommonData commonData)
        {
            // Each name is turned into its card through commonData in the order given, and the
            // category tests below then pick from this list.
            List<ChooserWidgetElement> result = allCards.Select(commonData.GetCardByName).ToList();

            CardList cardList = CreateInstance<CardList>();
            // A card goes into every list whose test it passes, so a card matching no test is
            // dropped and a card matching two tests appears in both.
            cardList.UnitCards = result.Where(c => c.IsUnit()).ToList();
            cardList.TowerCards = result.Where(c => c.IsTower()).ToList();
            cardList.TrapCards = result.Where(c => c.IsTrap()).ToList();
            cardList.MajorSpellCards = result.Where(c => c.IsSpellMajor()).ToList();
            cardList.MinorSpellCards = result.Where(c => c.IsSpellMinor()).ToList();
            return cardList;
        }

        public List<ChooserWidgetElement> GetAllCards()
        {
            // Callers share this one cached instance, and later edits to the five lists are not
            // reflected until OnValidate resets it.
            if (m_allCards == null)
            {
                m_allCards = new List<ChooserWidgetElement>();
                m_allCards.AddRange(TowerCards);
                m_allCards.AddRange(TrapCards);
                m_allCards.AddRange(UnitCards);
                m_allCards.AddRange(MinorSpellCards);
                m_allCards.AddRange(MajorSpellCards);
            }
            return m_allCards;
        }

        /// <summary>
        /// Builds a new instance whose every category holds cards1's entries followed by cards2's,
        /// with duplicates removed; neither input is changed.
        /// </summary>
        public static CardList Merge(CardList cards1, CardList cards2)
        {
            CardList result = CreateInstance<CardList>();

            result.TowerCards = _mergeCards(cards1.TowerCards, cards2.TowerCards);
            result.TrapCards = _mergeCards(cards1.TrapCards, cards2.TrapCards);
            result.UnitCards = _mergeCards(cards1.UnitCards, cards2.UnitCards);
            result.MinorSpellCards = _mergeCards(cards1.MinorSpellCards, cards2.MinorSpellCards);
            result.MajorSpellCards = _mergeCards(cards1.MajorSpellCards, cards2.MajorSpellCards);

            return result;
        }

        private static List<ChooserWidgetElement> _mergeCards(List<ChooserWidgetElement> cards1, List<ChooserWidgetElement> cards2)
        {
            List<ChooserWidgetElement> list = new List<ChooserWidgetElement>();
            list.AddRange(cards1);
            list.AddRange(cards2);
            // Distinct uses the element type's default equality, so a card present in both inputs
            // is kept once.
            return list.Distinct().ToList();
        }

        public List<CardName> GetAllCardNames()
        {
            if (m_cardNameList == null)
            {
                m_cardNameList = GetAllCards().Select(c => c.Data.CardName).ToList();
            }
            return m_cardNameList;
        }

        /// <summary>
        /// Filter out unnecessary cards
        /// </summary>
        /// <param name="includeFilter"></param>
        public void Filter(List<ChooserWidgetElementData> includeFilter, List<ChooserWidgetElementData> excludeFilter = null)
        {
            // _allCardLists hands back this object's own lists, so RemoveAll edits the categories
            // in place. For example, include [A, B] with exclude [B] leaves only A, while an empty
            // but non-null include list empties every category.
            foreach (var list in _allCardLists)
            {
                if (includeFilter != null)
                {
                    // Cards are matched by the name of their Data object, not by reference, and a
                    // null filter skips its step.
                    list.RemoveAll(c => !includeFilter.Exists(fc => fc.name == c.Data.name));
                }
                if (excludeFilter != null)
                {
                    list.RemoveAll(c => excludeFilter.Exists(fc => fc.name == c.Data.name));
                }
            }
        }

        /// <summary>
        /// A fresh array is built on each call, but it holds the live lists in the same category
        /// order that GetAllCards uses.
        /// </summary>
        private List<ChooserWidgetElement>[] _allCardLists
        {
            get
            {
                return new List<ChooserWidgetElement>[] {TowerCards, TrapCards, UnitCards, MinorSpellCards, MajorSpellCards };
            }
        }

        /// <summary>
        /// Unlike GetAllCards, this builds a new list on every call, with minor spells first.
        /// </summary>
        public List<ChooserWidgetElement> GetAllSpells()
        {
            List<ChooserWidgetElement> result = new List<ChooserWidgetElement>();
            result.AddRange(MinorSpellCards);
            result.AddRange(MajorSpellCards);
            return result;
        }

        /// <summary>
        /// Returns the live category list, so changes made by the caller alter this CardList; any
        /// other CardType value gives null.
        /// </summary>
        public List<ChooserWidgetElement> GetCardListForType(CardType type)
        {
            switch (type)
            {
                case CardType.Tower:
                    return TowerCards;
                case CardType.Trap:
                    return TrapCards;
                case CardType.Unit:
                    return UnitCards;
                case CardType.MinorSpell:
                    return MinorSpellCards;
                case CardType.MajorSpell:
                    return MajorSpellCards;
            }
            return null;
        }
    }
}
