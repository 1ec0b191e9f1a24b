/*
 * Copies the saved theme and user settings into public fields that other scripts read through the
 * static instance, and applies the frame rate cap. Awake sets up the Last.fm and Discord clients,
 * then loads settings and the background sprite; LoadSettings and SetBackground are public and can
 * be called again to refresh after a theme or settings change.
 */
using DalsaVia;
using EverlyLastFM;
using PriveRex;
using UnityEngine;

/// <summary>
/// Holds the user theme's colours and background, the user settings and the Last.fm and Discord
/// clients. Only the first instance survives and persists across scene loads.
/// </summary>
public class ColorManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; later copies find it set and destroy themselves.
    /// </summary>
    public static ColorManager instance;

    [HideInInspector] public string boxColor, buttonColor, textColor, textColor2, cursorOutline, cursorBase, timeLineColor;
    [HideInInspector] public string missColor, perfectColor, goodColor, noteColor, noteTextColor;
    [HideInInspector] public float shadowAlpha;
    [HideInInspector] public Sprite background;

    [HideInInspector] public UserSettings userSettings;
    [HideInInspector] public float scrollSpeed;
    [HideInInspector] public bool particles;
    [HideInInspector] public bool backgroundShake;
    [HideInInspector] public bool deleteNote;

    public LastFMClient lfm;
    public DiscordPresence rpc;

    private void Awake()
    {
        if (instance != null)
        {
            // A second manager from a reloaded scene would duplicate the clients, so it removes
            // its own object.
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(transform.gameObject);

        // The Last.fm client reads any saved sign-in as it is built.
        lfm = new LastFMClient();
        rpc = new DiscordPresence();
        LoadSettings();
        SetBackground();
    }

    public void LoadSettings()
    {
        ThemeInfo theme = ThemeManager.LoadUserThemeInfo();
        boxColor = theme.boxColor;
        buttonColor = theme.buttonColor;
        textColor = theme.textColor;
        textColor2 = theme.textColor2;
        cursorOutline = theme.cursorOutline;
        cursorBase = theme.cursorBase;
        timeLineColor = theme.timelineColor;
        missColor = theme.missColor;
        perfectColor = theme.perfectColor;
        goodColor = theme.goodColor;
        noteColor = theme.noteColor;
        noteTextColor = theme.noteTextColor;
        shadowAlpha = theme.shadowAlpha;

        userSettings = SettingsManager.LoadUserSettingsOrDefault();
        scrollSpeed = userSettings.scrollSpeed;
        particles = userSettings.particles;
        backgroundShake = userSettings.backgroundShake;
        deleteNote = userSettings.deleteNote;

        // A cap of 0 means unlimited, which Unity spells -1.
        Application.targetFrameRate = userSettings.fpsCap == 0 ? -1 : (int)userSettings.fpsCap;
    }

    public void SetBackground()
    {
        Texture2D texture = new Texture2D(2, 2);
        // The 2x2 size is a placeholder: LoadImage resizes the texture to the decoded image.
        texture.LoadImage(System.IO.File.ReadAllBytes(ThemePaths.GetBackgroundPath(ThemeManager.LoadUserThemeInfo())));
        // The rect spans the whole texture with the pivot at its centre, so a 1920x1080 file gives
        // a 1920x1080 sprite.
        background = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
    }
}
