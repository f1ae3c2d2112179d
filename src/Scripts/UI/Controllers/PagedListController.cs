/*
 * Pages a list shown through info controllers. Subclasses supply NumItems and Sort, and AddItem
 * marks the list dirty so the next Update refreshes the page label, the arrow buttons and the
 * current page. The page buttons move the index, clamp it to the page range and redraw.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RALRENOR.UI.Controllers
{
	public class PagedListController : Controller
	{
		public int ItemsPerPage = 20;
		public ScrollbarIncrementer ScrollbarIncrementer;
		public Button PageLeft;
		public Button PageRight;
		public TextMeshProUGUI PageText;

		public GameObject InfoPrefab;

		protected List<InfoController> m_infoControllers = new List<InfoController>();

		protected int m_currentPageIdx = 0;

		protected bool m_dirty;

		public virtual int NumItems
		{
			get { return 0; }
		}

		public int NumPages
		{
			get
			{
				// Ceiling division with a floor of one page: 40 items at 20 per page gives 2, 41
				// gives 3, and 0 gives 1.
				return NumItems == 0 ? 1 : ((NumItems - 1) / ItemsPerPage) + 1;
			}
		}

		public override void Awake()
		{
			base.Awake();
			_updateItemsPerPage();
			if (PageLeft)
			{
				PageLeft.onClick.AddListener(_decrementPage);
			}

			if (PageRight)
			{
				PageRight.onClick.AddListener(_incrementPage);
			}

			m_dirty = true;

			// The scroll step is the info prefab's height, so both ScrollbarIncrementer and
			// InfoPrefab must be assigned by wake.
			ScrollbarIncrementer.ElementHeight = InfoPrefab.GetComponent<RectTransform>().rect.height;
		}

		public override void Update()
		{
			base.Update();

			if (m_dirty)
			{
				m_dirty = false;
				_setPageCount(m_currentPageIdx);
				Sort();
			}
		}

		public virtual void AddItem(object obj)
		{
			m_dirty = true;
		}

		public virtual void RemoveItem(object obj)
		{
		}

		public virtual void Sort()
		{
			_viewPage(m_currentPageIdx);
		}

		protected int _getListCount(int count)
		{
			int idx = (m_currentPageIdx * ItemsPerPage);
			// Count of items on the current page: with 45 items at 20 per page, page 2 starts at
			// 40 and yields 5.
			return idx + ItemsPerPage < count ? ItemsPerPage : count - idx;
		}

		void _incrementPage()
		{
			m_currentPageIdx++;

			_clampPageIdx();
			_viewPage(m_currentPageIdx);
		}

		void _decrementPage()
		{
			m_currentPageIdx--;

			_clampPageIdx();
			_viewPage(m_currentPageIdx);
		}

		void _clampPageIdx()
		{
			// The upper bound is applied first, so an empty list (one page) still ends at index 0.
			if (m_currentPageIdx >= NumPages)
			{
				m_currentPageIdx = NumPages - 1;
			}

			if (m_currentPageIdx < 0)
			{
				m_currentPageIdx = 0;
			}
		}

		protected virtual void _viewPage(int pageIdx)
		{
			if(ScrollbarIncrementer)
			{
				ScrollbarIncrementer.Reset();
			}
			_setPageCount(pageIdx);
		}

		protected void _setPageCount(int pageIdx)
		{
			if (PageText)
			{
				PageText.SetLocTerm("MNU_Page", "0", pageIdx + 1, "1", NumPages);
			}

			if (PageLeft)
			{
				PageLeft.interactable = m_currentPageIdx > 0;
			}

			if (PageRight)
			{
				PageRight.interactable = m_currentPageIdx < NumPages - 1;
			}
		}

		protected virtual void _updateItemsPerPage()
		{
		}
	}
}
