// Stand-in for Unity's UnityEngine.Events, UnityEngine.UI and TMPro: what src/ and example/ call.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> calls = new List<Action>();
        public void AddListener(Action call) => calls.Add(call);
        public void Invoke() => calls.ForEach(call => call());
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = new Color(1f, 1f, 1f);
        public Sprite sprite;
        internal override string Describe() => $" {sprite?.name} {color}";
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public Image image => GetComponent<Image>();
        internal override string Describe() => enabled ? "" : " (disabled)";

        /// <summary>
        /// Takes no PointerEventData and checks only enabled; Unity's also needs the button active
        /// and interactable.
        /// </summary>
        public void OnPointerClick()
        {
            if (enabled)
                onClick.Invoke();
        }
    }

    public class Toggle : Behaviour
    {
        public bool isOn;
    }

    public class VerticalLayoutGroup : Behaviour { }

    public class HorizontalLayoutGroup : Behaviour { }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty here; Unity recalculates the layout under layoutRoot at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text;
        internal override string Describe() => $" \"{text?.Replace("\n", " / ")}\"";
    }

    public class TMP_InputField : TextMeshProUGUI { }

    public class TMP_Dropdown : Behaviour
    {
        public List<string> options = new List<string>();
        public int value;
        public void AddOptions(List<string> options) => this.options.AddRange(options);
    }
}
