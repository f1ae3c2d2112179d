using UnityEngine;

namespace RALRENOR
{
    /// <summary>
    /// Sits on the PointsOfInterest object and names the stop the desktop camera starts from in each situation:
    /// entering the realm for the first time, returning to the realm after a match, spectating a game, and joining
    /// a room with no game (no arena chosen yet).
    /// </summary>
    public class StartingPositionsMap : MonoBehaviour
    {
        public CameraPosition FirstRealmEnterPosition;
        public CameraPosition ReturningToRealmPosition;
        public CameraPosition SpectateGamePosition;
        public CameraPosition NoGamePosition;
    }
}
