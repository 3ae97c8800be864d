using TMPro;
using UnityEngine;

namespace QuateVia.ui
{
    /// <summary>
    /// Validates the text of the input field on its object whenever the text changes or the field is shown.
    /// </summary>
    public class TMPInputFieldValidator : MonoBehaviour
    {
        public delegate bool TextValidator(string text);

        private TMP_InputField inputField;
        private TextValidator validator;

        public bool isValid { get; private set; }

        public TextValidator textValidator
        {
            set
            {
                validator = value;
                // Before Awake the field is unknown, so only the validator is stored; OnEnable
                // validates then.
                if (inputField != null)
                    Validate(inputField.text);
            }
        }

        private void Awake()
        {
            inputField = GetComponent<TMP_InputField>();
            // A TMP_InputField must sit on the same object.
            inputField.onValueChanged.AddListener(Validate);
        }

        private void OnEnable()
        {
            Validate(inputField.text);
        }

        private void Validate(string text)
        {
            // With no validator set, every text counts as invalid.
            isValid = validator != null && validator(text);
        }
    }
}
