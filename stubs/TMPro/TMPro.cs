// Stand-in for TextMesh Pro's text and input field (TMPro): own code for the headless run, not the package's.
// Text is kept as a string (SetText formats numbers as TMP does: {0} whole, {0:2} with two decimals); the input
// field takes focus on ActivateInputField or a click and then edits its text from the typed characters.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField]
        private string m_text = "";

        /// <summary>
        /// This stub gives text only a setter; TextMesh Pro's text property can also be read.
        /// </summary>
        public virtual string text
        {
            set { m_text = value ?? ""; }
        }

        /// <summary>
        /// Only a single-number overload exists here, while TextMesh Pro also has overloads taking
        /// several numbers.
        /// </summary>
        public void SetText(string sourceText, float arg0)
        {
            text = Format(sourceText, new float[] { arg0 });
        }

        /// <summary>
        /// Replaces {n} with the n-th number and {n:d} with it rounded to d decimals; other text is kept.
        /// </summary>
        private static string Format(string source, float[] args)
        {
            if (source == null) return "";
            StringBuilder result = new StringBuilder(source.Length + 8);
            int i = 0;
            while (i < source.Length)
            {
                char ch = source[i];
                int close = ch == '{' ? source.IndexOf('}', i + 1) : -1;
                if (close > i + 1)
                {
                    string inside = source.Substring(i + 1, close - i - 1);
                    string indexPart = inside;
                    string decimalsPart = null;
                    int colon = inside.IndexOf(':');
                    if (colon >= 0)
                    {
                        indexPart = inside.Substring(0, colon);
                        decimalsPart = inside.Substring(colon + 1);
                    }
                    int index;
                    int decimals = -1;
                    bool valid = int.TryParse(indexPart, NumberStyles.None, CultureInfo.InvariantCulture, out index) && index < args.Length;
                    if (valid && decimalsPart != null) valid = int.TryParse(decimalsPart, NumberStyles.None, CultureInfo.InvariantCulture, out decimals);
                    if (valid)
                    {
                        result.Append(FormatNumber(args[index], decimals));
                        i = close + 1;
                        continue;
                    }
                }
                result.Append(ch);
                i++;
            }
            return result.ToString();
        }

        private static string FormatNumber(float value, int decimals)
        {
            if (decimals >= 0) return Math.Round((double)value, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture);
            if (value == Mathf.Floor(value) && Mathf.Abs(value) < 1e9f) return ((long)value).ToString(CultureInfo.InvariantCulture);
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private static TMP_InputField focusedField;

        [SerializeField]
        private string m_Text = "";
        [SerializeField]
        private bool m_OnFocusSelectAll = true;
        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [NonSerialized]
        private bool activateNextUpdate;
        [NonSerialized]
        private bool allSelected;

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (newText == m_Text) return;
                m_Text = newText;
                allSelected = false;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public bool onFocusSelectAll
        {
            set { m_OnFocusSelectAll = value; }
        }

        public bool isFocused
        {
            get { return focusedField == this && isActiveAndEnabled; }
        }

        /// <summary>
        /// Takes the keyboard focus at the next update (the field must be active and interactable then).
        /// </summary>
        public void ActivateInputField()
        {
            activateNextUpdate = true;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isFocused) ActivateInputField();
        }

        internal override void EngineUpdate()
        {
            if (activateNextUpdate)
            {
                activateNextUpdate = false;
                if (!IsInteractable()) return;
                focusedField = this;
                allSelected = m_OnFocusSelectAll && m_Text.Length > 0;
                return;
            }
            if (!isFocused) return;
            if (!IsInteractable() || (Input.GetMouseButtonDown(0) && !PointerIsOnField()))
            {
                Deactivate();
                return;
            }
            foreach (char ch in Input.inputString)
            {
                if (!isFocused) return;
                TypeCharacter(ch);
            }
        }

        private bool PointerIsOnField()
        {
            EventSystem system = EventSystem.current;
            GameObject target = system == null ? null : system.PointerTarget();
            return target != null && target.transform.IsChildOf(transform);
        }

        /// <summary>
        /// Characters here are always added at the end and backspace removes the last one, unlike
        /// TextMesh Pro's field, which edits at the caret or selection.
        /// </summary>
        private void TypeCharacter(char ch)
        {
            if (ch == '\b')
            {
                if (allSelected) text = "";
                else if (m_Text.Length > 0) text = m_Text.Substring(0, m_Text.Length - 1);
                return;
            }
            if (ch == '\n' || ch == '\r')
            {
                Deactivate();
                return;
            }
            if (char.IsControl(ch)) return;
            string baseText = allSelected ? "" : m_Text;
            allSelected = false;
            text = baseText + ch;
        }

        private void Deactivate()
        {
            if (focusedField == this) focusedField = null;
            allSelected = false;
        }
    }
}
