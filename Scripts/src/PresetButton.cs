/*
 * Represents one saved theme in the presets list: on Start it loads the theme named themeName,
 * applies its bold font to the label, and requests the button and delete-icon sprites from
 * ResourceManager. The sprites arrive through callbacks and are copied onto the images in Update.
 * SetTheme makes this theme the user's active one and refreshes each system that shows it.
 * DeleteThemePopup, Cancel and DeleteTheme handle removal through a Yes/No popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DalsaVia;

public class PresetButton : MonoBehaviour
{
    public string themeName;
    public TMP_Text nameText;
    public ThemeInfo theme;
    public UnityEngine.Events.UnityEvent deleteThemeEvent;
    public UnityEngine.Events.UnityEvent cancelEvent;
    public Image[] buttonImages;
    private Sprite buttonSprite;
    public Image icon;
    private Sprite deleteSprite;
    void Start()
    {
        theme = ThemeManager.LoadThemeInfo(themeName);
        LoadFont();
        LoadButtons();
        LoadIcon();
    }
    /// <summary>
    /// Each flag stops Update from reassigning its sprite every frame once the loaded sprite has
    /// been applied.
    /// </summary>
    bool once;
    bool once2;
    void Update()
    {
        // Checking each frame lets the sprite be applied whenever the load callback fills
        // buttonSprite, whether on this frame or a later one.
        if (once == false && buttonSprite != null)
        {
            foreach (Image i in buttonImages)
            {
                i.sprite = buttonSprite;
            }
            once = true;
        }
        if (once2 == false && deleteSprite != null)
        {
            icon.sprite = deleteSprite;
            once2 = true;
        }
    }

    public void SetTheme()
    {
        Settings settings = FindObjectOfType<Settings>();
        ThemeManager.ApplyThemeToUserTheme(theme);
        FindObjectOfType<ColorManager>().LoadSettings();
        FindObjectOfType<ColorManager>().SetBackground();
        FindObjectOfType<ResourceManager>().LoadResources();
        ChangeUiColor[] cuis = FindObjectsOfType<ChangeUiColor>();
        foreach (ChangeUiColor c in cuis)
        {
            c.UpdateColor();
        }
        settings.SetSettingsScrollSpeed();
        settings.SetSettingsColors();
        settings.SetSettingsShadowAlpha();
        settings.SetSettingsButtonGradient();
        settings.SetSettingsBackground();
        settings.ClosePanel2(settings.presetsPanel);
        settings.UpdatePresets();
        OpenColorPicker[] colorPickers = FindObjectsOfType<OpenColorPicker>();
        foreach (OpenColorPicker c in colorPickers)
        {
            // Start is invoked by hand so each color picker runs its setup again after the theme
            // change.
            c.Start();
        }
        settings.applyButton.SetActive(false);
        GetComponent<PlayRandomSound>().PlaySound();
    }
    public void DeleteThemePopup()
    {
        GetComponent<PlayRandomSound>().PlaySound();
        // The Yes and No buttons fire deleteThemeEvent and cancelEvent, and Popup's own listener
        // closes the popup on either.
        FindObjectOfType<PopupManager>().InstantiatePopup(
            "Are you sure?",
            "Do you want to\ndelete this theme?",
            new NotificationButton[]
            {
            new NotificationButton("Yes",deleteThemeEvent),
            new NotificationButton("No",cancelEvent)
            },
            new Vector2(650, 400));
        // Both back buttons are disabled while the popup is open; Cancel and DeleteTheme re-enable
        // the theme back button.
        if (FindObjectOfType<Settings>() != null)
        {
            FindObjectOfType<Settings>().themeBackButton.enabled = false;
            FindObjectOfType<Settings>().backButton.enabled = false;
        }
    }
    public void Cancel()
    {
        if (FindObjectOfType<Settings>() != null)
        {
            FindObjectOfType<Settings>().themeBackButton.enabled = true;
            FindObjectOfType<Settings>().backButton.enabled = false;
        }
    }
    public void DeleteTheme()
    {
        ThemeManager.DeleteTheme(themeName);
        if (FindObjectOfType<Settings>() != null)
        {
            FindObjectOfType<Settings>().themeBackButton.enabled = true;
            FindObjectOfType<Settings>().backButton.enabled = false;
        }
        // The button removes itself once its theme is deleted, so the list no longer shows it.
        Destroy(gameObject);
    }
    void OnEnable()
    {
        // OnEnable runs before Start on first activation, while theme is still null and LoadFont
        // returns early; later re-enables reload the font.
        LoadFont();
    }
    private void LoadFont()
    {
        if (theme == null) { return; }
        Font f = new Font(ThemePaths.GetThemeResourceFullPath(theme.themeName, theme.resourceOverride.fontOverride.boldFontPath));
        if (f == null) { return; }
        // The created font asset replaces the label's font only when the theme names a bold font
        // path.
        if (theme.resourceOverride.fontOverride.boldFontPath != null)
        {
            nameText.font = TMP_FontAsset.CreateFontAsset(f);
        }
    }
    private void LoadButtons()
    {
        ResourceManager rm = FindObjectOfType<ResourceManager>();
        SpriteOverride so = theme.resourceOverride.spriteOverride;
        rm.LoadSprite(theme, so.buttonSprite, (cs, s) =>
        {
            rm.AssignLoadedSprite(ref buttonSprite, cs, s);
        });
    }
    private void LoadIcon()
    {
        ResourceManager rm = FindObjectOfType<ResourceManager>();
        SpriteOverride so = theme.resourceOverride.spriteOverride;
        rm.LoadSprite(theme, so.deleteSprite, (cs, s) =>
        {
            rm.AssignLoadedSprite(ref deleteSprite, cs, s);
        });
    }
}
