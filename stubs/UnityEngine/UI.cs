// Part of the Unity engine stand-in: UnityEvent, the event-system interfaces and the value-only UI components.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A call named in a prefab: the method is looked up when the event fires.
    [Serializable]
    public class PersistentCall
    {
        public string methodName;
        public PersistentCall() { }
        public PersistentCall(string methodName) { this.methodName = methodName; }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // The component that raises the event (set by the UI components); persistent calls start their lookup there.
        [NonSerialized] internal Component m_Owner;

        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }

        public string GetPersistentMethodName(int index) { return m_PersistentCalls[index].methodName; }

        internal void AddPersistentCall(string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall(methodName));
        }

        // Calls the persistent methods with the event's argument (or the owner's GameObject, or nothing).
        internal void InvokePersistent(object arg, Type argType)
        {
            if (m_PersistentCalls.Count == 0) return;
            Component owner = m_Owner;
            if (!Object.Alive(owner) || owner.gameObject == null || !owner.gameObject.m_Live) return;
            foreach (PersistentCall pc in m_PersistentCalls.ToArray())
            {
                try
                {
                    CallPersistent(owner, pc.methodName, arg, argType);
                }
                catch (Exception e)
                {
                    Host.ReportException(e);
                }
            }
        }

        private static void CallPersistent(Component owner, string methodName, object arg, Type argType)
        {
            for (Transform t = owner.transform; t != null; t = t.m_Parent)
            {
                foreach (Component c in t.gameObject.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    MethodInfo best = null;
                    object[] args = null;
                    foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                    {
                        if (m.Name != methodName || m.IsGenericMethodDefinition) continue;
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 1 && argType != null && ps[0].ParameterType.IsAssignableFrom(argType))
                        {
                            best = m; args = new[] { arg }; break;
                        }
                        if (ps.Length == 1 && ps[0].ParameterType == typeof(GameObject))
                        {
                            if (best == null || args.Length == 0) { best = m; args = new object[] { owner.gameObject }; }
                        }
                        else if (ps.Length == 0 && best == null)
                        {
                            best = m; args = new object[0];
                        }
                    }
                    if (best != null)
                    {
                        best.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
                        return;
                    }
                }
            }
            throw new MissingMethodException("No component on '" + owner.name + "' or its parents has a public method '" + methodName + "' for its event.");
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { if (call != null) Listeners.Add(call); }
        public void RemoveListener(UnityAction call) { Listeners.Remove(call); }
        public void RemoveAllListeners() { Listeners.Clear(); }

        private List<UnityAction> Listeners
        {
            get { return m_Listeners ?? (m_Listeners = new List<UnityAction>()); }
        }

        public void Invoke()
        {
            InvokePersistent(null, null);
            foreach (UnityAction a in Listeners.ToArray())
            {
                try { a(); }
                catch (Exception e) { Host.ReportException(e); }
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { if (call != null) Listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Listeners.Remove(call); }
        public void RemoveAllListeners() { Listeners.Clear(); }

        private List<UnityAction<T0>> Listeners
        {
            get { return m_Listeners ?? (m_Listeners = new List<UnityAction<T0>>()); }
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0, typeof(T0));
            foreach (UnityAction<T0> a in Listeners.ToArray())
            {
                try { a(arg0); }
                catch (Exception e) { Host.ReportException(e); }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Use() { m_Used = true; }
        public virtual bool used { get { return m_Used; } }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public EventSystem currentInputModule { get { return m_EventSystem; } }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public int pointerId { get; set; }
    }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public virtual bool IsInteractable() { return m_Interactable; }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get
            {
                if (m_OnClick == null) m_OnClick = new ButtonClickedEvent();
                m_OnClick.m_Owner = this;
                return m_OnClick;
            }
            set { m_OnClick = value; }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get
            {
                if (m_OnValueChanged == null) m_OnValueChanged = new ToggleEvent();
                m_OnValueChanged.m_Owner = this;
                return m_OnValueChanged;
            }
            set { m_OnValueChanged = value; }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (m_IsOn && m_Group != null) m_Group.TurnOthersOff(this);
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (value && m_Group != null) m_Group.TurnOthersOff(this);
            if (notify) onValueChanged.Invoke(value);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        private IEnumerable<Toggle> Members()
        {
            // members are the toggles of the same hierarchy (live or prefab) whose group is this one
            foreach (Toggle t in transform.root.GetComponentsInChildren<Toggle>(true))
                if (t.group == this) yield return t;
            if (gameObject.m_Live)
            {
                foreach (GameObject go in Host.LiveObjects())
                {
                    if (go.transform.root == transform.root) continue;
                    foreach (Component c in go.m_Components)
                    {
                        Toggle t = c as Toggle;
                        if (t != null && !t.m_Destroyed && t.group == this) yield return t;
                    }
                }
            }
        }

        internal void TurnOthersOff(Toggle on)
        {
            List<Toggle> others = new List<Toggle>();
            foreach (Toggle t in Members())
                if (t != on && t.isOn) others.Add(t);
            foreach (Toggle t in others) t.isOn = false;
        }

        public bool AnyTogglesOn()
        {
            foreach (Toggle t in Members())
                if (t.isOn) return true;
            return false;
        }

        public void SetAllTogglesOff()
        {
            foreach (Toggle t in new List<Toggle>(Members())) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get
            {
                if (m_OnValueChanged == null) m_OnValueChanged = new SliderEvent();
                m_OnValueChanged.m_Owner = this;
                return m_OnValueChanged;
            }
            set { m_OnValueChanged = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value, true); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value, true); }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set { m_WholeNumbers = value; Set(m_Value, true); }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        public void SetValueWithoutNotify(float input) { Set(input, false); }

        private void Set(float input, bool notify)
        {
            float lo = Math.Min(m_MinValue, m_MaxValue), hi = Math.Max(m_MinValue, m_MaxValue);
            float v = Mathf.Clamp(input, lo, hi);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
                m_Text = v;
            }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); }
        }
    }

    public class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }
}
