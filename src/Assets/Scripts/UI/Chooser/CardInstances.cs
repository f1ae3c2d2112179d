/*
 * Tracks per-card play state for a chooser (recharge countdown, use count and swap status) and
 * decides whether a card can be played now. CardInstanceList owns one CardInstance per sheet name,
 * also indexed by CardName, and ticks their timers each frame. It keeps the existing instance when
 * the same card is added again. CardInstance.CanBePlayed picks a rule by card kind, combining use
 * limits, recharge, population and mana from its data provider; the unit viewer bypasses all of
 * them.
 */
namespace RALRENOR
{
    using System;
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using RALRENOR.AI;
    using UnityEngine;

    public class CardInstance
    {
        public static bool FreeEntities = false;

        public int                      NumUses { get; private set; }
        public float                    RechargeTimeRemaining { get; private set; }
        public IChooserWidgetProvider   DataProvider { get; set; }
        public bool                     IsSwappedOut { get; set; }

        private ChooserWidgetElementData    m_cardData;

        public CardInstance( ChooserWidgetElementData cardData, IChooserWidgetProvider dataProvider )
        {
            m_cardData = cardData;
            DataProvider = dataProvider;
            // Order matters: the timer is first set to the full RechargeTime, then OnRoundStart
            // zeroes it for cards that start charged.
            ResetTimer();
            OnRoundStart();
            IsSwappedOut = false;
        }

        public void OnRoundStart()
        {
            // Cards that do not start charged keep whatever recharge time remains.
            if( m_cardData.StartCharged )
            {
                RechargeTimeRemaining = 0;
            }
        }

        public void Update( float dt )
        {
            RechargeTimeRemaining -= dt;
            // Clamped at zero, so 0.3 left with a 0.5 step becomes 0 rather than -0.2.
            if( RechargeTimeRemaining < 0.0f )
            {
                RechargeTimeRemaining = 0.0f;
            }
        }

        public bool RechargeTimerComplete()
        {
            return RechargeTimeRemaining <= 0.0f;
        }

        public void OnUse()
        {
            ResetTimer();
            ++NumUses;
        }

        public void ResetTimer()
        {
            RechargeTimeRemaining = m_cardData.RechargeTime;
        }

        public bool CanBePlayed( bool ignoreMana = false )
        {
            if ( m_cardData.IsSpell() )
            {
                return _canSpellBePlayed( ignoreMana );
            }
            else if ( m_cardData.IsUnit() )
            {
                return _canUnitBePlayed( ignoreMana );
            }
            else if ( m_cardData.IsTower() )
            {
                return _canTowerBePlayed( ignoreMana );
            }    
            else if ( m_cardData.IsTrap() )
            {
                return _canTrapBePlayed( ignoreMana );
            }  

            // Cards of any other kind only need to be affordable.
            return CanPlayerAfford();
        }

        public bool CanPlayerAfford()
        {
            // Without a provider, nothing is affordable.
            if ( DataProvider == null )
            {
                return false;
            }
            float spawnCost = DataProvider.CardInfoProvider.GetSpawnCost( m_cardData.CardName, DataProvider.IsAI );
            return DataProvider.GetAvailableMagic() >= spawnCost;
        }

        public bool IsSpellLimitReached()
        {
            // True only for cards with limited uses that have reached the limit, for example a
            // limit of 2 with 2 uses. Cards without a limit return false.
            if( m_cardData.HasLimitedUses && NumUses < m_cardData.LimitedUsesNum )
            {
                return false;
            }
            return m_cardData.HasLimitedUses;
        }

        public bool HasAvailablePopulation( int numCasts = 1 )
        {
            if( DataProvider != null )
            {
                int maxSpawnedPop = DataProvider.CardInfoProvider.GetMaxPopulation( m_cardData.CardName, DataProvider.IsAI );

                // The current count plus this card's units per cast times the number of casts must
                // fit the cap. With a count of 4, 3 units and a cap of 8, one cast gives 7 and
                // fits, but two casts give 10 and fail.
                return ( DataProvider.GetUnitCount( m_cardData.GoogleSheetsName ) + ( m_cardData.NumUnits * numCasts ) <= maxSpawnedPop );
            }

            // With no provider, the population check passes.
            return true;
        }

        public ChooserWidgetElementData GetData()
        {
            return m_cardData;
        }

        private bool _canSpellBePlayed( bool ingoreMana )
        {
            if( UnitViewerState.InUnitViewer )
            {
                return true;
            }
            // Spells also need a free use and a finished recharge; ignoreMana skips only the cost
            // check.
            return !IsSpellLimitReached() && RechargeTimerComplete() && ( ingoreMana || CanPlayerAfford() );
        }

        private bool _canUnitBePlayed( bool ignoreMana )
        {
            if( UnitViewerState.InUnitViewer )
            {
                return true;
            }
            return HasAvailablePopulation( 1 ) && ( ignoreMana || CanPlayerAfford() );
        }

        private bool _canTowerBePlayed( bool ignoreMana )
        {
            if( UnitViewerState.InUnitViewer )
            {
                return true;
            }
            return HasAvailablePopulation() && ( ignoreMana || CanPlayerAfford() );
        }

        private bool _canTrapBePlayed( bool ignoreMana )
        {
            if( UnitViewerState.InUnitViewer )
            {
                return true;
            }
            return HasAvailablePopulation() && ( ignoreMana || CanPlayerAfford() );
        }
    }

    public class CardInstanceList
    {
        /// <summary>
        /// Two indexes over the same instances: by sheet name, used for lookups from chooser data
        /// and for iteration, and by CardName cast to int.
        /// </summary>
        private Dictionary< string, CardInstance >  m_stringInstanceMap = new Dictionary< string, CardInstance >();
        private Dictionary< int, CardInstance >     m_nameInstanceMap = new Dictionary< int, CardInstance >();

        public void ClearCards()
        {
            foreach( KeyValuePair< string, CardInstance > pair in m_stringInstanceMap )
            {
                // The swap flags are cleared before the maps drop the instances.
                pair.Value.IsSwappedOut = false;
            }
            m_stringInstanceMap.Clear();
            m_nameInstanceMap.Clear();
        }

        public void OnRoundStart()
        {
            foreach( KeyValuePair< string, CardInstance > pair in m_stringInstanceMap )
            {
                pair.Value.OnRoundStart();
            }
        }

        public void AddCards( List< ChooserWidgetElement > cards, [ NotNull ] IChooserWidgetProvider dataProvider )
        {
            if( dataProvider == null )
            {
                throw new ArgumentNullException( "dataProvider" );
            }

            for( int i = 0; i < cards.Count; ++i )
            {
                _addCard( dataProvider, cards[ i ].Data );
            }
        }

        public void AddCards( List< ChooserWidgetElementData > cards, [ NotNull ] IChooserWidgetProvider dataProvider )
        {
            if( dataProvider == null )
            {
                throw new ArgumentNullException( "dataProvider" );
            }

            for( int i = 0; i < cards.Count; ++i )
            {
                _addCard( dataProvider, cards[ i ] );
            }
        }

        public CardInstance GetCardInstance( ChooserWidgetElement chooser )
        {
            return GetCardInstance( chooser.Data );
        }
        
        public CardInstance GetCardInstance( ChooserWidgetElementData chooser )
        {
            CardInstance instance;
            // A missing card is logged with every known sheet name and null is returned; the
            // CardName lookup below returns null silently.
            if( m_stringInstanceMap.TryGetValue( chooser.GoogleSheetsName, out instance ) )
            {
                return instance;
            }

            Debug.LogError( "could not find card:" + chooser.GoogleSheetsName + " - in cards:" + DebugString );
            return null;
        }

        public CardInstance GetCardInstance( CardName card )
        {
            CardInstance instance;
            if( m_nameInstanceMap.TryGetValue( ( int )card, out instance ) )
            {
                return instance;
            }
            return null;
        }

        public void Update( float dt )
        {
            foreach( KeyValuePair< string, CardInstance > pair in m_stringInstanceMap )
            {
                // Swapped-out cards are skipped, so their recharge pauses until they are swapped
                // back.
                if( !pair.Value.IsSwappedOut )
                {
                    pair.Value.Update( dt );
                }
            }
        }

        private void _addCard( IChooserWidgetProvider dataProvider, ChooserWidgetElementData c )
        {
            CardName cardName = c.CardName;
            CardInstance instance;
            // Adding a card that is already present keeps its timer and use count and only updates
            // the provider.
            if( m_stringInstanceMap.TryGetValue( c.GoogleSheetsName, out instance ) )
            {
                instance.DataProvider = dataProvider;
                return;
            }

            CardInstance cardInstance = new CardInstance( c, dataProvider );
            m_stringInstanceMap[ c.GoogleSheetsName ] = cardInstance;
            // If two sheet names share a CardName, this index points at the one added last.
            m_nameInstanceMap[ ( int )cardName ] = cardInstance;
        }

        private string DebugString
        {
            get
            {
                string str = "";
                foreach( KeyValuePair< string, CardInstance > pair in m_stringInstanceMap )
                {
                    // Keys are joined with a trailing separator.
                    str += pair.Key + ", ";
                }
                return str;
            }
        }
    }
}
