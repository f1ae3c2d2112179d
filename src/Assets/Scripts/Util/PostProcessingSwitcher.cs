/*
 * Each frame, sets bloom intensity and threshold on this object's AmplifyBloom effect, and does
 * nothing while there is no local player. Outside the realm state it uses the fixed in-game
 * values. In the realm it blends the realm and scroll settings by how far the view turns away from
 * the paper scroll.
 */
using UnityEngine;

using RALRENOR.UI;

namespace RALRENOR
{
	public class PostProcessingSwitcher : MonoBehaviour
	{
		public CustomPostProcessData RealmPostProcessingData;
		public CustomPostProcessData RealmScrollPostProcessingData;
		public float ScrollStartAngle;
		public float ScrollEndAngle;
		public CustomPostProcessData IngamePostProcessingData;

		private AmplifyBloom.AmplifyBloomEffect m_amplifyBloom;
		private AmplifyColorEffect m_amplifyColor;

		private Vector3 m_pos;
		private Vector3 m_view;

		public void Awake()
		{
			m_amplifyBloom = GetComponent<AmplifyBloom.AmplifyBloomEffect>();
			m_amplifyColor = GetComponent<AmplifyColorEffect>();
		}

		public void Update()
		{
			if (Player.LocalPlayer == null)
				return;

			m_pos = transform.position;
			m_view = transform.forward;

			if (Player.LocalPlayer.State == Player.PlayerState.InRealm)
			{
				var scrollDistance = MainUI.Instance.PaperScroll.transform.position - m_pos;
				// Takes the angle between the view and the direction to the scroll, subtracts
				// ScrollStartAngle with a floor of 0, scales by End/Start, caps at 180 and divides
				// by 180. For example, Start 10, End 30 and an angle of 40 give 30*3 = 90, so the
				// ratio is 0.5. Any angle up to Start gives 0, which means the scroll settings
				// alone.
				float scrollRatio = Mathf.Min(Mathf.Max(Vector3.Angle(m_view, scrollDistance) - ScrollStartAngle, 0f)*(ScrollEndAngle/ScrollStartAngle), 180)/180;
				m_amplifyBloom.OverallIntensity = RealmPostProcessingData.Intensity*scrollRatio + RealmScrollPostProcessingData.Intensity*(1 - scrollRatio);
				m_amplifyBloom.OverallThreshold = RealmPostProcessingData.Threshold*scrollRatio + RealmScrollPostProcessingData.Threshold*(1 - scrollRatio);
			}
			else
			{
				m_amplifyBloom.OverallIntensity = IngamePostProcessingData.Intensity;
				m_amplifyBloom.OverallThreshold = IngamePostProcessingData.Threshold;
			}
		}
	}
}
