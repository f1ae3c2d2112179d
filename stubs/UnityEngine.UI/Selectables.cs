// Stand-in for Unity's UI controls (UnityEngine.UI): Selectable with Navigation/ColorBlock/SpriteState,
// Button, Toggle, ToggleGroup, Slider, Scrollbar and ScrollRect. Values set are kept and read back and the
// controls' UnityEvents fire as in Unity: a click or submit on an interactable Button invokes onClick, a
// Toggle flips and fires onValueChanged (its ToggleGroup keeps one on), a Slider clamps and fires.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField]
        private Mode m_Mode;
        [SerializeField]
        private bool m_WrapAround;
        [SerializeField]
        private Selectable m_SelectOnUp;
        [SerializeField]
        private Selectable m_SelectOnDown;
        [SerializeField]
        private Selectable m_SelectOnLeft;
        [SerializeField]
        private Selectable m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public bool wrapAround { get { return m_WrapAround; } set { m_WrapAround = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }

        public static Navigation defaultNavigation
        {
            get
            {
                Navigation nav = new Navigation();
                nav.m_Mode = Mode.Automatic;
                return nav;
            }
        }

        public bool Equals(Navigation other)
        {
            return mode == other.mode && wrapAround == other.wrapAround && selectOnUp == other.selectOnUp &&
                selectOnDown == other.selectOnDown && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
        }
    }

    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField]
        private Color m_NormalColor;
        [SerializeField]
        private Color m_HighlightedColor;
        [SerializeField]
        private Color m_PressedColor;
        [SerializeField]
        private Color m_SelectedColor;
        [SerializeField]
        private Color m_DisabledColor;
        [SerializeField]
        private float m_ColorMultiplier;
        [SerializeField]
        private float m_FadeDuration;

        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }
        public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }
        public Color selectedColor { get { return m_SelectedColor; } set { m_SelectedColor = value; } }
        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
        public float colorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }
        public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock block = new ColorBlock();
                block.m_NormalColor = new Color(1f, 1f, 1f, 1f);
                block.m_HighlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                block.m_PressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f);
                block.m_SelectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                block.m_DisabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f);
                block.m_ColorMultiplier = 1f;
                block.m_FadeDuration = 0.1f;
                return block;
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor &&
                pressedColor == other.pressedColor && selectedColor == other.selectedColor &&
                disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier &&
                fadeDuration == other.fadeDuration;
        }
    }

    [Serializable]
    public struct SpriteState : IEquatable<SpriteState>
    {
        [SerializeField]
        private Sprite m_HighlightedSprite;
        [SerializeField]
        private Sprite m_PressedSprite;
        [SerializeField]
        private Sprite m_SelectedSprite;
        [SerializeField]
        private Sprite m_DisabledSprite;

        public Sprite highlightedSprite { get { return m_HighlightedSprite; } set { m_HighlightedSprite = value; } }
        public Sprite pressedSprite { get { return m_PressedSprite; } set { m_PressedSprite = value; } }
        public Sprite selectedSprite { get { return m_SelectedSprite; } set { m_SelectedSprite = value; } }
        public Sprite disabledSprite { get { return m_DisabledSprite; } set { m_DisabledSprite = value; } }

        public bool Equals(SpriteState other)
        {
            return highlightedSprite == other.highlightedSprite && pressedSprite == other.pressedSprite &&
                selectedSprite == other.selectedSprite && disabledSprite == other.disabledSprite;
        }
    }

    [Serializable]
    public class AnimationTriggers
    {
        [SerializeField]
        private string m_NormalTrigger = "Normal";
        [SerializeField]
        private string m_HighlightedTrigger = "Highlighted";
        [SerializeField]
        private string m_PressedTrigger = "Pressed";
        [SerializeField]
        private string m_SelectedTrigger = "Selected";
        [SerializeField]
        private string m_DisabledTrigger = "Disabled";

        public string normalTrigger { get { return m_NormalTrigger; } set { m_NormalTrigger = value; } }
        public string highlightedTrigger { get { return m_HighlightedTrigger; } set { m_HighlightedTrigger = value; } }
        public string pressedTrigger { get { return m_PressedTrigger; } set { m_PressedTrigger = value; } }
        public string selectedTrigger { get { return m_SelectedTrigger; } set { m_SelectedTrigger = value; } }
        public string disabledTrigger { get { return m_DisabledTrigger; } set { m_DisabledTrigger = value; } }
    }

    public partial class Selectable : IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        protected enum SelectionState
        {
            Normal = 0,
            Highlighted = 1,
            Pressed = 2,
            Selected = 3,
            Disabled = 4
        }

        // The enabled selectables, with the order in which each was last enabled.
        private static readonly List<Selectable> s_Selectables = new List<Selectable>();
        private static long s_EnableCounter;

        [SerializeField]
        private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;
        [SerializeField]
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField]
        private SpriteState m_SpriteState;
        [SerializeField]
        private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        [SerializeField]
        private bool m_Interactable = true;
        [SerializeField]
        private Graphic m_TargetGraphic;

        private long m_EnableOrder;
        private bool m_IsPointerInside;
        private bool m_IsPointerDown;
        private bool m_HasSelection;

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set
            {
                m_TargetGraphic = value;
                OnSetProperty();
            }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                OnSetProperty();
            }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        public Animator animator
        {
            get { return GetComponent<Animator>(); }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }
                if (m_IsPointerDown)
                {
                    return SelectionState.Pressed;
                }
                if (m_HasSelection)
                {
                    return SelectionState.Selected;
                }
                if (m_IsPointerInside)
                {
                    return SelectionState.Highlighted;
                }
                return SelectionState.Normal;
            }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.AllowsInteraction(transform);
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Selectables.Remove(this);
            s_Selectables.Add(this);
            m_EnableOrder = ++s_EnableCounter;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                m_HasSelection = true;
            }
            m_IsPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            InstantClearState();
            base.OnDisable();
        }

        protected virtual void InstantClearState()
        {
            m_IsPointerInside = false;
            m_IsPointerDown = false;
            m_HasSelection = false;
            DoStateTransition(SelectionState.Normal, true);
        }

        private void OnSetProperty()
        {
            DoStateTransition(currentSelectionState, true);
        }

        // Colour tint and sprite swap take effect at once; animation triggers go to the Animator.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            switch (m_Transition)
            {
                case Transition.ColorTint:
                {
                    if (m_TargetGraphic == null)
                    {
                        break;
                    }
                    Color tint;
                    switch (state)
                    {
                        case SelectionState.Highlighted: tint = m_Colors.highlightedColor; break;
                        case SelectionState.Pressed: tint = m_Colors.pressedColor; break;
                        case SelectionState.Selected: tint = m_Colors.selectedColor; break;
                        case SelectionState.Disabled: tint = m_Colors.disabledColor; break;
                        default: tint = m_Colors.normalColor; break;
                    }
                    // The fade time is always 0 here, even when instant is false. Unity's
                    // Selectable fades over colors.fadeDuration for non-instant transitions.
                    m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, 0f, true, true);
                    break;
                }
                case Transition.SpriteSwap:
                {
                    Image img = image;
                    if (img == null)
                    {
                        break;
                    }
                    Sprite swap;
                    switch (state)
                    {
                        case SelectionState.Highlighted: swap = m_SpriteState.highlightedSprite; break;
                        case SelectionState.Pressed: swap = m_SpriteState.pressedSprite; break;
                        case SelectionState.Selected: swap = m_SpriteState.selectedSprite; break;
                        case SelectionState.Disabled: swap = m_SpriteState.disabledSprite; break;
                        default: swap = null; break;
                    }
                    img.overrideSprite = swap;
                    break;
                }
                case Transition.Animation:
                {
                    Animator anim = animator;
                    if (anim == null || m_AnimationTriggers == null)
                    {
                        break;
                    }
                    string trigger;
                    switch (state)
                    {
                        case SelectionState.Highlighted: trigger = m_AnimationTriggers.highlightedTrigger; break;
                        case SelectionState.Pressed: trigger = m_AnimationTriggers.pressedTrigger; break;
                        case SelectionState.Selected: trigger = m_AnimationTriggers.selectedTrigger; break;
                        case SelectionState.Disabled: trigger = m_AnimationTriggers.disabledTrigger; break;
                        default: trigger = m_AnimationTriggers.normalTrigger; break;
                    }
                    if (!string.IsNullOrEmpty(trigger))
                    {
                        anim.SetTrigger(trigger);
                    }
                    break;
                }
            }
        }

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.alreadySelecting)
            {
                return;
            }
            system.SetSelectedGameObject(gameObject);
        }

        // The nearest enabled, interactable selectable whose centre lies in the direction (world space).
        public Selectable FindSelectable(Vector3 dir)
        {
            if (dir.sqrMagnitude < 1e-12f)
            {
                return null;
            }
            dir = dir.normalized;
            Vector3 origin = transform.position;
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            for (int i = 0; i < s_Selectables.Count; ++i)
            {
                Selectable sel = s_Selectables[i];
                if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                // Distances run from this object's transform position to each candidate's
                // transform position. Unity's FindSelectable starts from a point on the edge of
                // this object's rect and aims at the centres of the candidates' rects, so near or
                // overlapping controls can rank differently here.
                Vector3 toSel = sel.transform.position - origin;
                float dot = Vector3.Dot(dir, toSel);
                if (dot <= 0f)
                {
                    continue;
                }
                float score = dot / toSel.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = sel;
                }
            }
            return best;
        }

        private Selectable FindAlong(Vector3 localDir, Selectable explicitTarget, Navigation.Mode axis)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }
            if ((m_Navigation.mode & axis) != 0)
            {
                return FindSelectable(transform.rotation * localDir);
            }
            return null;
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            return FindAlong(Vector3.left, m_Navigation.selectOnLeft, Navigation.Mode.Horizontal);
        }

        public virtual Selectable FindSelectableOnRight()
        {
            return FindAlong(Vector3.right, m_Navigation.selectOnRight, Navigation.Mode.Horizontal);
        }

        public virtual Selectable FindSelectableOnUp()
        {
            return FindAlong(Vector3.up, m_Navigation.selectOnUp, Navigation.Mode.Vertical);
        }

        public virtual Selectable FindSelectableOnDown()
        {
            return FindAlong(Vector3.down, m_Navigation.selectOnDown, Navigation.Mode.Vertical);
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            m_IsPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            m_IsPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_IsPointerInside = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_IsPointerInside = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            m_HasSelection = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            m_HasSelection = false;
            DoStateTransition(currentSelectionState, false);
        }

        // For EventSystem.SimulateClick: the active, interactable selectable on an active object of that name,
        // the most recently enabled one if several; with n > 0, the n-th of them (from 1) in hierarchy order (depth
        // first, children in sibling order: a list's rows as the page shows them).
        internal static Selectable FindForClick(string gameObjectName, int n)
        {
            Selectable best = null;
            var found = new List<Selectable>();
            for (int i = 0; i < s_Selectables.Count; ++i)
            {
                Selectable sel = s_Selectables[i];
                if (sel == null || sel.gameObject.name != gameObjectName || !sel.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (!sel.IsActive() || !sel.IsInteractable())
                {
                    continue;
                }
                found.Add(sel);
                if (best == null || sel.m_EnableOrder > best.m_EnableOrder)
                {
                    best = sel;
                }
            }
            if (n <= 0)
            {
                return best;
            }
            found.Sort((a, b) => string.CompareOrdinal(SiblingPath(a.transform), SiblingPath(b.transform)));
            return n <= found.Count ? found[n - 1] : null;
        }

        private static string SiblingPath(Transform t)
        {
            string path = "";
            for (; t != null; t = t.parent)
            {
                path = t.GetSiblingIndex().ToString("D6") + "/" + path;
            }
            return path;
        }
    }

    public partial class Button : IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            // The Pressed look stays until the next pointer or selection event changes the state.
            // Unity starts a coroutine that returns the button to its current state after
            // colors.fadeDuration.
            DoStateTransition(SelectionState.Pressed, false);
        }
    }

    public partial class Toggle : IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition
        {
            None = 0,
            Fade = 1
        }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;

        [SerializeField]
        private ToggleGroup m_Group;
        [SerializeField]
        private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                SetToggleGroup(value, true);
                ApplyGraphic(true);
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }
            if (setMemberValue)
            {
                m_Group = newGroup;
            }
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
            }
            if (newGroup != null && m_IsOn && IsActive())
            {
                newGroup.NotifyToggleOn(this);
            }
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                // Turning one on turns the others of its group off; the last one on stays on unless the
                // group allows switching off.
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            ApplyGraphic(toggleTransition == ToggleTransition.None);
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        private void ApplyGraphic(bool instant)
        {
            if (graphic == null)
            {
                return;
            }
            graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
            ApplyGraphic(true);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            ApplyGraphic(true);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField]
        private bool m_AllowSwitchOff;

        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }

        // The registered toggles that still belong to this group (a copied group may hold stale entries).
        private void PruneToggles()
        {
            for (int i = m_Toggles.Count - 1; i >= 0; --i)
            {
                Toggle t = m_Toggles[i];
                if (t == null || t.group != this || !t.IsActive())
                {
                    m_Toggles.RemoveAt(i);
                }
            }
        }

        private void ValidateToggleIsInGroup(Toggle toggle)
        {
            PruneToggles();
            if (toggle == null || !m_Toggles.Contains(toggle))
            {
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", new object[] { toggle, this }));
            }
        }

        public void NotifyToggleOn(Toggle toggle)
        {
            NotifyToggleOn(toggle, true);
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            ValidateToggleIsInGroup(toggle);
            List<Toggle> others = new List<Toggle>(m_Toggles);
            for (int i = 0; i < others.Count; ++i)
            {
                if (others[i] == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    others[i].isOn = false;
                }
                else
                {
                    others[i].SetIsOnWithoutNotify(false);
                }
            }
        }

        public void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
            {
                m_Toggles.Add(toggle);
            }
        }

        // Without switch-off, one toggle of the group is on: the first one on, or the first one.
        public void EnsureValidState()
        {
            PruneToggles();
            if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            Toggle firstOn = null;
            List<Toggle> snapshot = new List<Toggle>(m_Toggles);
            for (int i = 0; i < snapshot.Count; ++i)
            {
                if (!snapshot[i].isOn)
                {
                    continue;
                }
                if (firstOn == null)
                {
                    firstOn = snapshot[i];
                }
                else
                {
                    snapshot[i].isOn = false;
                }
            }
        }

        public bool AnyTogglesOn()
        {
            PruneToggles();
            for (int i = 0; i < m_Toggles.Count; ++i)
            {
                if (m_Toggles[i].isOn)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public partial class Slider : IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }
        [SerializeField]
        private Direction m_Direction = Direction.LeftToRight;
        [SerializeField]
        private float m_MinValue;
        [SerializeField]
        private float m_MaxValue = 1f;
        [SerializeField]
        private bool m_WholeNumbers;
        [SerializeField]
        protected float m_Value;
        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        private float ClampValue(float input)
        {
            float low = Mathf.Min(m_MinValue, m_MaxValue);
            float high = Mathf.Max(m_MinValue, m_MaxValue);
            float result = Mathf.Clamp(input, low, high);
            if (m_WholeNumbers)
            {
                result = Mathf.Round(result);
            }
            return result;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }

        /// <summary>
        /// Empty in this stub: dragging a Slider never changes its value. Unity's Slider sets its
        /// value from the pointer position along the handle's container while the left button
        /// drags.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            float step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
            bool horizontal = m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
            bool reversed = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float sign = reversed ? -1f : 1f;
            switch (eventData.moveDir)
            {
                // Left or right on a horizontal slider always steps the value, and up or down on a
                // vertical one does too, so navigation never leaves the slider on its own axis.
                // Unity steps the value only when no selectable lies in that direction and
                // otherwise passes the move to base.OnMove. With min 0, max 10 and no whole
                // numbers, the step is 1, so Right moves 4 to 5.
                case MoveDirection.Left:
                case MoveDirection.Right:
                    if (horizontal)
                    {
                        value = value + sign * (eventData.moveDir == MoveDirection.Right ? step : -step);
                        return;
                    }
                    break;
                case MoveDirection.Up:
                case MoveDirection.Down:
                    if (!horizontal)
                    {
                        value = value + sign * (eventData.moveDir == MoveDirection.Up ? step : -step);
                        return;
                    }
                    break;
            }
            base.OnMove(eventData);
        }
    }

    public class Scrollbar : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }
        [SerializeField]
        private float m_Value;
        [SerializeField]
        private int m_NumberOfSteps;
        [SerializeField]
        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1)
                {
                    v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                }
                return v;
            }
            set { Set(value, true); }
        }

        public ScrollEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float old = value;
            m_Value = Mathf.Clamp01(input);
            if (old == value)
            {
                return;
            }
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Empty in this stub: dragging a Scrollbar leaves its value unchanged. Unity's Scrollbar
        /// moves the handle and sets the value from the pointer.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }
    }

    public class ScrollRect : UIBehaviour, IScrollHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField]
        private RectTransform m_Content;
        [SerializeField]
        private bool m_Horizontal = true;
        [SerializeField]
        private bool m_Vertical = true;
        [SerializeField]
        private float m_ScrollSensitivity = 1f;
        [SerializeField]
        private RectTransform m_Viewport;
        [SerializeField]
        private Scrollbar m_HorizontalScrollbar;
        [SerializeField]
        private Scrollbar m_VerticalScrollbar;
        [SerializeField]
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        private Vector2 m_Velocity;
        private Scrollbar m_ListenedHorizontal;
        private Scrollbar m_ListenedVertical;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(value, 1); }
        }

        /// <summary>
        /// Only the stored pair changes, and the value is not clamped, so 1.5 is kept as 1.5 even
        /// though the scrollbar gets a clamped copy. Unity's ScrollRect derives the normalised
        /// position from the content bounds against the viewport, and setting it moves
        /// content.anchoredPosition.
        /// </summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            Vector2 old = m_NormalizedPosition;
            if (axis == 0)
            {
                m_NormalizedPosition = new Vector2(value, old.y);
                if (m_HorizontalScrollbar != null)
                {
                    m_HorizontalScrollbar.SetValueWithoutNotify(value);
                }
            }
            else
            {
                m_NormalizedPosition = new Vector2(old.x, value);
                if (m_VerticalScrollbar != null)
                {
                    m_VerticalScrollbar.SetValueWithoutNotify(value);
                }
            }
            if (old.x != m_NormalizedPosition.x || old.y != m_NormalizedPosition.y)
            {
                m_OnValueChanged.Invoke(m_NormalizedPosition);
            }
        }

        private void SetHorizontalFromScrollbar(float value)
        {
            SetNormalizedPosition(value, 0);
        }

        private void SetVerticalFromScrollbar(float value)
        {
            SetNormalizedPosition(value, 1);
        }

        private void ListenToScrollbars()
        {
            if (m_ListenedHorizontal != null)
            {
                m_ListenedHorizontal.onValueChanged.RemoveListener(SetHorizontalFromScrollbar);
            }
            if (m_ListenedVertical != null)
            {
                m_ListenedVertical.onValueChanged.RemoveListener(SetVerticalFromScrollbar);
            }
            m_ListenedHorizontal = null;
            m_ListenedVertical = null;
            if (!IsActive())
            {
                return;
            }
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalFromScrollbar);
                m_ListenedHorizontal = m_HorizontalScrollbar;
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalFromScrollbar);
                m_ListenedVertical = m_VerticalScrollbar;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ListenToScrollbars();
        }

        protected override void OnDisable()
        {
            if (m_ListenedHorizontal != null)
            {
                m_ListenedHorizontal.onValueChanged.RemoveListener(SetHorizontalFromScrollbar);
            }
            if (m_ListenedVertical != null)
            {
                m_ListenedVertical.onValueChanged.RemoveListener(SetVerticalFromScrollbar);
            }
            m_ListenedHorizontal = null;
            m_ListenedVertical = null;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive())
            {
                return;
            }
            // Each scroll unit moves the normalised position by a hundredth times the sensitivity:
            // with scrollDelta.y 3 and sensitivity 1, vertical 0.5 becomes 0.53. Unity's
            // ScrollRect instead moves the content by the delta times the sensitivity in pixels.
            Vector2 delta = data.scrollDelta;
            if (m_Vertical)
            {
                verticalNormalizedPosition = Mathf.Clamp01(m_NormalizedPosition.y + delta.y * 0.01f * m_ScrollSensitivity);
            }
            if (m_Horizontal)
            {
                horizontalNormalizedPosition = Mathf.Clamp01(m_NormalizedPosition.x + delta.x * 0.01f * m_ScrollSensitivity);
            }
        }

        /// <summary>
        /// The drag handlers are empty here. Unity's ScrollRect drags the content, applies
        /// elasticity and keeps a velocity for inertia.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
