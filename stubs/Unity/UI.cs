// Stand-in for UnityEngine.Events, UnityEngine.UI and TextMesh Pro (TMPro): the events and the UI
// components that the scripts use, with no drawing; Describe gives what the console's screen shows.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    /// <summary>Invoke runs over a copy of the listeners, since one may change them.</summary>
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }

        public void RemoveAllListeners() { calls.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
                Engine.Run(() => call());
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { calls.Add(call); }

        public void RemoveAllListeners() { calls.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
                Engine.Run(() => call(arg0));
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = new Color(1, 1, 1);

        internal override string Describe() { return " " + color.Hex(); }
    }

    public class Text : Component
    {
        public string text = "";

        internal override string Describe() { return " \"" + text + "\""; }
    }

    /// <summary>A click on a button that is not interactable does nothing.</summary>
    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;

        internal override string Describe() { return interactable ? "" : " disabled"; }
    }

    public class Toggle : Component
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool on = true;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        internal override string Describe() { return on ? " [x]" : " [ ]"; }
    }

    public class ScrollRect : Component
    {
        public RectTransform content;
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : Component
    {
        public string text = "";

        public void SetText(string sourceText) { text = sourceText; }

        internal override string Describe() { return " \"" + text + "\""; }
    }

    /// <summary>Select and ActivateInputField give it the focus; the console types into that field.</summary>
    public class TMP_InputField : Component
    {
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        string value = "";

        public string text
        {
            get { return value; }
            set
            {
                if (this.value == (value ?? ""))
                    return;
                this.value = value ?? "";
                onValueChanged.Invoke(this.value);
            }
        }

        public bool isFocused { get { return Engine.focus == this && gameObject.activeInHierarchy; } }

        public void Select() { Engine.focus = this; }

        public void ActivateInputField() { Engine.focus = this; }

        internal override string Describe() { return " input \"" + value + "\""; }
    }
}
