using System;
using JetBrains.Annotations;
using RALRENOR.AI;
using UnityEngine;

namespace RALRENOR.AI
{

    public class GameGod : IGod
    {
        public GameGod( [NotNull] God god )
        {
            if ( god == null )
            {
                throw new ArgumentNullException( "god" );
            }

            m_god = god;
        }

        public string ID { get { return m_god.GodIDString; } }
        public int SeatNumber { get { return m_god.SeatNumber; } }
        public bool IsAI { get { throw new NotImplementedException(); } }
        public IGod GetOpponent() { throw new NotImplementedException(); }
        public IRegionOwner AsRegionOwner { get { return m_god; } }
        public CardInstanceList GetCardInstanceList() { return m_god.GetCardInstanceList(); }

        public God GetGameGod { get { return m_god; } }

        public IChooserWidgetProvider ChooserWidgetProvider
        {
            get { throw new NotImplementedException(); }
        }

        public float MagicPool { get { return m_god.MagicPool; } }

        public float MagicFillRate { get { return m_god.MagicFillRate; } }

        public bool BetweenRounds { get { return m_god.State == God.GodState.RoundOver; } }

        public bool PreparingForWar
        {
            get { return m_god.State == God.GodState.PrepareForWar; }
        }

        public Color Color { get { return m_god.Color; } }

        public float GetCardCost( CardName card ) { throw new NotImplementedException(); }

        public float GetWeightMult( CardName card )
        {
            throw new NotImplementedException();
        }

        public bool WarBegun()
        {
            return m_god.WarBegun();
        }

        public System.Collections.Generic.List<ChooserWidgetElementData> Cards { get { return ( (AIPlayer)(object)m_god ).Cards; } }

        private God m_god;
    }

}
