using TMPro;
using UnityEngine;

/// <summary>
/// The HSV picker that the selected ColorPreview swatch follows.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    public float h, s, v;
    public Color color;
    public TMP_Text colorText;

    public void ApplyColor()
    {
        color = Color.HSVToRGB(h, s, v);
    }

    public void UnselectAllColors()
    {
        foreach (ColorPreview preview in FindObjectsOfType<ColorPreview>())
        {
            preview.selected = false;
        }
    }
}
