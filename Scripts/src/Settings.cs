/*
 * Drives a settings screen: it loads saved user settings and theme info into sliders, labels and
 * toggles, holds the user's edits as pending values, and writes them back only when the changes
 * are applied. Start and SetAllSettings fill the controls through the SetSettings methods. The
 * On...Change and Toggle handlers update the pending fields and show the apply button, whose
 * active state doubles as the unsaved-changes flag that OpenPanel checks before switching panels.
 * ApplySettings copies everything back through the Assign methods, saves, and refreshes other
 * scene components. The same class also fades sub-panels in and out, adds backgrounds, exports
 * themes and mirrors Last.fm login state through two event handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

// Main settings file

public class Settings : MonoBehaviour
{
    /// <summary>
    /// Tab panels, indexed in the same order as panelButton; OpenPanel shows exactly one of them.
    /// </summary>
    public GameObject[] panels;
    /// <summary>
    /// Index of the visible panel, re-asserted every frame in Update so its tab button stays
    /// highlighted.
    /// </summary>
    private int panelOpen;
    /// <summary>
    /// Pending disable coroutine for each sub-panel closed through ClosePanel2, kept so OpenPanel2
    /// can cancel it if the panel is reopened within the fade.
    /// </summary>
    private readonly Dictionary<GameObject, Coroutine> panelClosings = new();
    public Animator[] panelButton;
    public Slider scrollSpeedSlider;
    public TMP_Text scrollSpeedText;
    /// <summary>
    /// Filled in Start from the settings manager, so any value set in the inspector would be
    /// overwritten.
    /// </summary>
    [HideInInspector]
    public PriveRex.UserSettings userSettings;
    /// <summary>
    /// Twelve swatches whose indexes 0 to 11 map to theme colour fields in a fixed order;
    /// SetSettingsColors and AssignColors must keep the same order.
    /// </summary>
    public Image[] colors;
    /// <summary>
    /// Its active state marks unsaved changes: every edit handler turns it on, and applying or
    /// discarding turns it off.
    /// </summary>
    public GameObject applyButton;
    public GameObject presetsPanel;
    // Background stuff
    public GameObject bgPanel;
    public GameObject newBgPanel;
    public GameObject exportPanel;
    public GameObject presetButtonPref;
    public Transform presetContentHolder;
    public GameObject backgroundButtonPref;
    public Transform bgContentHolder;
    public List<string> presets;
    /// <summary>
    /// Background chosen on the screen, read back from the theme by SetSettingsBackground and
    /// RevertBackground and applied by AssignBackground.
    /// </summary>
    public string bgPath;
    /// <summary>
    /// Image path picked in the file dialog but not yet added; cleared by ResetAllPathStrings
    /// whenever a sub-panel closes.
    /// </summary>
    public string newBgPath;
    public TMP_Text newBgFileName;
    public TMP_InputField themeNameText;
    public AudioMixerGroup musicGroup;
    public AudioMixerGroup sfxGroup;
    /// <summary>
    /// This field and the volume fields below hold the pending values from their sliders' handlers;
    /// the Assign methods copy them into userSettings.
    /// </summary>
    public float fpsCap = 240f;
    public TMP_Text fpsCapText;
    public Slider fpsCapSlider;
    public float saturation = 100f;
    public TMP_Text saturationText;
    public Slider saturationSlider;
    public float musicVolume = 1f;
    public float sfxVolume = 1f;
    public TMP_Text musicText;
    public TMP_Text sfxText;
    public Slider musicSlider;
    public Slider sfxSlider;
    public float songOffset;
    public TMP_Text offsetText;
    public Slider offsetSlider;
    public Slider shadowAlphaSlider;
    public TMP_Text shadowAlphaText;
    public Slider uiScaleSlider;
    public TMP_Text uiScaleText;
    public bool buttonGradient;
    public Animator buttonGradientToggle;
    public bool backgroundShake;
    public Animator backgroundShakeToggle;
    public bool deleteNote;
    public Animator deleteNoteToggle;
    public bool particles;
    public Animator particlesToggle;
    public bool systemCursor;
    public bool scrobble;
    public bool scrobbleOnDeath;
    public Animator systemCursorToggle;
    public Slider cursorSizeSlider;
    public TMP_Text cursorSizeText;
    public GameObject cursorSizeText2;
    public TMP_InputField usernameInput;
    public TMP_InputField passwordInput;
    public TMP_Text usernameText;
    public RawImage profileImage;
    public GameObject loginButton;
    public GameObject logoutButton;
    public GameObject scrobbleToggle;
    public GameObject scrobbleOnDeathToggle;
    public Animator scrobbleToggleAnim;
    public Animator scrobbleOnDeathToggleAnim;
    public GameObject loadingIcon;
    /// <summary>
    /// Panel the user last asked for, kept so ApplyChanges and DiscardChanges can open it after the
    /// unsaved-changes popup.
    /// </summary>
    int lastClickedPanel;
    public UnityEvent LogoutLastFMEvent;
    public UnityEvent discardChangesEvent;
    public UnityEvent applyEvent;
    public UnityEvent cancelEvent;
    public CallFunctionWithKey backButton;
    public CallFunctionWithKey themeBackButton;
    void Start()
    {
        // Settings must be loaded before OpenPanel, because OpenPanel reads userSettings through
        // SetAllSettings.
        userSettings = PriveRex.SettingsManager.LoadUserSettingsOrDefault();
        OpenPanel(0);
        SetSettingsScrollSpeed();
        SetSettingsOffset();
        SetSettingsShadowAlpha();
        SetSettingsUiScale();
        SetSettingsCursorSize();
        SetSettingsFpsCap();
        SetSettingsSaturation();
        SetSettingsVolume();
        SetSettingsColors();
        SetSettingsBackground();
        SetSettingsButtonGradient();
        SetSettingsBackgroundShake();
        SetSettingsDeleteNote();
        SetSettingsParticles();
        SetSettingsSystemCursor();
        SetSettingsScrobble();
        SetSettingsScrobbleOnDeath();

        // These Assign calls push the pending values into userSettings and, for the two volumes,
        // into the audio mixer; they are not saved here.
        AssignFpsCap();
        AssignSaturation();
        AssignMusic();
        AssignSfx();
        UpdateBackgrounds();
        UpdatePresets();
        // Each handler is removed before it is added, so running this again on the same instance
        // still leaves one subscription per handler.
        FindObjectOfType<ColorManager>().lfm.LoginStatusChange -= LoginStatusChange;
        FindObjectOfType<ColorManager>().lfm.GotProfilePicture -= GotProfilePicture;
        FindObjectOfType<ColorManager>().lfm.LoginStatusChange += LoginStatusChange;
        FindObjectOfType<ColorManager>().lfm.GotProfilePicture += GotProfilePicture;
    }
    void OnDestroy()
    {
        // The Last.fm client outlives this screen, so its handlers are removed with it.
        ColorManager.instance.lfm.LoginStatusChange -= LoginStatusChange;
        ColorManager.instance.lfm.GotProfilePicture -= GotProfilePicture;
    }
    /// <summary>
    /// Rebuilds the preset list and one button per theme name reported by the theme manager.
    /// </summary>
    public void UpdatePresets()
    {
        presets.Clear();    
        foreach(Transform p in presetContentHolder)
        {
            // Destroy is deferred to the end of the frame, so the old buttons still exist while
            // the new ones are created.
            Destroy(p.gameObject);
        }
        foreach(string t in DalsaVia.ThemeManager.GetThemeNames())
        {
            presets.Add(t);
        }
        foreach (string theme in presets)
        {
            GameObject t = Instantiate(presetButtonPref, presetContentHolder);
            t.GetComponent<PresetButton>().themeName = theme;
            t.GetComponent<PresetButton>().nameText.text = theme;
        }
    }
    /// <summary>
    /// Removes every background button except the first child of the holder, then adds one per
    /// stored background path.
    /// </summary>
    public void UpdateBackgrounds()
    {
        foreach (Transform p in bgContentHolder)
        {
            // Destroy is deferred, so GetChild(0) stays the same object for the whole loop.
            if(p != bgContentHolder.GetChild(0))
            {
                Destroy(p.gameObject);
            }
        }
        foreach (string background in EverlyBackgroundManager.BackgroundManager.GetBackgroundPaths())
        {
            GameObject g = Instantiate(backgroundButtonPref, bgContentHolder);
            // The BackgroundButton component sits on the prefab's first child, not on its root.
            g.transform.GetChild(0).GetComponent<BackgroundButton>().path = background;
        }
    }
    /// <summary>
    /// The animator bools are set from the fields every frame, so toggles follow any change from a
    /// toggle, revert or login without a separate refresh.
    /// </summary>
    void Update()
    {
        panelButton[panelOpen].SetBool("Active", true);

        buttonGradientToggle.SetBool("Active", buttonGradient);
        backgroundShakeToggle.SetBool("Active", backgroundShake);
        deleteNoteToggle.SetBool("Active", deleteNote);
        particlesToggle.SetBool("Active", particles);
        systemCursorToggle.SetBool("Active", systemCursor);
        scrobbleToggleAnim.SetBool("Active", scrobble);
        scrobbleOnDeathToggleAnim.SetBool("Active", scrobbleOnDeath);
        
        // The scrobble-on-death toggle is shown only while the scrobble toggle is visible (which
        // UpdateLoginStatus ties to being logged in) and scrobbling is on.
        if(scrobbleToggle.active == true && scrobble == true)
        {
            scrobbleOnDeathToggle.SetActive(true);
        }
        else
        {
            scrobbleOnDeathToggle.SetActive(false);
        }

        // Cursor size only applies to the game's own cursor, so its label and slider are hidden
        // while the system cursor is used.
        if(systemCursor == false)
        {
            cursorSizeText2.SetActive(true);
            cursorSizeSlider.gameObject.SetActive(true);
        }
        else
        {
            cursorSizeText2.SetActive(false);
            cursorSizeSlider.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Copies all pending values into userSettings and the theme, saves the settings, then
    /// refreshes the scene. The theme-based Assign methods save theme info on their own, so the
    /// theme is written before SaveUserSettings runs.
    /// </summary>
    public void ApplySettings()
    {
        AssignScrollSpeed();
        AssignOffset();
        AssignShadowAlpha();
        AssignUiScale();
        AssignCursorSize();
        AssignFpsCap();
        AssignSaturation();
        AssignMusic();
        AssignSfx();
        AssignColors();
        AssignBackground();
        AssignButtonGradient();
        AssignBackgroundShake();
        AssignDeleteNote();
        AssignParticles();
        AssignSytemCursor();
        AssignScrobble();
        AssignScrobbleOnDeath();

        PriveRex.SettingsManager.SaveUserSettings(userSettings);
        // ColorManager reloads after saving so it reads the new values.
        FindObjectOfType<ColorManager>().LoadSettings();
        FindObjectOfType<ColorManager>().SetBackground(); // Makes sure the background updates.
        foreach(ChangeUiColor p in FindObjectsOfType<ChangeUiColor>())
        {
            p.UpdateColor();
        }
        foreach (OpenColorPicker o in FindObjectsOfType<OpenColorPicker>())
        {
            // Start is called directly to make the colour pickers and cursor reinitialise from the
            // saved values.
            o.Start();
        }

        if (FindObjectOfType<MouseCursor>() != null)
        {
            FindObjectOfType<MouseCursor>().Start();
        }

        // Hiding the apply button clears the unsaved-changes flag, so the next OpenPanel switches
        // panels without a popup.
        applyButton.SetActive(false);
    }
    public void SetSettingsScrollSpeed()
    {
        scrollSpeedSlider.value = userSettings.scrollSpeed;
        // The label rounds to one decimal, e.g. 7.46 shows as 7.5.
        scrollSpeedText.text = (System.Math.Round(scrollSpeedSlider.value, 1)).ToString();
    }
    public void SetSettingsOffset()
    {
        offsetSlider.value = userSettings.songOffset;
        offsetText.text = (System.Math.Round(offsetSlider.value, 2)).ToString();
    }
    public void SetSettingsShadowAlpha()
    {
        DalsaVia.ThemeInfo userInfo = DalsaVia.ThemeManager.LoadUserThemeInfo();
        shadowAlphaSlider.value = userInfo.shadowAlpha;
        // The label is the value truncated to an integer, e.g. 63.9 shows as 63.
        shadowAlphaText.text = (int)shadowAlphaSlider.value + "";
    }
    public void SetSettingsUiScale()
    {
        uiScaleSlider.value = userSettings.uiScale;
        uiScaleText.text = (System.Math.Round(uiScaleSlider.value, 2)).ToString();
    }
    public void SetSettingsCursorSize()
    {
        cursorSizeSlider.value = userSettings.cursorSize;
        cursorSizeText.text = (System.Math.Round(cursorSizeSlider.value, 2)).ToString();
    }
    public void SetSettingsFpsCap()
    {
        // The slider shows the saved value; the pending fpsCap field changes only through
        // OnFpsCapValueChange.
        fpsCapSlider.value = userSettings.fpsCap;
        fpsCapText.text = userSettings.fpsCap + "";
    }
    public void SetSettingsSaturation()
    {
        saturationSlider.value = userSettings.saturation;
        saturationText.text = userSettings.saturation + "";
    }
    public void SetSettingsVolume()
    {
        musicSlider.value = userSettings.musicVol;
        // The labels show a percentage truncated to an integer, e.g. a volume of 0.756 shows as
        // 75.
        musicText.text = ((int)(userSettings.musicVol * 100)) + "";
        sfxSlider.value = userSettings.sfxVol;
        sfxText.text = ((int)(userSettings.sfxVol * 100)) + "";
    }
    public void SetSettingsColors()
    {
        // Each swatch is set from the hex string stored in the theme, in the same index order that
        // AssignColors writes back.
        DalsaVia.ThemeInfo userInfo = DalsaVia.ThemeManager.LoadUserThemeInfo();
        colors[0].color = DalsaVia.ThemeManager.HexToColor(userInfo.boxColor);
        colors[1].color = DalsaVia.ThemeManager.HexToColor(userInfo.buttonColor);
        colors[2].color = DalsaVia.ThemeManager.HexToColor(userInfo.textColor);
        colors[3].color = DalsaVia.ThemeManager.HexToColor(userInfo.textColor2);
        colors[4].color = DalsaVia.ThemeManager.HexToColor(userInfo.cursorOutline);
        colors[5].color = DalsaVia.ThemeManager.HexToColor(userInfo.cursorBase);
        colors[6].color = DalsaVia.ThemeManager.HexToColor(userInfo.timelineColor);
        colors[7].color = DalsaVia.ThemeManager.HexToColor(userInfo.perfectColor);
        colors[8].color = DalsaVia.ThemeManager.HexToColor(userInfo.goodColor);
        colors[9].color = DalsaVia.ThemeManager.HexToColor(userInfo.missColor);
        colors[10].color = DalsaVia.ThemeManager.HexToColor(userInfo.noteColor);
        colors[11].color = DalsaVia.ThemeManager.HexToColor(userInfo.noteTextColor);
    }
    public void SetSettingsBackground()
    {
        DalsaVia.ThemeInfo userInfo = DalsaVia.ThemeManager.LoadUserThemeInfo();
        // The background path comes from the theme info, not from userSettings.
        bgPath = DalsaVia.ThemePaths.GetBackgroundPath(userInfo);
    }
    public void SetSettingsButtonGradient()
    {
        DalsaVia.ThemeInfo userInfo = DalsaVia.ThemeManager.LoadUserThemeInfo();
        // Button gradient is stored in the theme info, unlike the other toggles, which live in
        // userSettings.
        buttonGradient = userInfo.buttonGradient;
    }
    public void SetSettingsBackgroundShake()
    {
        backgroundShake = userSettings.backgroundShake;
    }
    public void SetSettingsDeleteNote()
    {
        deleteNote = userSettings.deleteNote;
    }
    public void SetSettingsParticles()
    {
        particles = userSettings.particles;
    }
    public void SetSettingsSystemCursor()
    {
        systemCursor = userSettings.systemCursor;
    }
    public void SetSettingsScrobble()
    {
        scrobble = userSettings.scrobble;
    }
    public void SetSettingsScrobbleOnDeath()
    {
        scrobbleOnDeath = userSettings.scrobbleOnDeath;
    }
    /// <summary>
    /// Loads, changes and saves the theme info at once, independently of the SaveUserSettings call
    /// in ApplySettings.
    /// </summary>
    void AssignButtonGradient()
    {
        DalsaVia.ThemeInfo userInfo = DalsaVia.ThemeManager.LoadUserThemeInfo();
        userInfo.buttonGradient = buttonGradient;
        DalsaVia.ThemeManager.SaveThemeInfo(userInfo);
    }
    void AssignBackgroundShake()
    {
        userSettings.backgroundShake = backgroundShake;
    }
    void AssignDeleteNote()
    {
        userSettings.deleteNote = deleteNote;
    }
    void AssignParticles()
    {
        userSettings.particles = particles;
    }
    void AssignSytemCursor()
    {
        userSettings.systemCursor = systemCursor;
    }
    void AssignScrobble()
    {
        userSettings.scrobble = scrobble;
    }
    void AssignScrobbleOnDeath()
    {
        userSettings.scrobbleOnDeath = scrobbleOnDeath;
    }
    /// <summary>
    /// Each toggle only flips its pending field and marks unsaved changes; Update redraws the
    /// animator and ApplySettings stores the value.
    /// </summary>
    public void ToggleButtonGradient()
    {
        if (buttonGradient == true)
        {
            buttonGradient = false;
        }
        else
        {
            buttonGradient = true;
        }
        applyButton.SetActive(true);
    }
    public void ToggleBackgroundShake()
    {
        if (backgroundShake == true)
        {
            backgroundShake = false;
        }
        else
        {
            backgroundShake = true;
        }
        applyButton.SetActive(true);
    }
    public void ToggleDeleteNote()
    {
        if (deleteNote == true)
        {
            deleteNote = false;
        }
        else
        {
            deleteNote = true;
        }
        applyButton.SetActive(true);
    }
    public void ToggleParticles()
    {
        if (particles == true)
        {
            particles = false;
        }
        else
        {
            particles = true;
        }
        applyButton.SetActive(true);
    }
    public void ToggleSystemCursor()
    {
        if (systemCursor == true)
        {
            systemCursor = false;
        }
        else
        {
            systemCursor = true;
        }

        applyButton.SetActive(true);
    }
    public void ToggleScrobble()
    {
        if (scrobble == true)
        {
            scrobble = false;
        }
        else
        {
            scrobble = true;
            // Turning scrobbling on also turns scrobble-on-death on and fades its toggle in, since
            // Update has just made it visible.
            scrobbleOnDeath = true;
            FadeMenu(1f, scrobbleOnDeathToggle.transform, 0.35f);
        }

        applyButton.SetActive(true);
    }
    public void ToggleScrobbleOnDeath()
    {
        if (scrobbleOnDeath == true)
        {
            scrobbleOnDeath = false;
        }
        else
        {
            scrobbleOnDeath = true;
        }

        applyButton.SetActive(true);
    }
    void AssignScrollSpeed()
    {
        userSettings.scrollSpeed = scrollSpeedSlider.value;
    }
    void AssignOffset()
    {
        // Parses the label rather than reading the slider, so the stored offset keeps the label's
        // two-decimal rounding, e.g. slider 0.128 gives label 0.13 and stores 0.13.
        userSettings.songOffset = float.Parse(offsetText.text);
    }
    void AssignShadowAlpha()
    {
        DalsaVia.ThemeInfo userInfo = DalsaVia.ThemeManager.LoadUserThemeInfo();
        // Stored truncated to an integer, matching what the label shows.
        userInfo.shadowAlpha = (int)shadowAlphaSlider.value;
        DalsaVia.ThemeManager.SaveThemeInfo(userInfo);
    }
    void AssignUiScale()
    {
        userSettings.uiScale = uiScaleSlider.value;
    }
    void AssignCursorSize()
    {
        userSettings.cursorSize = cursorSizeSlider.value;
    }
    void AssignFpsCap()
    {
        userSettings.fpsCap = fpsCap;
    }
    void AssignSaturation()
    {
        userSettings.saturation = saturation;
    }
    void AssignMusic()
    {
        userSettings.musicVol = musicVolume;
        // Converts a linear slider value to decibels: 1 gives 0 dB, 0.5 about -6 dB and 0.1 gives
        // -20 dB; a value of 0 gives negative infinity.
        musicGroup.audioMixer.SetFloat("Music Volume", Mathf.Log10(musicVolume) * 20);
    }
    void AssignSfx()
    {
        userSettings.sfxVol = sfxVolume;
        sfxGroup.audioMixer.SetFloat("SFX Volume", Mathf.Log10(sfxVolume) * 20);
    }
    /// <summary>
    /// Writes all twelve swatches back as hex strings in the same index order SetSettingsColors
    /// reads, saves the theme, then recolours every ChangeUiColor in the scene.
    /// </summary>
    void AssignColors()
    {
        DalsaVia.ThemeInfo userInfo = DalsaVia.ThemeManager.LoadUserThemeInfo();
        userInfo.boxColor = DalsaVia.ThemeManager.ColorToHex(colors[0].color);
        userInfo.buttonColor = DalsaVia.ThemeManager.ColorToHex(colors[1].color);
        userInfo.textColor = DalsaVia.ThemeManager.ColorToHex(colors[2].color);
        userInfo.textColor2 = DalsaVia.ThemeManager.ColorToHex(colors[3].color);
        userInfo.cursorOutline = DalsaVia.ThemeManager.ColorToHex(colors[4].color);
        userInfo.cursorBase = DalsaVia.ThemeManager.ColorToHex(colors[5].color);
        userInfo.timelineColor = DalsaVia.ThemeManager.ColorToHex(colors[6].color);
        userInfo.perfectColor = DalsaVia.ThemeManager.ColorToHex(colors[7].color);
        userInfo.goodColor = DalsaVia.ThemeManager.ColorToHex(colors[8].color);
        userInfo.missColor = DalsaVia.ThemeManager.ColorToHex(colors[9].color);
        userInfo.noteColor = DalsaVia.ThemeManager.ColorToHex(colors[10].color);
        userInfo.noteTextColor = DalsaVia.ThemeManager.ColorToHex(colors[11].color);
        DalsaVia.ThemeManager.SaveThemeInfo(userInfo);
        foreach (ChangeUiColor p in FindObjectsOfType<ChangeUiColor>())
        {
            p.UpdateColor();
        }
    }
    void AssignBackground()
    {
        // Applies the chosen background to the user theme, then reloads ColorManager so it uses
        // it.
        DalsaVia.ThemeManager.ApplyBackgroundToUserTheme(bgPath);
        FindObjectOfType<ColorManager>().LoadSettings();
    }
    /// <summary>
    /// Callback type that receives the path chosen in the image file dialog.
    /// </summary>
    delegate void HandleImageFunction(string path);
    public void ApplyChanges()
    {
        // ApplySettings hides the apply button first, so this OpenPanel call passes its
        // unsaved-changes check.
        ApplySettings();
        OpenPanel(lastClickedPanel);
    }
    /// <summary>
    /// The apply button is hidden before OpenPanel so the popup does not appear again; the controls
    /// are then reloaded from the saved values.
    /// </summary>
    public void DiscardChanges()
    {
        applyButton.SetActive(false);
        OpenPanel(lastClickedPanel);
        SetAllSettings();
    }
    /// <summary>
    /// Same discard as DiscardChanges, but returns to the main menu instead of opening a tab.
    /// </summary>
    public void DiscardChanges2()
    {
        applyButton.SetActive(false);
        FindObjectOfType<MainMenu>().Menu();
        SetAllSettings();
    }
    public void PopupApply()
    {
        PopupManager pm = FindObjectOfType<PopupManager>();
        // The three buttons raise UnityEvents wired in the inspector; the popup is 800 by 400.
        pm.InstantiatePopup("Save settings?", "You have unsaved changes,\ndo you wish to save them?", new NotificationButton[]{
            new NotificationButton("Yes", applyEvent),
            new NotificationButton("No", discardChangesEvent),
            new NotificationButton("Cancel", cancelEvent)}, new Vector2(800, 400));

        backButton.enabled = false; // Disable backbutton if there is a popup.
    }
    /// <summary>
    /// Reloads every control and pending field from the saved settings and theme; colours and
    /// background are reverted through their own methods.
    /// </summary>
    void SetAllSettings()
    {
        SetSettingsScrollSpeed();
        SetSettingsOffset();
        SetSettingsShadowAlpha();
        SetSettingsUiScale();
        SetSettingsCursorSize();
        SetSettingsFpsCap();
        SetSettingsSaturation();
        SetSettingsVolume();
        SetSettingsButtonGradient();
        SetSettingsBackgroundShake();
        SetSettingsDeleteNote();
        SetSettingsParticles();
        SetSettingsSystemCursor();
        SetSettingsScrobble();
        SetSettingsScrobbleOnDeath();

        RevertColors();
        RevertBackground();
    }
    /// <summary>
    /// Switches tabs, unless there are unsaved changes: then it only records the requested index
    /// and asks the user, leaving ApplyChanges or DiscardChanges to open that index later.
    /// </summary>
    public void OpenPanel(int index)
    {
        lastClickedPanel = index;

        if(applyButton.active == true)
        {
            PopupApply();
            return;
        }

        // Opening a tab always reloads the controls from the saved values, so edits that were
        // never applied are dropped.
        SetAllSettings();
        applyButton.SetActive(false);
        UpdateLoginStatus();
        panelOpen = index;
        foreach (GameObject p in panels)
        {
            p.SetActive(false);
            // Every panel's graphics are set to zero alpha at once, so the chosen panel fades from
            // invisible to full over 0.35 seconds.
            FadeMenu(0f, p.transform, 0);
        }
        panels[index].SetActive(true);
        FadeMenu(1f, panels[index].transform, 0.35f);
        foreach (Animator animator in panelButton)
        {
            animator.SetBool("Active", false);
        }
        panelButton[index].SetBool("Active", true);

        // These two controls may have been hidden by Update, so they are faded back to full alpha
        // along with the panel.
        FadeMenu(1f, scrobbleOnDeathToggle.transform, 0.35f);
        FadeMenu(1f, cursorSizeSlider.transform, 0.35f);
    }
        

    /// <summary>
    /// Closes any open colour pickers and resets the swatches to the saved theme colours.
    /// </summary>
    public void RevertColors()
    {
        foreach (FlexibleColorPicker f in FindObjectsOfType<FlexibleColorPicker>())
        {
            f.gameObject.SetActive(false);
        }
        SetSettingsColors();
        applyButton.SetActive(false);
    }
    public void RevertBackground()
    {
        DalsaVia.ThemeInfo userInfo = DalsaVia.ThemeManager.LoadUserThemeInfo();
        bgPath = DalsaVia.ThemePaths.GetBackgroundPath(userInfo);
    }
    /// <summary>
    /// Cross-fades every Graphic under t, including t itself; a time of 0 sets the alpha at once,
    /// and unscaled time keeps the fade running while the game is paused.
    /// </summary>
    void FadeMenu(float alpha, Transform t, float time)
    {
        foreach (Graphic p in t.GetComponentsInChildren<Graphic>())
        {
            p.CrossFadeAlpha(alpha, time, true);
        }
    }
    public void OnScrollSpeedChange(float value)
    {
        scrollSpeedText.text = (System.Math.Round(value, 1)).ToString();
        applyButton.SetActive(true);
    }
    public void OnOffsetValueChange(float value)
    {
        // Two decimals here matter beyond display, because AssignOffset stores the parsed label.
        offsetText.text = (System.Math.Round(value, 2)).ToString();
        applyButton.SetActive(true);
        
    }
    public void OnShadowAlphaChange(float value)
    {
        shadowAlphaText.text = (int)value + "";
        applyButton.SetActive(true);
    }
    public void OnUiScaleChange(float value)
    {
        uiScaleText.text = (System.Math.Round(value, 2)).ToString();
        applyButton.SetActive(true);
    }
    public void OnCursorSizeChange(float value)
    {
        cursorSizeText.text = (System.Math.Round(value, 2)).ToString();
        applyButton.SetActive(true);
    }
    public void OpenNewBackground()
    {
        StartCoroutine(PanelFadeSwitch());
    }
    /// <summary>
    /// Sets the panel fully visible, fades it out over 0.15 seconds, and lets PanelFadeSwitch2 turn
    /// it off and bring the background panel back.
    /// </summary>
    public void CloseNewBackground()
    {
        FadeMenu(1f, newBgPanel.transform, 0f);
        newBgPanel.SetActive(true);
        FadeMenu(0f, newBgPanel.transform, 0.15f);
        StartCoroutine(PanelFadeSwitch2());
    }
    /// <summary>
    /// The 2 by 2 texture is a placeholder; LoadImage replaces its size and pixels with the decoded
    /// file.
    /// </summary>
    Texture2D LoadTextureFromFile(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(bytes);
        return texture;
    }
    public void AddNewBackground()
    {
        EverlyBackgroundManager.BackgroundManager.AddBackground(newBgPath);
        CloseNewBackground();
        // Invoke finds the method by its name string, so renaming UpdateBackgrounds breaks this
        // call; the list is rebuilt half a second later.
        Invoke("UpdateBackgrounds", 0.5f);
    }
    public void ExportTheme()
    {
        // Saves the current user theme under the typed name, then rebuilds the presets so it
        // appears in the list.
        DalsaVia.ThemeManager.SaveUserThemeAs(themeNameText.text);
        ClosePanel2(exportPanel);
        UpdatePresets();
    }
    public void OpenPanel2(GameObject panel)
    {
        // Alpha goes to zero first so the panel fades in from invisible instead of popping in.
        FadeMenu(0f, panel.transform, 0f);
        // A close still waiting to turn the panel off is cancelled.
        if (panelClosings.TryGetValue(panel, out Coroutine closing)) StopCoroutine(closing);
        panel.SetActive(true);
        FadeMenu(1f, panel.transform, 0.15f);
    }
    /// <summary>
    /// Fades the panel out over 0.15 seconds and turns it off when the fade ends; it also clears
    /// the pending new background path.
    /// </summary>
    public void ClosePanel2(GameObject panel)
    {
        ResetAllPathStrings();
        FadeMenu(1f, panel.transform, 0f);
        panel.SetActive(true);
        FadeMenu(0f, panel.transform, 0.15f);
        // The coroutine is stored per panel, replacing any earlier entry, so OpenPanel2 can stop
        // it.
        panelClosings[panel] = StartCoroutine(PanelDisabling());
        IEnumerator PanelDisabling()
        {
            // Waits exactly as long as the fade, so the panel turns off once it is fully
            // transparent.
            yield return new WaitForSeconds(0.15f);
            panel.SetActive(false);
        }
    }
    void ResetAllPathStrings()
    {
        newBgPath = string.Empty;
        newBgFileName.text = "File not selected.";
    }
    void OpenFileBrowserImage(HandleImageFunction func)
    {
        AnotherFileBrowser.Windows.FileBrowser fb = new AnotherFileBrowser.Windows.FileBrowser();

        AnotherFileBrowser.Windows.BrowserProperties props = new AnotherFileBrowser.Windows.BrowserProperties();
        // The filter is a description, a bar, then the semicolon-separated patterns the dialog
        // lets the user pick.
        props.filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
        props.filterIndex = 0;

        fb.OpenFileBrowser(props, path =>
        {
            func.Invoke(path);
        });
    }
    public void GetNewBgImage()
    {
        // The system cursor is shown so the file dialog can be used even when the game draws its
        // own cursor.
        Cursor.visible = true;
        OpenFileBrowserImage(path =>
        {
            newBgPath = path;
            newBgFileName.text = Path.GetFileName(path);

            // The system cursor is hidden again after the dialog when the game draws its own
            // cursor.
            if(userSettings.systemCursor == false)
            {
                Cursor.visible = false;
            }
        });
    }
    public void OnFpsCapValueChange(float value)
    {
        fpsCap = value;
        // A cap of 0 is shown as Unlimited instead of a number.
        if (fpsCap == 0)
        {
            fpsCapText.text = "Unlimited";
        }
        else
        {
            fpsCapText.text = value + "";
        }
        applyButton.SetActive(true);
    }
    public void OnSaturationValueChange(float value)
    {
        // Saturation is truncated to a whole number, e.g. 57.8 becomes 57 in both the field and
        // the label.
        saturation = (int)value;
        saturationText.text = (int)value + "";
        applyButton.SetActive(true);
    }
    public void OnMusicValueChange(float value)
    {
        musicVolume = value;
        musicText.text = ((int)(value * 100)) + "";
        applyButton.SetActive(true);
    }
    public void OnSfxValueChange(float value)
    {
        sfxVolume = value;
        sfxText.text = ((int)(value * 100)) + "";
        applyButton.SetActive(true);
    }
    /// <summary>
    /// Enabling scrobbling here is saved at once, not left pending for ApplySettings; the login
    /// result comes back through LoginStatusChange.
    /// </summary>
    public void LoginToLastFM()
    {
        FindObjectOfType<ColorManager>().lfm.Login(usernameInput.text, passwordInput.text);
        scrobble = true;
        userSettings.scrobble = true;
        scrobbleOnDeath = true;
        userSettings.scrobbleOnDeath = true;
        PriveRex.SettingsManager.SaveUserSettings(userSettings);
        // The loading icon stays on until DownloadImage gets the profile picture.
        loadingIcon.SetActive(true);
    }
    public void LogoutLastFMPopup()
    {
        PopupManager pm = FindObjectOfType<PopupManager>();
        pm.InstantiatePopup("Log out?", "Are you sure you want to logout of your LastFM account?", new NotificationButton[] {
            new NotificationButton("Yes", LogoutLastFMEvent),
            new NotificationButton("No", cancelEvent)
            }, new Vector2(700, 350));

        // The back button is disabled while the popup is up, so the back key does not act behind
        // it.
        backButton.enabled = false;
    }
    public void LogoutLastFM()
    {
        FindObjectOfType<ColorManager>().lfm.Logout();
    }
    void UpdateLoginStatus()
    {
        // When logged in, asking for the profile picture leads to GotProfilePicture and then
        // DownloadImage.
        ColorManager c = FindObjectOfType<ColorManager>();
        if (c.lfm.loggedIn == true)
        {
            usernameText.text = c.lfm.username;
            c.lfm.GetProfilePicture();
        }
        // Unity's destroyed-object check skips the button updates once this screen's objects are
        // gone.
        if (loginButton)
        {
            loginButton.SetActive(!c.lfm.loggedIn);
            logoutButton.SetActive(c.lfm.loggedIn);
            scrobbleToggle.SetActive(c.lfm.loggedIn);
        }
    }
    /// <summary>
    /// Downloads the profile picture into profileImage; on a network or HTTP error only the error
    /// is logged and the loading icon stays on.
    /// </summary>
    IEnumerator DownloadImage(string mediaUrl)
    {
        using UnityWebRequest request = UnityWebRequestTexture.GetTexture(mediaUrl);
        yield return request.SendWebRequest();
        if (request.isNetworkError || request.isHttpError)
            Debug.LogError(request.error);
        else
        {
            loadingIcon?.SetActive(false);
            profileImage.texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
        }

    }
    /// <summary>
    /// Raised by the Last.fm client when login state changes; it refreshes the username, buttons
    /// and profile picture.
    /// </summary>
    void LoginStatusChange(object s, System.EventArgs e)
    {
        UpdateLoginStatus();
    }
    void GotProfilePicture(object s, EverlyLastFM.GotProfilePictureEventArgs e)
    {
        // Unity's destroyed-object check means no download starts once the screen's objects are
        // gone.
        if (loadingIcon)
        {
            StartCoroutine(DownloadImage(e.profilePictureUrl));
        }
    }
    /// <summary>
    /// Fades out the background panel, waits for the same 0.15 seconds, then fades the
    /// new-background panel in from zero alpha.
    /// </summary>
    private IEnumerator PanelFadeSwitch()
    {
        ClosePanel2(bgPanel);
        yield return new WaitForSeconds(0.15f);
        FadeMenu(0f, newBgPanel.transform, 0f);
        newBgPanel.SetActive(true);
        FadeMenu(1f, newBgPanel.transform, 0.15f);
    }
    /// <summary>
    /// Waits for the 0.15-second fade begun in CloseNewBackground, then turns the panel off and
    /// reopens the background panel.
    /// </summary>
    private IEnumerator PanelFadeSwitch2()
    {
        yield return new WaitForSeconds(0.15f);
        newBgPanel.SetActive(false);
        OpenPanel2(bgPanel);
    }
}
