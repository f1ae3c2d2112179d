using UnityEngine;

public class DebugRoomNameInit : MonoBehaviour
{
	public RoomNameData RoomNameData;

	void Awake()
	{
		RALRENOR.Net.Room.SetRoomNameAdjectives(RoomNameData.RoomAdjectives);
		RALRENOR.Net.Room.SetRoomNameNouns(RoomNameData.RoomNouns);
	}
}
