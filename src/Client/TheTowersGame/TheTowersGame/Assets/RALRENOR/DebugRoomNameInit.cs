/*
 * On Awake, hands the adjective and noun lists of the assigned RoomNameData to RALRENOR.Room.
 */
using UnityEngine;

public class DebugRoomNameInit : MonoBehaviour
{
	public RoomNameData RoomNameData;

	void Awake()
	{
		RALRENOR.Room.SetRoomNameAdjectives(RoomNameData.RoomAdjectives);
		RALRENOR.Room.SetRoomNameNouns(RoomNameData.RoomNouns);
	}
}
