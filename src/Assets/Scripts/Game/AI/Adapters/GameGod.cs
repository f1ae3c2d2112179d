/*
 * Presents a game God as an IGod, with most members forwarding to the wrapped god. Card costs and
 * weight multipliers come from the active room when there is one, and otherwise from a normal
 * card-info provider made on first use and then kept. GetOpponent goes through GodMapper, so the
 * same opponent God always maps to the same IGod.
 */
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
            // A null god is rejected here, so every later member can use m_god without a check.
            if ( god == null )
            {
                throw new ArgumentNullException( "god" );
            }

            m_god = god;
        }

        public string ID { get { return m_god.GodIDString; } }
        public int SeatNumber { get { return m_god.SeatNumber; } }
        public bool IsAI { get { return m_god.IsAI(); } }
        public IGod GetOpponent() { return GodMapper.Instance.GetIGod( m_god.GetOpponent() ); }
        public IRegionOwner AsRegionOwner { get { return m_god; } }
        public CardInstanceList GetCardInstanceList() { return m_god.GetCardInstanceList(); }

        public God GetGameGod { get { return m_god; } }

        /// <summary>
        /// The card hand's data: the local player's for the local god; other gods' hands are not seen from here.
        /// </summary>
        public IChooserWidgetProvider ChooserWidgetProvider
        {
            get { return m_god.IsLocalPlayer() && Player.LocalPlayer != null ? Player.LocalPlayer : null; }
        }

        public float MagicPool { get { return m_god.MagicPool; } }

        public float MagicFillRate { get { return m_god.MagicFillRate; } }

        public bool BetweenRounds { get { return m_god.State == God.GodState.RoundOver; } }

        public bool PreparingForWar
        {
            get { return m_god.State == God.GodState.PrepareForWar; }
        }

        public Color Color { get { return m_god.Color; } }

        /// <summary>
        /// Passes IsAI to the provider, so the same card can cost an AI god and a human god
        /// different amounts.
        /// </summary>
        public float GetCardCost( CardName card ) { return _cardInfo().GetSpawnCost( card, IsAI ); }

        public float GetWeightMult( CardName card )
        {
            return _cardInfo().GetWeightMult( card );
        }

        /// <summary>
        /// The match's card values (the room's), or the normal ones outside a room.
        /// </summary>
        private RALRENOR.GameModes.ICardInfoProvider _cardInfo()
        {
            var room = RALRENOR.GameStates.ActiveRoomState.Instance;
            if ( room != null ) return room;
            // Created once per GameGod and reused while no room is active.
            return m_normalCardInfo ?? ( m_normalCardInfo = new RALRENOR.GameModes.NormalCardInfoProvider() );
        }

        public bool WarBegun()
        {
            return m_god.WarBegun();
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException unless the wrapped god is an AIPlayer, so
        /// Cards is only valid for AI gods.
        /// </summary>
        public System.Collections.Generic.List<ChooserWidgetElementData> Cards { get { return ( (AIPlayer)(object)m_god ).Cards; } }

        private God m_god;
        private RALRENOR.GameModes.ICardInfoProvider m_normalCardInfo;
    }

}
