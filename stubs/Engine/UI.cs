// Stands in for Unity's UI components (UnityEngine.UI) and events (UnityEngine.Events), with the calls that
// layouts wire as Unity's inspector does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>A call wired in a layout; RemoveAllListeners leaves it in place, as in Unity.</summary>
        internal class PersistentCall
        {
            public Object target;
            public MethodInfo method;
            public object argument;
            public bool hasArgument;
        }

        internal readonly List<PersistentCall> persistent = new List<PersistentCall>();

        protected void InvokePersistent(object dynamicValue)
        {
            foreach (PersistentCall call in persistent.ToList())
            {
                if (!Object.Alive(call.target)) continue;
                object[] args = call.method.GetParameters().Length == 0 ? new object[0]
                    : new[] { call.hasArgument ? call.argument : dynamicValue };
                try { call.method.Invoke(call.target, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke()
        {
            // Unlike Unity, which always calls its listeners, invocations made while a layout is
            // being built are dropped here.
            if (Engine.building) return;
            InvokePersistent(null);
            foreach (UnityAction a in listeners.ToList())
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 value)
        {
            // This is the same as the parameterless Invoke: while a layout is being built, neither
            // the wired calls nor the listeners run.
            if (Engine.building) return;
            InvokePersistent(value);
            foreach (UnityAction<T0> a in listeners.ToList())
            {
                try { a(value); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour { public Color color = Color.white; }

    public class Text : Graphic { public string text = ""; }

    public class Image : Graphic { }

    public class Selectable : Behaviour { public bool interactable = true; }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn
        {
            get { return on; }
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0, maxValue = 1;
        float current;
        public float value
        {
            get { return current; }
            set
            {
                float v = Math.Max(minValue, Math.Min(maxValue, value));
                if (current == v) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        string current = "";
        public string text
        {
            get { return current; }
            set { string v = value ?? ""; if (current == v) return; current = v; onValueChanged.Invoke(v); }
        }
    }
}
