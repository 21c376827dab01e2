// Stand-in for Unity's UI widgets (UnityEngine.UI) and TextMeshPro's text (TMPro): the values that
// the options menu reads and sets, and the callbacks that a user's click, toggle or slide calls.
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Toggle : MonoBehaviour
    {
        private bool _isOn;

        public Action<bool> onValueChanged { get; set; }

        // As in Unity, a change of value calls the callback.
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                {
                    return;
                }
                _isOn = value;
                onValueChanged?.Invoke(value);
            }
        }
    }

    public class Slider : MonoBehaviour
    {
        private float _value;

        public float minValue { get; set; }
        public float maxValue { get; set; }
        public bool wholeNumbers { get; set; }
        public Action<float> onValueChanged { get; set; }

        // A value is kept within the range, rounded when the slider takes whole numbers only.
        public float value
        {
            get => _value;
            set
            {
                float kept = Mathf.Clamp(value, minValue, maxValue);
                kept = wholeNumbers ? Mathf.Round(kept) : kept;
                if (kept == _value)
                {
                    return;
                }
                _value = kept;
                onValueChanged?.Invoke(kept);
            }
        }
    }

    public class Button : MonoBehaviour
    {
        public Action onClick { get; set; }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; }
    }
}
