/*
 * Pulses a minimap marker's scale and color while flashing is on. SetFlashing saves the resting
 * scale and color when flashing starts from idle, sets a loop speed from health, and restores the
 * saved values when flashing stops. Update advances a time counter by speed and samples ScaleCurve
 * at its fractional part, so each cycle lasts one unit. OnDisable stops flashing, which restores a
 * pooled marker before it is reused.
 */
using UnityEngine;

namespace RALRENOR.UI
{
	public partial class MinimapMarkerFlash : MonoBehaviour
	{
		public float ScaleModifierMax = 1f;
		public float ScaleModifierMin = 1f;
		public AnimationCurve ScaleCurve;

		public float FlashModifierMax = 1f;
		public float FlashModifierMin = 1f;
		public AnimationCurve FlashCurve;
		[Range(0f, 1f)]
		public float FlashColorAmount = 1f;

		private bool m_flashing = false;

		private float m_flashSpeed = 0f;

		private Vector3 m_trueScale = Vector3.zero;

		private float m_timeElapsed = 0f;

		private UnityEngine.UI.Image m_image;

		private void Start()
		{
			m_trueScale = transform.localScale;
			m_trueColor = GetComponent<UnityEngine.UI.Image>().color;
		}

		private void Awake()
		{
			m_image = GetComponent<UnityEngine.UI.Image>();
		}

		private void Update()
		{
			m_timeElapsed += Time.deltaTime * m_flashSpeed;

			if (m_flashing)
			{
				float timePoint = ScaleCurve.Evaluate(m_timeElapsed - Mathf.Floor(m_timeElapsed));
				transform.localScale = m_trueScale * (ScaleModifierMin + (ScaleModifierMax - ScaleModifierMin) * timePoint);

				m_image.color = Color.Lerp(m_trueColor, FlashColor, timePoint * FlashColorAmount);
			}
		}

		private void OnDisable()
		{
			SetFlashing(false, 1f);
		}

		public void SetFlashing(bool flashing, float healthPercent)
		{
			if (m_flashing == false)
			{
				m_trueScale = transform.localScale;
				m_trueColor = m_image.color;
			}

			m_flashing = flashing;
			if (flashing == true)
			{
				// Example: healthPercent 0.25 evaluates FlashCurve at 0.75; with Min 1, Max 3 and
				// a curve value of 0.5, the speed is 2 cycles per second.
				m_flashSpeed = FlashModifierMin + FlashCurve.Evaluate(1f - healthPercent) * (FlashModifierMax - FlashModifierMin);
			}
			else
			{
				transform.localScale = m_trueScale;
				m_image.color = m_trueColor;
			}
		}
	}
}
