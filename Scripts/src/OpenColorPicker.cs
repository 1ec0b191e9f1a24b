/*
 * Opens and closes one colour picker for a swatch. Opening first deactivates every active
 * FlexibleColorPicker, so only one is open at a time, and each toggle copies the swatch's colour
 * into startingColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenColorPicker : MonoBehaviour
{
    public GameObject colorPicker;

    public Image color;

    public void Start() {
        colorPicker.GetComponent<FlexibleColorPicker>().startingColor = color.color;
    }

    public void ToggleColorPicker() {
        if(colorPicker.active == true) {
            colorPicker.SetActive(false);
        } else {
            //close other pickers if there are any open
            foreach(var go in FindObjectsOfType<FlexibleColorPicker>()) {
                go.gameObject.SetActive(false);
            }

            colorPicker.SetActive(true);
        }

        colorPicker.GetComponent<FlexibleColorPicker>().startingColor = color.color;
    }
}
