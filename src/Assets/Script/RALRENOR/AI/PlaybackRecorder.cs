/*
 * Unity component that adds one snapshot frame to Recording on each Update. A frame holds the
 * position of every entity belonging to each god with a seat, grouped by seat number. Start
 * creates an empty recording if none was assigned.
 */
using RALRENOR.Entities;
using UnityEngine;

namespace RALRENOR.AI
{
	public class PlaybackRecorder : MonoBehaviour
	{
		public PlaybackRecording Recording;

		void Start()
		{
			if (Recording == null)
				Recording = ScriptableObject.CreateInstance<PlaybackRecording>();
		}

		public void SaveRecording()
		{
		}

		private void Update()
		{
			var frame = new PlaybackRecording.PlaybackFrame();
			Recording.Frames.Add(frame);
			var gods = FindObjectsOfType<God>();
			foreach (var god in gods)
			{
				int seatNum = god.SeatNumber;
				if (seatNum >= 0)
				{
					// Pads the team list until index seatNum exists; a seat with no god keeps an
					// empty team.
					while (frame.Teams.Count < seatNum + 1)
					{
						frame.Teams.Add(new PlaybackRecording.PlaybackFrame.PlaybackTeam());
					}
					var entities = EntityManager.Instance.GetAllEntitiesOfGod(god);
					foreach (var entity in entities)
					{
						var team = frame.Teams[seatNum];
						team.Entities.Add(new PlaybackRecording.PlaybackFrame.PlaybackTeam.PlaybackEntity()
						{
							Position = entity.GetPos(),
						});
					}
				}
			}
		}
	}
}
