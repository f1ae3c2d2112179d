/*
 * Drives a scrollbar from increment and decrement buttons with eased movement. Increment and
 * Decrement move a target by StepHeight within 0 to 1 and turn easing on. Update moves
 * Scrollbar.value toward the target and snaps within 0.01; while idle it copies the bar's value
 * into the target, so a user drag becomes the next starting point. Button interactivity is
 * refreshed every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RALRENOR
{
	public class ScrollbarIncrementer : MonoBehaviour
	{
		private const float BASELINE_HEIGHT = 2000f;
		public ScrollRect ScrollRect;
		public Scrollbar Scrollbar;
		public Button IncrementButton;
		public Button DecrementButton;
		public float Step = 0.1f;
		public float ScrollSpeed = 0.2f;
		public float MaxScrollDistance = 3f;
		public float MinScrollDistance = 0.3f;
		public float StepHeight;
		public int NumElementsToStep = 1;
		public int CurrentNumElements;
		public float ElementHeight;

		private float m_targetPos;
		private bool m_lerping;

		public void Awake()
		{
			m_targetPos = Scrollbar.value;
			_updateInteractable();
		}

		public void Reset()
		{
			Scrollbar.value = m_targetPos = 1.0f;
			_updateInteractable();
		}

		public void Increment()
		{
			m_targetPos = Mathf.Clamp(m_targetPos + _step(), 0f, 1f);
		}

		public void Decrement()
		{
			m_targetPos = Mathf.Clamp(m_targetPos - _step(), 0f, 1f);
		}

		/// <summary>
		/// Besides returning StepHeight, turns easing on, so both buttons start the Update
		/// animation through this call.
		/// </summary>
		private float _step()
		{
			m_lerping = true;
			return StepHeight;
		}

		public void Update()
		{
			if (m_lerping)
			{
				// Closes a ScrollSpeed fraction of the remaining gap each frame; for example, at
				// 0.2 a gap of 0.5 shrinks to 0.4 after one frame.
				Scrollbar.value = Mathf.Lerp(Scrollbar.value, m_targetPos, ScrollSpeed);
			}
			else
			{
				m_targetPos = Scrollbar.value;
			}

			if (Mathf.Abs(m_targetPos - Scrollbar.value) < 0.01f)
			{
				if (m_lerping)
				{
					Scrollbar.value = m_targetPos;
				}
				m_lerping = false;
			}

			_updateInteractable();
		}

		public void SetupStep()
		{
			RectTransform rect = GetComponent<RectTransform>();
			float numElementsToShow = rect.rect.height / ElementHeight;
			// The step is the fraction of the scrollable range covered by NumElementsToStep rows.
			// For example, a 400-high rect with ElementHeight 100 shows 4 rows, so 10 elements and
			// a step of 1 row give 1/(10-4) ≈ 0.167. Run this after CurrentNumElements and
			// ElementHeight are set.
			StepHeight = NumElementsToStep / (CurrentNumElements - numElementsToShow);
		}

		private void _updateInteractable()
		{
			// A non-positive content height disables both buttons. Otherwise a button turns off
			// only when the target sits exactly at its end: 1 for increment, 0 for decrement. The
			// property is written only when the value changes.
			bool enoughElements = ScrollRect.content.sizeDelta.y > 0;
			if (((m_targetPos != 1f) & enoughElements) != IncrementButton.interactable)
			{
				IncrementButton.interactable = ((m_targetPos != 1f) & enoughElements);
			}
			if (((m_targetPos != 0f) & enoughElements) != DecrementButton.interactable)
			{
				DecrementButton.interactable = ((m_targetPos != 0f) & enoughElements);
			}
		}
	}
}
