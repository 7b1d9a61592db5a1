// Stand-in for Unity's events, UI controls, pointer events and TextMeshPro: the values and events the scripts use.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => Array.ForEach(listeners.ToArray(), l => l());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) => Array.ForEach(listeners.ToArray(), l => l(arg));
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        string value = "";
        UnityEvent dirtyVertices = new UnityEvent();
        public virtual string text
        {
            get => value;
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                dirtyVertices.Invoke();
            }
        }
        public void RegisterDirtyVerticesCallback(UnityAction action) => dirtyVertices.AddListener(action);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour
    {
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        float min, max = 1, current;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float minValue { get => min; set { min = value; this.value = current; } }
        public float maxValue { get => max; set { max = value; this.value = current; } }
        public float value
        {
            get => current;
            set
            {
                float v = Math.Clamp(value, min, Math.Max(min, max));
                if (v == current)
                    return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// A plain field with no clamp or event, where Unity keeps the value in 0..1 and raises
        /// onValueChanged.
        /// </summary>
        public float value;
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// A plain field, so setting it raises no event, and onEndEdit fires only when it is
        /// invoked directly.
        /// </summary>
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        int current;
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        public int value
        {
            get => current;
            set
            {
                int v = Math.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (v == current)
                    return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}
