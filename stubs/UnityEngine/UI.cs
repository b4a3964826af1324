// Stand-in for the Unity engine's UI (UnityEngine.UI, .Events, .EventSystems): the components and
// events that the scripts use. Nothing is drawn; a Graphic's alpha moves as CrossFadeAlpha asks.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        float from = 1, to = 1, start, duration;
        bool unscaled;

        float Now { get { return unscaled ? Time.unscaledTime : Time.time; } }

        /// <summary>The alpha the graphic is drawn with: it moves to the target over the duration.</summary>
        public float alpha
        {
            get { return duration <= 0 || Now >= start + duration ? to : from + (to - from) * (Now - start) / duration; }
        }

        /// <summary>
        /// Unity keeps a fading alpha on the graphic's CanvasRenderer. This stub keeps it on the
        /// Graphic and computes it from the fade's start, target and duration whenever alpha is
        /// read.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            from = this.alpha;
            unscaled = ignoreTimeScale;
            start = Now - (unscaled ? 1f / 60 : Time.deltaTime); // the first frame's step is taken on the call
            to = alpha;
            this.duration = duration;
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : MonoBehaviour
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : MonoBehaviour
    {
        public Text captionText;
    }

    public class InputField : MonoBehaviour
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
    }
}
