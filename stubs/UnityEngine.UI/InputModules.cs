// Stand-in for Unity's UnityEngine.EventSystems input modules and raycasters: BaseInputModule,
// PointerInputModule, StandaloneInputModule (the desktop mouse from Input: hover enter/exit, down, up and
// click on what the raycasters find under it), BaseRaycaster and the UI's GraphicRaycaster.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        private EventSystem m_EventSystem;
        private BaseEventData m_BaseEventData;

        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null)
                {
                    m_EventSystem = GetComponent<EventSystem>();
                }
                return m_EventSystem;
            }
        }

        public abstract void Process();

        public virtual bool ShouldActivateModule()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        public virtual void DeactivateModule()
        {
        }

        public virtual void ActivateModule()
        {
        }

        public virtual void UpdateModule()
        {
        }

        public virtual bool IsModuleSupported()
        {
            return true;
        }

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            for (int i = 0; i < candidates.Count; ++i)
            {
                if (candidates[i].gameObject != null)
                {
                    return candidates[i];
                }
            }
            return new RaycastResult();
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null)
            {
                m_BaseEventData = new BaseEventData(eventSystem);
            }
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }

        // Sends exit to the objects the pointer left and enter to those it entered (each object up to the root).
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            List<GameObject> newHovered = new List<GameObject>();
            if (newEnterTarget != null)
            {
                Transform t = newEnterTarget.transform;
                while (t != null)
                {
                    newHovered.Add(t.gameObject);
                    t = t.parent;
                }
            }
            for (int i = currentPointerData.hovered.Count - 1; i >= 0; --i)
            {
                GameObject old = currentPointerData.hovered[i];
                if (old == null || !newHovered.Contains(old))
                {
                    currentPointerData.hovered.RemoveAt(i);
                    if (old != null)
                    {
                        ExecuteEvents.Execute(old, currentPointerData, ExecuteEvents.pointerExitHandler);
                    }
                }
            }
            for (int i = newHovered.Count - 1; i >= 0; --i)
            {
                GameObject go = newHovered[i];
                if (!currentPointerData.hovered.Contains(go))
                {
                    currentPointerData.hovered.Add(go);
                    ExecuteEvents.Execute(go, currentPointerData, ExecuteEvents.pointerEnterHandler);
                }
            }
            currentPointerData.pointerEnter = newEnterTarget;
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem);
                data.pointerId = id;
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }

        protected void ClearSelection()
        {
            foreach (PointerEventData data in m_PointerData.Values)
            {
                HandlePointerExitAndEnter(data, null);
            }
            m_PointerData.Clear();
            if (eventSystem != null)
            {
                eventSystem.SetSelectedGameObject(null, GetBaseEventData());
            }
        }

        protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            GameObject selectHandlerGO = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (eventSystem != null && selectHandlerGO != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, pointerEvent);
            }
        }

        public override string ToString()
        {
            // This stub gives only the type name. Unity's PointerInputModule.ToString also lists
            // the data of each tracked pointer.
            return GetType().Name;
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// The button name is only stored and read back. This stub sends no submit events, whereas
        /// Unity's module sends a submit event when this input button is pressed.
        /// </summary>
        [SerializeField]
        private string m_SubmitButton = "Submit";

        private Vector2 m_LastMousePosition;
        private bool m_MouseSeen;
        public string submitButton { get { return m_SubmitButton; } set { m_SubmitButton = value; } }

        public override void ActivateModule()
        {
            base.ActivateModule();
            if (eventSystem == null)
            {
                return;
            }
            GameObject toSelect = eventSystem.currentSelectedGameObject;
            if (toSelect == null)
            {
                toSelect = eventSystem.firstSelectedGameObject;
            }
            if (toSelect != null && toSelect != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
            }
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            ClearSelection();
        }

        // The desktop mouse: the pointer is only looked at once it has moved or a button changed, so that a
        // run without mouse input does not hover the bottom-left corner of the screen.
        public override void Process()
        {
            if (eventSystem == null)
            {
                return;
            }
            Vector3 mouse3 = Input.mousePosition;
            Vector2 mouse = new Vector2(mouse3.x, mouse3.y);
            // Only mouse button 0 is read. No drag, drop, scroll, move, submit, cancel or
            // update-selected events are sent. Unity's module also handles the right and middle
            // buttons, touches, dragging, the scroll wheel and the navigation axes and buttons.
            bool pressed = Input.GetMouseButtonDown(0);
            bool released = Input.GetMouseButtonUp(0);
            bool moved = mouse.x != m_LastMousePosition.x || mouse.y != m_LastMousePosition.y;
            if (!m_MouseSeen && !moved && !pressed && !released)
            {
                return;
            }
            m_MouseSeen = true;

            PointerEventData data;
            GetPointerData(kMouseLeftId, out data, true);
            data.Reset();
            data.delta = new Vector2(mouse.x - m_LastMousePosition.x, mouse.y - m_LastMousePosition.y);
            data.position = mouse;
            data.button = PointerEventData.InputButton.Left;
            m_LastMousePosition = mouse;

            eventSystem.RaycastAll(data, m_RaycastResultCache);
            RaycastResult raycast = FindFirstRaycast(m_RaycastResultCache);
            data.pointerCurrentRaycast = raycast;
            m_RaycastResultCache.Clear();
            GameObject currentOverGo = raycast.gameObject;

            if (pressed)
            {
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;
                DeselectIfSelectionChanged(currentOverGo, data);

                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.pointerDownHandler);
                if (newPressed == null)
                {
                    newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                }
                float time = Time.unscaledTime;
                if (newPressed == data.lastPress && time - data.clickTime < 0.3f)
                {
                    data.clickCount = data.clickCount + 1;
                }
                else
                {
                    data.clickCount = 1;
                }
                data.clickTime = time;
                data.pointerPress = newPressed;
                data.rawPointerPress = currentOverGo;
            }

            if (released)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                GameObject pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                if (data.pointerPress != null && data.pointerPress == pointerUpHandler && data.eligibleForClick)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                }
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }

            if (currentOverGo != data.pointerEnter)
            {
                HandlePointerExitAndEnter(data, currentOverGo);
            }
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        private static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        internal static List<BaseRaycaster> ActiveRaycasters
        {
            get { return s_Raycasters; }
        }

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        public abstract Camera eventCamera { get; }

        public virtual int sortOrderPriority
        {
            get { return int.MinValue; }
        }

        public virtual int renderOrderPriority
        {
            get { return int.MinValue; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Raycasters.Contains(this))
            {
                s_Raycasters.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }

        public override string ToString()
        {
            return "Name: " + gameObject + "\neventCamera: " + eventCamera + "\nsortOrderPriority: " + sortOrderPriority +
                "\nrenderOrderPriority: " + renderOrderPriority;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        [SerializeField]
        private bool m_IgnoreReversedGraphics = true;

        private Canvas m_Canvas;

        private Canvas canvas
        {
            get
            {
                if (m_Canvas == null)
                {
                    m_Canvas = GetComponent<Canvas>();
                }
                return m_Canvas;
            }
        }

        public override int sortOrderPriority
        {
            get
            {
                Canvas c = canvas;
                if (c != null && c.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return c.sortingOrder;
                }
                return base.sortOrderPriority;
            }
        }

        public override int renderOrderPriority
        {
            get
            {
                Canvas c = canvas;
                if (c != null && c.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return c.rootCanvas.renderOrder;
                }
                return base.renderOrderPriority;
            }
        }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ||
                    (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
                {
                    return null;
                }
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        // The graphics of this canvas under the screen point, topmost (drawn last) first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || eventData == null || resultAppendList == null)
            {
                return;
            }
            // In this stub the root canvas's rect tracks the screen only when
            // ApplyScreenSpaceLayout runs, as it does here before each raycast. In Unity the
            // engine keeps root screen-space canvases sized on its own.
            c.rootCanvas.ApplyScreenSpaceLayout();
            Camera cam = eventCamera;
            Vector2 screenPosition = eventData.position;
            Graphic[] graphics = c.GetComponentsInChildren<Graphic>();
            List<RaycastResult> hits = new List<RaycastResult>();
            for (int i = 0; i < graphics.Length; ++i)
            {
                Graphic graphic = graphics[i];
                if (graphic == null || !graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.canvasRenderer.cull)
                {
                    continue;
                }
                RectTransform rt = graphic.rectTransform;
                if (rt == null || !CanvasGroup.AllowsRaycasts(graphic.transform))
                {
                    continue;
                }
                if (!RectTransformUtility.RectangleContainsScreenPoint(rt, screenPosition, cam))
                {
                    continue;
                }
                if (!graphic.Raycast(screenPosition, cam))
                {
                    continue;
                }
                Vector3 graphicForward = graphic.transform.rotation * Vector3.forward;
                Vector3 cameraForward = cam == null ? Vector3.forward : cam.transform.rotation * Vector3.forward;
                if (m_IgnoreReversedGraphics && Vector3.Dot(cameraForward, graphicForward) <= 0f)
                {
                    continue;
                }
                float distance = 0f;
                Vector3 worldPosition = graphic.transform.position;
                if (cam != null)
                {
                    Vector3 worldPoint;
                    if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, screenPosition, cam, out worldPoint))
                    {
                        worldPosition = worldPoint;
                    }
                    distance = Vector3.Dot(cameraForward, worldPosition - cam.transform.position);
                    if (distance < 0f)
                    {
                        continue;
                    }
                }
                RaycastResult result = new RaycastResult();
                result.gameObject = graphic.gameObject;
                result.module = this;
                result.distance = distance;
                result.screenPosition = screenPosition;
                // Depth is the graphic's index in GetComponentsInChildren order, so the sort above
                // treats later children in the hierarchy as drawn on top. Unity takes depth from
                // the canvas renderer's draw order. It also drops hits behind the 2D or 3D physics
                // objects named by blockingObjects, which this stub does not read.
                result.depth = i;
                result.sortingLayer = c.sortingLayerID;
                result.sortingOrder = c.sortingOrder;
                result.worldPosition = worldPosition;
                result.worldNormal = -graphicForward;
                hits.Add(result);
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            for (int i = 0; i < hits.Count; ++i)
            {
                RaycastResult result = hits[i];
                result.index = resultAppendList.Count;
                resultAppendList.Add(result);
            }
        }
    }
}
