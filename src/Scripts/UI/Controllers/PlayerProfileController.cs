/*
 * Shows a player's name, level and divinity points; assigning Player stores the profile and
 * rewrites all three fields at once.
 */
using TMPro;

namespace RALRENOR.UI.Controllers
{
	public class PlayerProfileController : Controller
	{
		public TextMeshProUGUI NameField;
		public TextMeshProUGUI LevelField;
		public TextMeshProUGUI DivinityPointsField;

		PlayerProfile m_player;
		public PlayerProfile Player
		{
			get { return m_player;}
			set
			{ 
				m_player = value;
				_updateView();
			}
		}

		public override void Awake()
		{
			base.Awake();
			m_player = null;
		}

		/// <summary>
		/// An empty override, so the base Update does not run for this controller.
		/// </summary>
		public override void Update()
		{
		}

		void _updateView()
		{
			NameField.text = m_player.Name;
			LevelField.text = "Level " + m_player.Level;
			DivinityPointsField.text = "Divinity Points " + m_player.DivinityPoints;
		}
	}
}
