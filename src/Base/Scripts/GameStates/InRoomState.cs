/*
 * On entering a room, gives NetManager a fresh session telemetry object keyed by the room's "idr"
 * property. While in the room, it runs pending delayed actions on each update.
 */
using UnityEngine;
using RALRENOR.Util;
using RALRENOR.OptNet;
using System;

namespace RALRENOR.GameStates
{
    public class InRoomState : GameState
    {
        private DelayedActionHandler m_delayedActions = new DelayedActionHandler();

        protected override void _onEnterState()
        {
            INetTelemetry result = new SessionNetTelemetry(Guid.NewGuid(), PhotonNetwork.room.CustomProperties["idr"] as string);
            NetManager.Instance.Telemetry = result;
        }

        protected override void _onUpdateState(float delta)
        {
            m_delayedActions.UpdateDelayedActions();
        }

        protected override void _onExitState()
        {
        }
    }
}
