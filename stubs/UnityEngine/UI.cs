// Stand-in for Unity's UI packages: UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI and TextMeshPro (TMPro),
// plus UnityEditor.Events, through which the start wires handlers as a scene's serialized listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Persistent (scene) calls survive Instantiate, pointed at the clone's parts; RemoveAllListeners drops only runtime ones.</summary>
    public abstract class UnityEventBase
    {
        internal List<(Object target, MethodInfo method, object[] args)> persistent = new List<(Object, MethodInfo, object[])>();
        internal List<Delegate> runtime = new List<Delegate>();

        public void RemoveAllListeners() => runtime.Clear();

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.runtime = new List<Delegate>();
            copy.persistent = persistent.Select(p => (map.TryGetValue(p.target, out var t) ? t : p.target, p.method, p.args)).ToList();
            return copy;
        }

        protected void Call(object[] args)
        {
            foreach (var p in persistent.ToList()) p.method.Invoke(p.target, p.args ?? (p.method.GetParameters().Length == 0 ? null : args));
            foreach (var d in runtime.ToList()) d.DynamicInvoke(args);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void Invoke() => Call(Array.Empty<object>());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtime.Add(call);
        public void Invoke(T0 arg0) => Call(new object[] { arg0 });
    }
}

namespace UnityEditor.Events
{
    using UnityEngine;

    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEventBase unityEvent, UnityAction call) => Add(unityEvent, call, null);
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => Add(unityEvent, call, null);
        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument) => Add(unityEvent, call, new object[] { argument });

        static void Add(UnityEventBase e, Delegate call, object[] args) => e.persistent.Add(((Object)call.Target, call.Method, args));
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult { public GameObject gameObject; }

    /// <summary>Each frame raycasts at the pointer: enter and exit as the hovered objects change, a click on the frame the button goes down.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }
        private List<GameObject> _hovered = new List<GameObject>();

        protected override void OnEnable() => current = this;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) =>
            raycastResults.AddRange(Player.Raycast(eventData.position).Select(g => new RaycastResult { gameObject = g }));

        /// <summary>
        /// This stub dispatches pointer enter, exit and click itself, with no input module. In
        /// Unity the EventSystem only drives an attached input module, such as
        /// StandaloneInputModule, and without one no pointer events are sent.
        /// </summary>
        private void Update()
        {
            var data = new PointerEventData(this) { position = Input.mousePosition };
            var top = Player.Raycast(data.position).FirstOrDefault();
            var hovered = new List<GameObject>();
            for (var t = top?.transform; t != null; t = t.parent) hovered.Add(t.gameObject);
            foreach (var g in _hovered.Except(hovered).Where(g => g != null))
                foreach (var h in g.components.OfType<IPointerExitHandler>().ToList()) h.OnPointerExit(data);
            foreach (var g in hovered.Except(_hovered))
                foreach (var h in g.components.OfType<IPointerEnterHandler>().ToList()) h.OnPointerEnter(data);
            _hovered = hovered;
            // A click fires on the frame the button goes down. In Unity a click comes on release,
            // over the object that was pressed.
            if (!Input.GetMouseButtonDown(0)) return;
            var clicked = hovered.FirstOrDefault(g => g.components.OfType<IPointerClickHandler>().Any());
            if (clicked != null)
                foreach (var h in clicked.components.OfType<IPointerClickHandler>().ToList()) h.OnPointerClick(data);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic { public Sprite sprite; }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class CanvasScaler : UIBehaviour { }
    public class GraphicRaycaster : UIBehaviour { }

    /// <summary>The layout the scene gives a list: children stacked downwards from the top of this rectangle.</summary>
    public class VerticalLayoutGroup : UIBehaviour
    {
        public float spacing;

        private void Update()
        {
            var top = ((RectTransform)transform).sizeDelta.y / 2;
            // Every child is stacked and centred horizontally, inactive ones included, with no
            // padding or child alignment. Unity's layout group skips inactive children and applies
            // padding and alignment.
            foreach (RectTransform child in transform)
            {
                child.anchoredPosition = new Vector2(0, top - child.sizeDelta.y / 2);
                top -= child.sizeDelta.y + spacing;
            }
        }
    }

    /// <summary>interactable is the own flag; IsInteractable is false also under a CanvasGroup that is not interactable.</summary>
    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private bool m_Interactable = true;
        public Graphic targetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        public bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Every CanvasGroup up to the root is checked. Unity stops at a group that ignores
            // parent groups.
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<CanvasGroup>() is CanvasGroup g && !g.interactable) return false;
            return true;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    /// <summary>In an active group, turning one on turns the others off, and the last one on stays on unless the group allows switching off.</summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.toggles.Remove(this);
                m_Group = value;
                m_Group?.toggles.Add(this);
            }
        }

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled
                && (m_IsOn || (!m_Group.allowSwitchOff && !m_Group.toggles.Any(t => t.m_IsOn))))
            {
                m_IsOn = true;
                foreach (var other in m_Group.toggles.Where(t => t != this && t.m_IsOn).ToList()) other.Set(false, notify);
            }
            if (notify) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public float minValue = 0f, maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] private float m_Value;

        public float value
        {
            get => m_Value;
            set
            {
                var v = Math.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>
    /// Here text is a plain field, so setting it sends no event. In Unity the text property sends
    /// onValueChanged when the text changes.
    /// </summary>
    public class InputField : Selectable { public string text = ""; }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : MaskableGraphic { public string text = ""; }
    public class TextMeshProUGUI : TMP_Text { }
    /// <summary>
    /// Like InputField above, setting text sends no onValueChanged, unlike TextMeshPro.
    /// </summary>
    public class TMP_InputField : Selectable { public string text = ""; }

    /// <summary>Setting value clamps it and sends onValueChanged when it changes; ClearOptions and AddOptions send nothing.</summary>
    public class TMP_Dropdown : Selectable
    {
        public class OptionData { public string text; public OptionData(string text) { this.text = text; } }
        public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] private int m_Value;

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Math.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void ClearOptions() { options.Clear(); m_Value = 0; }
        public void AddOptions(List<string> options) => this.options.AddRange(options.Select(o => new OptionData(o)));
    }
}
