using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR
{
	/// <summary>
	/// Turns the UI's graphic raycasters off while a scene loads or the intro cutscene plays, so that no menu
	/// takes clicks or pointer hits meanwhile, and back on afterwards. Raycasters that were already off when
	/// they were disabled stay off; canvases that appear while disabled are held off too.
	/// </summary>
	public class RaycasterManager : SingletonBehaviour<RaycasterManager>
	{
		private readonly List<GraphicRaycaster> m_disabledRaycasters = new List<GraphicRaycaster>();
		private bool m_raycastersDisabled;

		public bool RaycastersDisabled
		{
			get { return m_raycastersDisabled; }
		}

		public void DisableGraphicRaycasters()
		{
			m_raycastersDisabled = true;
			_disableEnabledRaycasters();
		}

		public void EnableGraphicRaycasters()
		{
			m_raycastersDisabled = false;
			for (int i = 0; i < m_disabledRaycasters.Count; ++i)
			{
				if (m_disabledRaycasters[i] != null)
				{
					m_disabledRaycasters[i].enabled = true;
				}
			}
			m_disabledRaycasters.Clear();
		}

		private void LateUpdate()
		{
			if (m_raycastersDisabled)
			{
				_disableEnabledRaycasters();
			}
		}

		private void _disableEnabledRaycasters()
		{
			GraphicRaycaster[] raycasters = FindObjectsOfType<GraphicRaycaster>();
			for (int i = 0; i < raycasters.Length; ++i)
			{
				if (raycasters[i].enabled)
				{
					raycasters[i].enabled = false;
					m_disabledRaycasters.Add(raycasters[i]);
				}
			}
		}
	}
}
