// Part of the Unity engine stand-in: UnityEvent, the event-system interfaces and the value-only UI components.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    // A call named in a prefab: the method is looked up when the event fires.
    [Serializable]
    public class PersistentCall
    {
        public string methodName;
        public PersistentCall(string methodName) { this.methodName = methodName; }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // The component that raises the event (set by the UI components); persistent calls start their lookup there.
        [NonSerialized] internal Component m_Owner;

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

        /// <summary>
        /// Unity's persistent calls name their target object. Here the target is found by method
        /// name instead, walking the owner's GameObject and then each parent. On the first
        /// component with a match, a method taking the event's argument type wins, then one taking
        /// a GameObject, then a parameterless one.
        /// </summary>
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
        /// <summary>
        /// Only persistent calls run: the stub has no AddListener, so unlike Unity there are no
        /// runtime listeners.
        /// </summary>
        public void Invoke()
        {
            InvokePersistent(null, null);
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0, typeof(T0));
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

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour { }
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

        private void Set(bool value, bool notify)
        {
            // Unity's Toggle refuses to turn off the last toggle on in a group without
            // allowSwitchOff. This stub has no such check.
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (value && m_Group != null) m_Group.TurnOthersOff(this);
            if (notify) onValueChanged.Invoke(value);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private IEnumerable<Toggle> Members()
        {
            // members are the toggles of the same hierarchy (live or prefab) whose group is this one
            foreach (Toggle t in transform.root.GetComponentsInChildren<Toggle>(true))
                if (t.group == this) yield return t;
        }

        internal void TurnOthersOff(Toggle on)
        {
            List<Toggle> others = new List<Toggle>();
            foreach (Toggle t in Members())
                if (t != on && t.isOn) others.Add(t);
            foreach (Toggle t in others) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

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
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        private void Set(float input, bool notify)
        {
            // Unity's Slider clamps to its minValue and maxValue, which default to 0 and 1. Here
            // the range is fixed.
            float v = Mathf.Clamp(input, 0f, 1f);
            if (v == m_Value) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set
            {
                // Unity's InputField also raises onValueChanged when text is set. This stub only
                // stores the string.
                string v = value ?? string.Empty;
                m_Text = v;
            }
        }
    }

    public class Graphic : UIBehaviour { }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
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
}
