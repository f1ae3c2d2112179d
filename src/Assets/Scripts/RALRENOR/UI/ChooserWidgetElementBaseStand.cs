/*
 * Animates a stand model for a chooser widget element, using animator triggers for highlight,
 * selection, idle and closing. It swaps shaders to show availability and tints the team colour on
 * the shared material.
 */
using UnityEngine;
using RALRENOR.Net;

namespace RALRENOR
{
	[System.Obsolete]
	public class ChooserWidgetElementBaseStand : MonoBehaviour
	{
		public SkinnedMeshRenderer MeshRenderer;
		public GameObject BaseBone;
		public GameObject FlagBone;

		public Shader AvailableShader;
		public Shader UnavailableShader;

		private Material m_material;
		private Animator m_animator;

		/// <summary>
		/// Static hashes, filled once on the first Awake and reused by all stands.
		/// </summary>
		static int s_highlightHash;
		static int s_selectHash;
		static int s_idleHash;
		static int s_closedHash;
		static bool s_hasCalculatedHashes;
		void Awake()
		{
			_calculateHashes();
			// materials[0] is an instance for this renderer, so the shader swap in
			// SignalAvailability affects only this stand.
			m_material = MeshRenderer.materials[0];
			m_animator = GetComponent<Animator>();
		}

		public void SetTeam(int teamNumber)
		{
			// Writes to the shared material, so the team colour reaches every renderer that uses
			// it.
			MeshRenderer.sharedMaterials[0].SetVector("_TeamColour", (Vector4)GameManager.Instance.PlayerDataList.GetColorByIndex(teamNumber, TeamColors.ColorType.Primary));
		}

		public void SignalHighlighted(bool isHighlighted)
		{
			if (isHighlighted)
			{
				m_animator.SetTrigger(s_highlightHash);
			}
			else
			{
				m_animator.SetTrigger(s_idleHash);
			}
		}

		public void SignalSelected(bool isSelected)
		{
			if (isSelected)
			{
				m_animator.SetTrigger(s_selectHash);
			}
			else
			{
				m_animator.SetTrigger(s_idleHash);
			}
		}

		public void SignalAvailability(bool availability)
		{
			if (availability)
			{
				m_material.shader = AvailableShader;
			}
			else
			{
				m_material.shader = UnavailableShader;
			}
		}

		public void SignalClosing()
		{
			m_animator.SetTrigger(s_closedHash);
		}

		private static void _calculateHashes()
		{
			if (s_hasCalculatedHashes) return;
			s_highlightHash = Animator.StringToHash("Highlighted_Idle");
			s_selectHash = Animator.StringToHash("Selected_Idle");
			s_idleHash = Animator.StringToHash("Idle");
			s_closedHash = Animator.StringToHash("Closed");
			s_hasCalculatedHashes = true;
		}
	}
}
