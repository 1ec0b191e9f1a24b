/*
 * Recolors, re-sprites, rescales or toggles the GameObject it sits on, using settings held by a
 * scene-wide ColorManager and, for the flags ending in Theme, by an assigned PresetButton's theme.
 * Each public bool picks one setting. UpdateColor walks every flag in a fixed order and, for each
 * flag that is set, writes the matching value into whichever of Image, TMP_Text, SpriteRenderer,
 * Shadow or PostProcessVolume the object has. Colors arrive as hex strings and are parsed by
 * GetColor, or by inline copies of that parsing that use a lower alpha. UpdateColor runs on Start
 * and on every enable, and changes nothing until the manager has been found.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public class ChangeUiColor : MonoBehaviour, IPointerEnterHandler
{
    /// <summary>
    /// Inspector flags, of which several may be set at once. Set flags are applied in the order
    /// their checks appear in UpdateColor, so a later flag that targets the same component
    /// overwrites an earlier one.
    /// </summary>
    public bool boxColor = false;
    public bool buttonColor = false;
    public bool textColor = false;
    public bool textColor2 = false;
    public bool shadow = false;
    public bool gradient = false;
    public bool cursorOutline = false;
    public bool cursorBase = false;
    public bool timeLineColor = false;
    public bool missColor = false;
    public bool missColor2 = false;
    public bool hitColor = false;
    public bool goodColor = false;
    public bool noteColor = false;
    public bool noteTextColor = false;
    public bool background = false;
    public bool particle = false;
    public bool boxColorTheme = false;
    public bool buttonColorTheme = false;
    public bool textColor2Theme = false;
    public bool gradientTheme = false;
    public bool uiScale = false;
    public bool cursorSize = false;
    public bool saturation = false;
    /// <summary>
    /// Found once in Start by type; while it is null, UpdateColor changes nothing.
    /// </summary>
    private ColorManager colorMan;
    /// <summary>
    /// Supplies the colors for the flags ending in Theme and gates the hover sound in
    /// OnPointerEnter. Those flags are skipped when it is unassigned.
    /// </summary>
    public PresetButton themeButton;

    private void Start()
    {
        // Unity calls OnEnable before Start on the first activation, so that first UpdateColor
        // sees a null manager and returns without changes; this call is the one that first applies
        // the settings.
        colorMan = GameObject.FindObjectOfType<ColorManager>();
        UpdateColor();
    }
    private void OnEnable()
    {
        // Re-applies the settings each time the object becomes active again, including after the
        // particle branch below deactivated it.
        UpdateColor();
    }
    public void UpdateColor()
    {
        // Loaded on every call, but only its buttonGradient flag is read, in the two gradient
        // branches.
        DalsaVia.ThemeInfo theme = DalsaVia.ThemeManager.LoadUserThemeInfo();

        if (colorMan != null)
        {
            if (boxColor)
            {
                // Each write is guarded by a comparison so that an unchanged value is not assigned
                // again. Absent components are skipped, so the same flag works on an Image, a TMP
                // text or, for some flags, a SpriteRenderer.
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != GetColor(colorMan.boxColor))
                        GetComponent<Image>().color = GetColor(colorMan.boxColor);
                if (GetComponent<TMP_Text>() != null)
                    if (GetComponent<TMP_Text>().color != GetColor(colorMan.boxColor))
                        GetComponent<TMP_Text>().color = GetColor(colorMan.boxColor);
            }
            if (buttonColor)
            {
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != GetColor(colorMan.buttonColor))
                        GetComponent<Image>().color = GetColor(colorMan.buttonColor);
                if (GetComponent<TMP_Text>() != null)
                    if (GetComponent<TMP_Text>().color != GetColor(colorMan.buttonColor))
                        GetComponent<TMP_Text>().color = GetColor(colorMan.buttonColor);

                if (GetComponent<SpriteRenderer>() != null)
                    if (GetComponent<SpriteRenderer>().color != GetColor(colorMan.buttonColor))
                        GetComponent<SpriteRenderer>().color = GetColor(colorMan.buttonColor);
            }
            if (textColor)
            {
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != GetColor(colorMan.textColor))
                        GetComponent<Image>().color = GetColor(colorMan.textColor);
                if (GetComponent<TMP_Text>() != null)
                    if (GetComponent<TMP_Text>().color != GetColor(colorMan.textColor))
                        GetComponent<TMP_Text>().color = GetColor(colorMan.textColor);
                if (GetComponent<SpriteRenderer>() != null)
                    if (GetComponent<SpriteRenderer>().color != GetColor(colorMan.textColor))
                        GetComponent<SpriteRenderer>().color = GetColor(colorMan.textColor);
            }
            if (textColor2)
            {
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != GetColor(colorMan.textColor2))
                        GetComponent<Image>().color = GetColor(colorMan.textColor2);
                if (GetComponent<TMP_Text>() != null)
                    if (GetComponent<TMP_Text>().color != GetColor(colorMan.textColor2))
                        GetComponent<TMP_Text>().color = GetColor(colorMan.textColor2);
            }

            if (shadow)
            {
                // Only the alpha comes from the manager, as a 0–255 count scaled to 0–1 (for
                // example, 128 gives about 0.502); the shadow's red, green and blue are kept.
                if (GetComponent<Shadow>() != null)
                    if (GetComponent<Shadow>().effectColor.a != colorMan.shadowAlpha / 255f)
                        GetComponent<Shadow>().effectColor = new Color(GetComponent<Shadow>().effectColor.r, GetComponent<Shadow>().effectColor.g, GetComponent<Shadow>().effectColor.b, colorMan.shadowAlpha / 255f);
            }
            if (gradient)
            {
                // With the user's theme gradient on, the Image is enabled and tinted with
                // textColor2 at alpha 65 of 255, about 25 percent opacity. With it off, the Image
                // is disabled rather than recolored.
                if (theme.buttonGradient)
                {
                    // Same hex parsing as GetColor, repeated inline because GetColor always
                    // returns alpha 255.
                    byte R = Convert.ToByte(colorMan.textColor2.Substring(0, 2), 16);
                    byte G = Convert.ToByte(colorMan.textColor2.Substring(2, 2), 16);
                    byte B = Convert.ToByte(colorMan.textColor2.Substring(4, 2), 16);
                    Color32 c = new Color32(R, G, B, 65);

                    if (GetComponent<Image>() != null)
                        GetComponent<Image>().enabled = true;
                    if (GetComponent<Image>() != null)
                        if (GetComponent<Image>().color != c)
                            GetComponent<Image>().color = c;
                }
                else
                {
                    if (GetComponent<Image>() != null)
                        GetComponent<Image>().enabled = false;
                }
            }
            if (cursorOutline)
            {
                if (GetComponent<SpriteRenderer>() != null)
                    if (GetComponent<SpriteRenderer>().color != GetColor(colorMan.cursorOutline))
                        GetComponent<SpriteRenderer>().color = GetColor(colorMan.cursorOutline);
            }
            if (cursorBase)
            {
                if (GetComponent<SpriteRenderer>() != null)
                    if (GetComponent<SpriteRenderer>().color != GetColor(colorMan.cursorBase))
                        GetComponent<SpriteRenderer>().color = GetColor(colorMan.cursorBase);
            }

            if (timeLineColor)
            {
                byte R = Convert.ToByte(colorMan.timeLineColor.Substring(0, 2), 16);
                byte G = Convert.ToByte(colorMan.timeLineColor.Substring(2, 2), 16);
                byte B = Convert.ToByte(colorMan.timeLineColor.Substring(4, 2), 16);
                // The timeline tint uses the same fixed alpha of 65 as the gradient, on a sprite
                // or an Image.
                Color32 c = new Color32(R, G, B, 65);
                if (GetComponent<SpriteRenderer>() != null)
                    if (GetComponent<SpriteRenderer>().color != c)
                        GetComponent<SpriteRenderer>().color = c;
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != c)
                        GetComponent<Image>().color = c;
            }
            if (missColor)
            {
                byte R = Convert.ToByte(colorMan.missColor.Substring(0, 2), 16);
                byte G = Convert.ToByte(colorMan.missColor.Substring(2, 2), 16);
                byte B = Convert.ToByte(colorMan.missColor.Substring(4, 2), 16);
                // Full opacity on a sprite, but alpha 100 (about 39 percent) when the object has
                // an Image. If it has both components, both receive the alpha-100 color.
                float a = 255;
                if (GetComponent<Image>() != null)
                    a = 100;
                Color32 c = new Color32(R, G, B, (byte)a);
                if (GetComponent<SpriteRenderer>() != null)
                    if (GetComponent<SpriteRenderer>().color != c)
                        GetComponent<SpriteRenderer>().color = c;
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != c)
                        GetComponent<Image>().color = c;
            }
            if (missColor2)
            {
                // Same miss color as the missColor branch, but fully opaque.
                if (GetComponent<SpriteRenderer>() != null)
                    if (GetComponent<SpriteRenderer>().color != GetColor(colorMan.missColor))
                        GetComponent<SpriteRenderer>().color = GetColor(colorMan.missColor);
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != GetColor(colorMan.missColor))
                        GetComponent<Image>().color = GetColor(colorMan.missColor);
            }
            if (hitColor)
            {
                // The hitColor flag maps to the manager's perfectColor.
                if (GetComponent<SpriteRenderer>() != null)
                    if (GetComponent<SpriteRenderer>().color != GetColor(colorMan.perfectColor))
                        GetComponent<SpriteRenderer>().color = GetColor(colorMan.perfectColor);
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != GetColor(colorMan.perfectColor))
                        GetComponent<Image>().color = GetColor(colorMan.perfectColor);
            }
            if (goodColor)
            {
                if (GetComponent<SpriteRenderer>() != null)
                    if (GetComponent<SpriteRenderer>().color != GetColor(colorMan.goodColor))
                        GetComponent<SpriteRenderer>().color = GetColor(colorMan.goodColor);
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != GetColor(colorMan.goodColor))
                        GetComponent<Image>().color = GetColor(colorMan.goodColor);
            }
            if (noteColor)
            {
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != GetColor(colorMan.noteColor))
                        GetComponent<Image>().color = GetColor(colorMan.noteColor);
            }
            if (noteTextColor)
            {
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().color != GetColor(colorMan.noteTextColor))
                        GetComponent<Image>().color = GetColor(colorMan.noteTextColor);
                if (GetComponent<TMP_Text>() != null)
                    if (GetComponent<TMP_Text>().color != GetColor(colorMan.noteTextColor))
                        GetComponent<TMP_Text>().color = GetColor(colorMan.noteTextColor);
            }

            if (background)
            {
                // Swaps the sprite itself instead of a color, comparing by reference.
                if (GetComponent<SpriteRenderer>() != null)
                    if (GetComponent<SpriteRenderer>().sprite != colorMan.background)
                        GetComponent<SpriteRenderer>().sprite = colorMan.background;
                if (GetComponent<Image>() != null)
                    if (GetComponent<Image>().sprite != colorMan.background)
                        GetComponent<Image>().sprite = colorMan.background;
            }

            // An object flagged particle is deactivated while the manager's particles setting is
            // off. Whenever that setting is on, the else branch activates this object, whether or
            // not particle is set.
            if (particle && !colorMan.particles)
            {
                gameObject.SetActive(false);
            }
            else if (colorMan.particles)
                gameObject.SetActive(true);

            if (boxColorTheme)
            {
                // Theme flags read from the PresetButton's theme instead of the manager, so the
                // object shows that preset's colors rather than the active ones.
                if (themeButton != null)
                {
                    if (GetComponent<Image>() != null)
                        if (GetComponent<Image>().color != GetColor(themeButton.theme.boxColor))
                            GetComponent<Image>().color = GetColor(themeButton.theme.boxColor);
                    if (GetComponent<TMP_Text>() != null)
                        if (GetComponent<TMP_Text>().color != GetColor(themeButton.theme.boxColor))
                            GetComponent<TMP_Text>().color = GetColor(themeButton.theme.boxColor);
                }
            }
            if (buttonColorTheme)
            {
                if (themeButton != null)
                {
                    if (GetComponent<Image>() != null)
                        if (GetComponent<Image>().color != GetColor(themeButton.theme.buttonColor))
                            GetComponent<Image>().color = GetColor(themeButton.theme.buttonColor);
                    if (GetComponent<TMP_Text>() != null)
                        if (GetComponent<TMP_Text>().color != GetColor(themeButton.theme.buttonColor))
                            GetComponent<TMP_Text>().color = GetColor(themeButton.theme.buttonColor);
                }
            }
            if (textColor2Theme)
            {
                if (themeButton != null)
                {
                    if (GetComponent<Image>() != null)
                        if (GetComponent<Image>().color != GetColor(themeButton.theme.textColor2))
                            GetComponent<Image>().color = GetColor(themeButton.theme.textColor2);
                    if (GetComponent<TMP_Text>() != null)
                        if (GetComponent<TMP_Text>().color != GetColor(themeButton.theme.textColor2))
                            GetComponent<TMP_Text>().color = GetColor(themeButton.theme.textColor2);
                }
            }
            // Same as the gradient branch above, except that the tint comes from the preset's
            // textColor2. The on/off decision still follows the user's loaded theme.
            if (gradientTheme && themeButton != null)
            {
                if (theme.buttonGradient)
                {
                    byte R = Convert.ToByte(themeButton.theme.textColor2.Substring(0, 2), 16);
                    byte G = Convert.ToByte(themeButton.theme.textColor2.Substring(2, 2), 16);
                    byte B = Convert.ToByte(themeButton.theme.textColor2.Substring(4, 2), 16);
                    Color32 c = new Color32(R, G, B, 65);

                    if (GetComponent<Image>() != null)
                        GetComponent<Image>().enabled = true;
                    if (GetComponent<Image>() != null)
                        if (GetComponent<Image>().color != c)
                            GetComponent<Image>().color = c;
                }
                else
                {
                    if (GetComponent<Image>() != null)
                        GetComponent<Image>().enabled = false;
                }
            }

            if (uiScale)
            {
                // Both scale flags write a uniform localScale. If both are set, cursorSize runs
                // second and its value is the one kept. For example, uiScale 1.25 gives (1.25,
                // 1.25, 1.25).
                transform.localScale = new Vector3(colorMan.userSettings.uiScale, colorMan.userSettings.uiScale, colorMan.userSettings.uiScale);
            }
            if (cursorSize)
            {
                transform.localScale = new Vector3(colorMan.userSettings.cursorSize, colorMan.userSettings.cursorSize, colorMan.userSettings.cursorSize);
            }
            if (saturation)
            {
                // Expects a PostProcessVolume on this same object whose profile holds a
                // ColorGrading override; the user's saturation is written to the settings it
                // returns.
                gameObject.GetComponent<PostProcessVolume>().profile.TryGetSettings(out ColorGrading colorGrading);
                colorGrading.saturation.value = colorMan.userSettings.saturation;
            }
        }
    }
    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        // The hover sound plays only on objects carrying one of the theme flags, and only when an
        // AudioSource is attached to the same object.
        if (boxColorTheme || buttonColorTheme || textColor2Theme)
        {
            if (GetComponent<AudioSource>() != null)
            {
                GetComponent<AudioSource>().Play();
            }
        }
    }
    /// <summary>
    /// Reads the first six characters as RRGGBB hex pairs and returns an opaque color; for example,
    /// "FF8000" gives (255, 128, 0, 255). A shorter string makes Substring throw, and non-hex
    /// characters make Convert.ToByte throw, which aborts the rest of UpdateColor.
    /// </summary>
    private Color32 GetColor(string colorName)
    {
        byte R = Convert.ToByte(colorName.Substring(0, 2), 16);
        byte G = Convert.ToByte(colorName.Substring(2, 2), 16);
        byte B = Convert.ToByte(colorName.Substring(4, 2), 16);
        return new Color32(R, G, B, 255);
    }
}
