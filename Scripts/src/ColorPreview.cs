/*
 * Swatch for a ColorPicker. While selected, its Image follows the picker's color every frame, and
 * selecting it loads its own color into the picker.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorPreview : MonoBehaviour
{
    Image img;
    public ColorPicker colorPicker;
    public string colorName;
    [HideInInspector]
    public bool selected = false;
    // Start is called before the first frame update
    void Start()
    {
        img = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        if (selected)
        {
            OnColorChanged(colorPicker.color);
        }
    }
    public void OnColorChanged(Color c)
    {
        img.color = c;
    }

    public void SelectColor()
    {
        colorPicker.UnselectAllColors();
        selected = true;
        // The swatch's current color is converted into the picker's h, s and v fields before
        // ApplyColor runs.
        Color.RGBToHSV(img.color, out colorPicker.h, out colorPicker.s, out colorPicker.v);
        colorPicker.ApplyColor();
        colorPicker.colorText.text = colorName;
    }
}
