// Engine stand-in: the TextMeshPro types the scripts use.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            if (font == null || !System.IO.File.Exists(font.path))
                return null;
            return new TMP_FontAsset { name = font.name };
        }
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public TMP_FontAsset font;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_InputField : Selectable
    {
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public CharacterValidation characterValidation;
        public TMP_InputValidator inputValidator;
        [SerializeField] string m_Text = "";
        [NonSerialized] int caret;

        public string text
        {
            get { return m_Text; }
            set
            {
                string next = value ?? "";
                if (next == m_Text)
                    return;
                m_Text = next;
                caret = next.Length;
                onValueChanged.Invoke(next);
            }
        }

        // A typed character, passed through the custom validator when one is set.
        public void Append(char input)
        {
            if (characterValidation == CharacterValidation.CustomValidator && inputValidator != null)
            {
                string edited = m_Text;
                int position = caret;
                inputValidator.Validate(ref edited, ref position, input);
                text = edited;
                caret = position;
                return;
            }
            text = m_Text + input;
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] int m_Value;

        public int value
        {
            get { return m_Value; }
            set
            {
                // No clamp to the option range here, so any value, -1 included, is kept; the real
                // dropdown clamps it to its options.
                if (m_Value == value)
                    return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
