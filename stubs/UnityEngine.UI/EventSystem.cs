// Stand-in for Unity's UnityEngine.EventSystems core: UIBehaviour, EventSystem, the event data classes and
// RaycastResult. The EventSystem keeps the selection and runs its input module each frame; the driver
// method EventSystem.SimulateClick(name[, n]) (not Unity API) lets the start click a named button or toggle.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left = 0,
        Up = 1,
        Right = 2,
        Down = 3,
        None = 4
    }

    public abstract partial class UIBehaviour
    {

        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual void Reset()
        {
            m_Used = false;
        }
    }

    public partial class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            // When the data has no event system, this stub's getter gives null and its setter does
            // nothing; Unity's BaseEventData reads from and forwards to its event system without
            // such a check.
            get { return m_EventSystem == null ? null : m_EventSystem.currentSelectedGameObject; }
            set
            {
                if (m_EventSystem != null)
                {
                    m_EventSystem.SetSelectedGameObject(value, this);
                }
            }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
            moveVector = Vector2.zero;
            moveDir = MoveDirection.None;
        }

        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public partial class PointerEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public List<GameObject> hovered = new List<GameObject>();

        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
            eligibleForClick = false;
            pointerId = -1;
            position = Vector2.zero;
            delta = Vector2.zero;
            pressPosition = Vector2.zero;
            clickTime = 0f;
            clickCount = 0;
            scrollDelta = Vector2.zero;
            useDragThreshold = true;
            dragging = false;
            button = InputButton.Left;
        }

        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }

        private GameObject m_PointerPress;

        public GameObject pointerPress
        {
            get { return m_PointerPress; }
            set
            {
                if (m_PointerPress == value)
                {
                    return;
                }
                lastPress = m_PointerPress;
                m_PointerPress = value;
            }
        }

        public override string ToString()
        {
            return "<b>Position</b>: " + position + "\n<b>button</b>: " + button + "\n<b>pointerEnter</b>: " + pointerEnter +
                "\n<b>pointerPress</b>: " + pointerPress + "\n<b>eligibleForClick</b>: " + eligibleForClick;
        }
    }

    public struct RaycastResult
    {
        private GameObject m_GameObject;

        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }

        public bool isValid
        {
            get { return module != null && gameObject != null; }
        }

        public void Clear()
        {
            gameObject = null;
            module = null;
            distance = 0f;
            index = 0f;
            depth = 0;
            sortingLayer = 0;
            sortingOrder = 0;
            worldNormal = Vector3.up;
            worldPosition = Vector3.zero;
            screenPosition = Vector2.zero;
        }

        public override string ToString()
        {
            if (!isValid)
            {
                return string.Empty;
            }
            return "Name: " + gameObject + "\nmodule: " + module + "\ndistance: " + distance + "\ndepth: " + depth +
                "\nsortingOrder: " + sortingOrder;
        }
    }

    public partial class EventSystem
    {
        // The enabled event systems, the most recently enabled first; current is the first.
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField]
        private GameObject m_FirstSelected;

        private GameObject m_CurrentSelected;
        private GameObject m_LastSelected;
        private BaseInputModule m_CurrentInputModule;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;


        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
            // A system that is not in the list is silently ignored here, whereas Unity logs an
            // error for an unknown EventSystem; index 0 is already current and is left in place.
            set
            {
                int index = s_EventSystems.IndexOf(value);
                if (index > 0)
                {
                    s_EventSystems.RemoveAt(index);
                    s_EventSystems.Insert(0, value);
                }
            }
        }

        public GameObject firstSelectedGameObject
        {
            get { return m_FirstSelected; }
            set { m_FirstSelected = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null)
                {
                    m_DummyData = new BaseEventData(this);
                }
                return m_DummyData;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                if (m_CurrentSelected != null)
                {
                    m_LastSelected = m_CurrentSelected;
                }
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<BaseRaycaster> raycasters = BaseRaycaster.ActiveRaycasters;
            for (int i = 0; i < raycasters.Count; ++i)
            {
                BaseRaycaster raycaster = raycasters[i];
                if (raycaster == null || !raycaster.IsActive())
                {
                    continue;
                }
                raycaster.Raycast(eventData, raycastResults);
            }
            raycastResults.Sort(CompareResults);
        }

        // Nearest first: higher sorting order, then greater depth (drawn later), then smaller distance.
        private static int CompareResults(RaycastResult lhs, RaycastResult rhs)
        {
            // Unity's comparer first ranks results from different modules by their event cameras'
            // depth, when both cameras exist; this stub skips camera depth, and below it compares
            // sortingLayer by raw ID rather than by the layer's sort value as Unity does.
            if (lhs.module != rhs.module && lhs.module != null && rhs.module != null)
            {
                if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                {
                    return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
                }
                if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
                {
                    return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
                }
            }
            if (lhs.sortingLayer != rhs.sortingLayer)
            {
                return rhs.sortingLayer.CompareTo(lhs.sortingLayer);
            }
            if (lhs.sortingOrder != rhs.sortingOrder)
            {
                return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            }
            if (lhs.depth != rhs.depth && lhs.module != null && lhs.module == rhs.module)
            {
                return rhs.depth.CompareTo(lhs.depth);
            }
            if (lhs.distance != rhs.distance)
            {
                return lhs.distance.CompareTo(rhs.distance);
            }
            return lhs.index.CompareTo(rhs.index);
        }

        public void UpdateModules()
        {
            BaseInputModule[] modules = GetComponents<BaseInputModule>();
            BaseInputModule chosen = null;
            for (int i = 0; i < modules.Length; ++i)
            {
                if (modules[i].IsActive() && modules[i].IsModuleSupported() && modules[i].ShouldActivateModule())
                {
                    chosen = modules[i];
                    break;
                }
            }
            // In Unity a module that stops asking to activate stays current, and when there is
            // none the first supported module is taken; here, when no module qualifies, chosen is
            // null and the current module is deactivated.
            ChangeEventModule(chosen);
        }

        private void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module)
            {
                return;
            }
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
            }
            if (module != null)
            {
                module.ActivateModule();
            }
            m_CurrentInputModule = module;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Remove(this);
            // Unity appends a newly enabled system, so the first one enabled stays current; this
            // stub inserts at the front, so the most recently enabled system becomes current.
            s_EventSystems.Insert(0, this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_CurrentSelected == null && m_FirstSelected != null)
            {
                SetSelectedGameObject(m_FirstSelected);
            }
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            BaseInputModule[] modules = GetComponents<BaseInputModule>();
            for (int i = 0; i < modules.Length; ++i)
            {
                if (modules[i].IsActive())
                {
                    modules[i].UpdateModule();
                }
            }
            UpdateModules();
            if (m_CurrentInputModule != null)
            {
                // Process runs here even on the frame the module changed, which Unity skips.
                m_CurrentInputModule.Process();
            }
        }

        public override string ToString()
        {
            return "<b>Selected:</b>" + m_CurrentSelected;
        }

        // Driver for the start (not Unity API): a pointer click on the active, interactable Selectable whose
        // GameObject has this name (the most recently enabled one if several; with n > 0 the n-th of them, from 1, in
        // hierarchy order). Returns whether one was found.
        public static bool SimulateClick(string gameObjectName, int n = 0)
        {
            UnityEngine.UI.Selectable target = UnityEngine.UI.Selectable.FindForClick(gameObjectName, n);
            if (target == null)
            {
                return false;
            }
            PointerEventData eventData = new PointerEventData(current);
            eventData.button = PointerEventData.InputButton.Left;
            eventData.pointerId = PointerInputModule.kMouseLeftId;
            eventData.clickCount = 1;
            eventData.clickTime = Time.unscaledTime;
            eventData.eligibleForClick = true;
            eventData.pointerPress = target.gameObject;
            eventData.rawPointerPress = target.gameObject;
            eventData.pointerEnter = target.gameObject;
            // Only the click handler runs: no enter, down, up or selection events are sent and no
            // input module takes part, so handlers that react to a press or to selection see
            // nothing from this call.
            ExecuteEvents.Execute(target.gameObject, eventData, ExecuteEvents.pointerClickHandler);
            return true;
        }
    }
}
