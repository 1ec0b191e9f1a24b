using System.Reflection;
using TMPro;
using UnityEngine;

/// <summary>
/// The "TMP Samples" scene: the TextMeshPro samples, two validated input fields and the dropdowns
/// whose selection DropdownSample shows.
/// </summary>
public static class TmpSamplesScene
{
    public static void Build()
    {
        Kit.BeginScene();
        Transform ui = Kit.Node("Canvas", null).transform;
        ui.gameObject.AddComponent<Canvas>();

        TMP_InputField digits = Kit.Field("Digits", ui);
        digits.characterValidation = TMP_InputField.CharacterValidation.CustomValidator;
        digits.inputValidator = ScriptableObject.CreateInstance<TMP_DigitValidator>();
        TMP_InputField phone = Kit.Field("Phone", ui);
        phone.characterValidation = TMP_InputField.CharacterValidation.CustomValidator;
        phone.inputValidator = ScriptableObject.CreateInstance<TMP_PhoneNumberValidator>();

        DropdownSample sample = Kit.Add<DropdownSample>("Dropdown Sample", ui);
        SetSerialized(sample, "dropdownWithoutPlaceholder", Dropdown("Options", ui));
        TMP_Dropdown withPlaceholder = Dropdown("Placeholder", ui);
        withPlaceholder.value = -1;
        SetSerialized(sample, "dropdownWithPlaceholder", withPlaceholder);
        SetSerialized(sample, "text", (TextMeshProUGUI)Kit.Text("Selection", ui));
        Kit.Button("Show", ui, sample, "OnButtonClick");
    }

    // A dropdown under its caption text.
    static TMP_Dropdown Dropdown(string caption, Transform parent)
    {
        TMP_Dropdown dropdown = Kit.Add<TMP_Dropdown>(caption + " Dropdown", parent);
        Kit.Text("Caption", dropdown.transform, caption);
        return dropdown;
    }

    // A private serialised field, as the engine sets it from the scene.
    static void SetSerialized(Object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }
}
