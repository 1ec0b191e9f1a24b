/*
 * Draws a sprite cursor that follows the mouse, or defers to the operating-system cursor when the
 * user's systemCursor setting is on. Settings are read once in Start, so a change applies only
 * when the object starts again. Mouse button presses and releases fire the Animator's Click and
 * Release triggers.
 */
using UnityEngine;

using PriveRex;

public class MouseCursor : MonoBehaviour
{
    UserSettings userSettings;

    public void Start() {
        userSettings = SettingsManager.LoadUserSettingsOrDefault();
    }
    private void Update() {
        if(userSettings.systemCursor == true) {
            Cursor.visible = true;
            GetComponent<SpriteRenderer>().enabled = false;
            transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
        } else {
            Cursor.visible = false;

            if(Input.GetMouseButtonDown(0)) {
                GetComponent<Animator>().SetTrigger("Click");
            }

            if(Input.GetMouseButtonUp(0)) {
                GetComponent<Animator>().SetTrigger("Release");
            }

            GetComponent<SpriteRenderer>().enabled = true;
            transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = true;
        }

        // The world point is stored as a Vector2, so the cursor always sits at z 0.
        Vector2 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        transform.position = pos;
    }
}
