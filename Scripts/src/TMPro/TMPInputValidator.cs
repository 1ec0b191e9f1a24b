/*
 * Two TextMeshPro input validators. Each returns the accepted character, or char 0 to reject it.
 * The digit validator appends any 0–9. The phone validator builds "(123) 456-7890" one digit at a
 * time, choosing the punctuation to add from the current text length.
 */
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Example Validator which restricts the input to Digits (0-9)
    /// </summary>
    [System.Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            // The accepted digit is appended here and the caret advanced by one.
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }

            return (char)0;
        }
    }

    /// <summary>
    /// Example Validator which restricts the input to Numeric characters and applies phone number formatting.
    /// </summary>
    [System.Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");
            if (ch < '0' || ch > '9')
                return (char)0;

            // The loop visits the cases from 0 up to charCount, but only the case equal to
            // charCount changes text. pos ends with the value from case charCount, or from case 13
            // once the text is longer. Example: "(123" has length 4, so case 4 appends ") 5" and
            // the final pos is 7.
            int charCount = text.Length;

            for (int i = 0; i < charCount + 1; i++)
            {
                switch (i)
                {
                    // On empty text the digit comes right after the bracket, so "(" and "1" are
                    // added in one step and the length jumps to 2.
                    case 0: // Insert '(' before first digit.
                        if (i == charCount)
                            text = "(" + ch;
                        pos = 2;
                        break;
                    case 1: // Insert the first digit after '('
                        if (i == charCount)
                            text += ch;
                        pos = 2;
                        break;
                    case 2: // Insert 2nd digit
                        if (i == charCount)
                            text += ch;
                        pos = 3;
                        break;
                    // After the third digit the text has length 6, so the next digit is handled by
                    // case 6, and cases 4 and 5 only apply to text of length 4 or 5.
                    case 3: // Insert 3rd digit and ')'
                        if (i == charCount)
                            text += ch + ") ";
                        pos = 6;
                        break;
                    case 4:
                        if (i == charCount)
                            text += ") " + ch;
                        pos = 7;
                        break;
                    case 5:
                        if (i == charCount)
                            text += " " + ch;
                        pos = 7;
                        break;
                    case 6:
                        if (i == charCount)
                            text += ch;
                        pos = 7;
                        break;
                    case 7:
                        if (i == charCount)
                            text += ch;
                        pos = 8;
                        break;
                    // The hyphen goes in after the sixth digit, making length 10, so case 9 only
                    // applies to text left at length 9.
                    case 8:
                        if (i == charCount)
                            text += ch + "-";
                        pos = 10;
                        break;
                    case 9:
                        if (i == charCount)
                            text += "-" + ch;
                        pos = 11;
                        break;
                    case 10:
                        if (i == charCount)
                            text += ch;
                        pos = 11;
                        break;
                    case 11:
                        if (i == charCount)
                            text += ch;
                        pos = 12;
                        break;
                    case 12:
                        if (i == charCount)
                            text += ch;
                        pos = 13;
                        break;
                    // At length 14 or more no case matches: the text is left as it is, pos ends at
                    // 14 and the digit is still returned.
                    case 13:
                        if (i == charCount)
                            text += ch;
                        pos = 14;
                        break;
                }
            }

            return ch;
        }
    }
}
