using UnityEngine;

namespace RALRENOR.UI.Controllers
{
	/// <summary>
	/// The "new friend request" badge on a player or friend entry: shown while PlayFabID holds the id of the
	/// player who invited the local player, hidden when it is null.
	/// </summary>
	public class NewFriendNotification : MonoBehaviour
	{
		/// <summary>The badge's visual; the component's own object when none is set.</summary>
		public GameObject Badge;

		private string m_playFabID;

		public string PlayFabID
		{
			get { return m_playFabID; }
			set
			{
				m_playFabID = value;
				GameObject badge = Badge != null ? Badge : gameObject;
				badge.SetActive(!string.IsNullOrEmpty(m_playFabID));
			}
		}
	}
}
