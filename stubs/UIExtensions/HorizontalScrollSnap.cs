// Stand-in for Unity UI Extensions' HorizontalScrollSnap (UnityEngine.UI.Extensions): the children of the
// ScrollRect's content are pages laid out side by side, one page wide each; NextScreen/PreviousScreen/
// GoToScreen move the content to a page over a short transition, and OnSelectionChangeEndEvent fires with
// the page number when it has settled. Pages are added and removed as children of the content.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Unlike the library's class, which derives from ScrollSnapBase and also handles dragging and
    /// swiping, pagination and previous/next buttons, this stub changes page only through its own
    /// methods.
    /// </summary>
    public class HorizontalScrollSnap : MonoBehaviour
    {
        [Serializable]
        public class SelectionChangeStartEvent : UnityEvent
        {
        }

        [Serializable]
        public class SelectionPageChangedEvent : UnityEvent<int>
        {
        }

        [Serializable]
        public class SelectionChangeEndEvent : UnityEvent<int>
        {
        }

        public int StartingScreen = 0;
        public float PageStep = 1f;
        public float transitionSpeed = 7.5f;
        public bool JumpOnEnable = true;

        [SerializeField]
        private SelectionChangeStartEvent m_OnSelectionChangeStartEvent = new SelectionChangeStartEvent();
        [SerializeField]
        private SelectionPageChangedEvent m_OnSelectionPageChangedEvent = new SelectionPageChangedEvent();
        [SerializeField]
        private SelectionChangeEndEvent m_OnSelectionChangeEndEvent = new SelectionChangeEndEvent();

        // True while the content moves toward the target page; _settled once it is there.
        public bool _lerp;
        public bool _settled = true;

        private int m_CurrentPage;
        private float m_LerpFrom;
        private float m_LerpProgress;
        private ScrollRect m_ScrollRect;
        private bool m_Started;

        public SelectionChangeEndEvent OnSelectionChangeEndEvent
        {
            get { return m_OnSelectionChangeEndEvent; }
            set { m_OnSelectionChangeEndEvent = value; }
        }

        private Transform ScreensContainer
        {
            get
            {
                if (m_ScrollRect == null)
                {
                    m_ScrollRect = GetComponent<ScrollRect>();
                }
                if (m_ScrollRect != null && m_ScrollRect.content != null)
                {
                    return m_ScrollRect.content;
                }
                return transform; // no ScrollRect content: the pages are the snap's own children
            }
        }

        private float PageWidth
        {
            get
            {
                RectTransform viewport = null;
                if (m_ScrollRect != null && m_ScrollRect.viewport != null)
                {
                    viewport = m_ScrollRect.viewport;
                }
                if (viewport == null)
                {
                    viewport = transform as RectTransform;
                }
                float width = viewport == null ? 0f : viewport.rect.width;
                return (width > 0f ? width : 1f) * PageStep;
            }
        }

        public int GetScreenCount()
        {
            return ScreensContainer.childCount;
        }

        private void Start()
        {
            m_Started = true;
            int count = GetScreenCount();
            m_CurrentPage = count == 0 ? 0 : Mathf.Clamp(StartingScreen, 0, count - 1);
            UpdateLayout();
            SetContentToPage(m_CurrentPage);
        }

        private void OnEnable()
        {
            if (m_Started && JumpOnEnable && !_lerp)
            {
                SetContentToPage(m_CurrentPage);
            }
        }

        private void Update()
        {
            if (!_lerp)
            {
                return;
            }
            float dt = Time.unscaledDeltaTime;
            // Progress rises linearly, by 3.75 per second at transitionSpeed 7.5, so every move
            // lasts about 0.27 s whatever its distance, and a frame with no elapsed time ends it
            // at once; the library instead eases the content toward the target each frame until it
            // is close.
            m_LerpProgress = dt <= 0f ? 1f : Mathf.Min(1f, m_LerpProgress + dt * transitionSpeed * 0.5f);
            float target = -m_CurrentPage * PageWidth;
            SetContentX(Mathf.Lerp(m_LerpFrom, target, m_LerpProgress));
            if (m_LerpProgress >= 1f)
            {
                _lerp = false;
                _settled = true;
                m_OnSelectionChangeEndEvent.Invoke(m_CurrentPage);
            }
        }

        public void NextScreen()
        {
            if (m_CurrentPage < GetScreenCount() - 1)
            {
                GoToScreen(m_CurrentPage + 1);
            }
        }

        public void PreviousScreen()
        {
            if (m_CurrentPage > 0)
            {
                GoToScreen(m_CurrentPage - 1);
            }
        }

        public void GoToScreen(int screenIndex)
        {
            int count = GetScreenCount();
            if (screenIndex < 0 || screenIndex >= count)
            {
                return;
            }
            m_OnSelectionChangeStartEvent.Invoke();
            m_CurrentPage = screenIndex;
            m_OnSelectionPageChangedEvent.Invoke(m_CurrentPage);
            m_LerpFrom = GetContentX();
            m_LerpProgress = 0f;
            _lerp = true;
            _settled = false;
        }

        public void AddChild(GameObject goToAdd)
        {
            AddChild(goToAdd, false);
        }

        public void AddChild(GameObject goToAdd, bool worldPositionStays)
        {
            if (goToAdd == null)
            {
                return;
            }
            goToAdd.transform.SetParent(ScreensContainer, worldPositionStays);
            UpdateLayout();
            if (!_lerp)
            {
                SetContentToPage(m_CurrentPage);
            }
        }

        public void RemoveChild(int index, out GameObject childRemoved)
        {
            childRemoved = null;
            Transform container = ScreensContainer;
            if (index < 0 || index >= container.childCount)
            {
                return;
            }
            Transform child = container.GetChild(index);
            childRemoved = child.gameObject;
            child.SetParent(null);
            int count = container.childCount;
            if (m_CurrentPage > index || m_CurrentPage >= count)
            {
                m_CurrentPage = Mathf.Max(0, m_CurrentPage - 1);
            }
            UpdateLayout();
            if (!_lerp)
            {
                SetContentToPage(m_CurrentPage);
            }
        }

        public void RemoveAllChildren(out GameObject[] childrenRemoved)
        {
            Transform container = ScreensContainer;
            int count = container.childCount;
            childrenRemoved = new GameObject[count];
            for (int i = count - 1; i >= 0; --i)
            {
                Transform child = container.GetChild(i);
                childrenRemoved[i] = child.gameObject;
                child.SetParent(null);
            }
            m_CurrentPage = 0;
            _lerp = false;
            _settled = true;
            UpdateLayout();
            SetContentToPage(0);
        }

        // Lays the pages out side by side, each one page wide, and sizes the content to hold them.
        public void UpdateLayout()
        {
            Transform container = ScreensContainer;
            float width = PageWidth;
            int count = container.childCount;
            for (int i = 0; i < count; ++i)
            {
                RectTransform page = container.GetChild(i) as RectTransform;
                if (page == null)
                {
                    continue;
                }
                page.anchoredPosition = new Vector2(i * width, 0f);
            }
            RectTransform content = container as RectTransform;
            if (content != null && container != transform)
            {
                content.sizeDelta = new Vector2(count * width, content.sizeDelta.y);
            }
        }

        private void SetContentToPage(int page)
        {
            SetContentX(-page * PageWidth);
        }

        private float GetContentX()
        {
            RectTransform content = ScreensContainer as RectTransform;
            if (content == null || content == transform)
            {
                return 0f;
            }
            return content.anchoredPosition.x;
        }

        private void SetContentX(float x)
        {
            RectTransform content = ScreensContainer as RectTransform;
            if (content == null || content == transform)
            {
                return;
            }
            content.anchoredPosition = new Vector2(x, content.anchoredPosition.y);
        }
    }
}
