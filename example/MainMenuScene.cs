/*
 * Builds the main menu scene entirely from code through Kit helpers, then wires UnityEvents to
 * methods by name. Build makes two mixer groups on one mixer and stores them in static fields,
 * which Managers and SettingsPanel copy into VolumeManager and Settings. Each panel builder takes
 * the shared Canvas and the MainMenu component, fills MainMenu's fields as a side effect and
 * returns the panel root. Template builders return their objects passed through Host.Prefab for
 * the managers to hold. Cursor is public and is also called by the editor and player scenes.
 */
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// The "Main Menu" scene: the managers kept over scenes, the menu, the map list, the credits and the
/// settings screen.
/// </summary>
public static class MainMenuScene
{
    /// <summary>
    /// Set by Build before Managers and SettingsPanel read them, so VolumeManager and Settings end
    /// up holding the same two groups, both belonging to one mixer.
    /// </summary>
    public static AudioMixerGroup musicGroup, sfxGroup;

    /// <summary>
    /// Order matters: the groups, managers and shared visuals come first, then the Canvas and its
    /// panels, and the event bindings last, since they need both the MainMenu and the Settings
    /// component to exist.
    /// </summary>
    public static void Build()
    {
        Kit.BeginScene();
        // Both groups must be assigned before the Managers call below reads them; moving these
        // lines after it would hand VolumeManager null groups.
        AudioMixer mixer = new AudioMixer();
        musicGroup = new AudioMixerGroup { audioMixer = mixer };
        sfxGroup = new AudioMixerGroup { audioMixer = mixer };
        Managers();
        Cursor();
        // The profile is created at runtime with a single ColorGrading setting, and only the
        // saturation flag is set on its ChangeUiColor.
        PostProcessVolume volume = Kit.Add<PostProcessVolume>("Post Processing");
        volume.profile = ScriptableObject.CreateInstance<PostProcessProfile>();
        volume.profile.settings.Add(ScriptableObject.CreateInstance<ColorGrading>());
        volume.gameObject.AddComponent<ChangeUiColor>().saturation = true;
        // The particles get a random rotation range of -30 to 30 and only the particle colour
        // flag.
        RandomRotation particles = Kit.Add<RandomRotation>("Particles");
        particles.randomRot = new Vector2(-30, 30);
        particles.gameObject.AddComponent<ChangeUiColor>().particle = true;

        // MainMenu gets its own looping AudioSource as its song, plus the Animator that Background
        // returns.
        MainMenu menu = Kit.Add<MainMenu>("Main Menu");
        menu.song = menu.gameObject.AddComponent<AudioSource>();
        menu.song.loop = true;
        menu.backgroundAnim = Background();

        // Canvas root for every panel below; only its uiScale flag is set on ChangeUiColor.
        Transform ui = Kit.Node("Canvas", null).transform;
        ui.gameObject.AddComponent<Canvas>();
        ui.gameObject.AddComponent<ChangeUiColor>().uiScale = true;

        // The Play, Credits and Settings builders create their roots with the inactive flag, while
        // the Menu node is created without it.
        menu.menuPanel = MenuPanel(ui, menu);
        menu.playPanel = PlayPanel(ui, menu);
        menu.creditsPanel = CreditsPanel(ui, menu);
        // SettingsPanel returns the Settings component instead of a Transform because the bindings
        // at the end need both it and its backButton.
        Settings settings = SettingsPanel(ui, menu);
        menu.settingsPanel = settings.transform;
        // Transition and Black Panel are added after all panels, so as later siblings under the
        // Canvas they are drawn on top of them.
        menu.transitionAnim = Kit.Add<Animator>("Transition", ui);
        menu.blackPanelAnim = Kit.Panel("Black Panel", ui, false).AddComponent<Animator>();

        // applyEvent gets two listeners in this order: ApplySettings on Settings, then Menu on
        // MainMenu. cancelEvent passes true to the Settings back key's enabled setter.
        Kit.Bind(menu.quitEvent, menu, "Quit");
        Kit.Bind(menu.applyEvent, settings, "ApplySettings");
        Kit.Bind(menu.applyEvent, menu, "Menu");
        Kit.Bind(menu.discardChangesEvent, settings, "DiscardChanges2");
        Kit.Bind(menu.cancelEvent, settings.backButton, "set_enabled", true);
    }

    /// <summary>
    /// Adds the manager objects. The Volume panel is created inactive under VolumeManager, with two
    /// sliders from 0.0001 to 1 that call VolumeManager's handlers by name. Its mixer groups come
    /// from the static fields, so Build must set those first.
    /// </summary>
    static void Managers()
    {
        Kit.Add<ColorManager>("Color Manager");
        Kit.Add<ResourceManager>("Resource Manager");
        Kit.Add<PlayManager>("Play Manager");

        // PopupManager gets a Popups holder as its own child and two templates: the popup and the
        // buttons placed on it.
        PopupManager popups = Kit.Add<PopupManager>("Popup Manager");
        popups.popupHolder = Kit.Node("Popups", popups.transform).transform;
        popups.popupPrefab = PopupPrefab();
        popups.buttonPref = PopupButtonPrefab();

        VolumeManager volume = Kit.Add<VolumeManager>("Volume Manager");
        GameObject panel = Kit.Panel("Volume", volume.transform, false);
        volume.panel = panel;
        volume.musicVol = Kit.Slider("Music Volume", panel.transform, 0.0001f, 1, volume, "OnMusicSliderChange");
        volume.musicText = Kit.Text("Music Volume Text", panel.transform);
        volume.sfxVol = Kit.Slider("SFX Volume", panel.transform, 0.0001f, 1, volume, "OnSfxSliderChange");
        volume.sfxText = Kit.Text("SFX Volume Text", panel.transform);
        volume.musicGroup = musicGroup;
        volume.sfxGroup = sfxGroup;
    }

    /// <summary>
    /// The Popup component's title, description and button holder all hang under one Panel child of
    /// the root. The root is passed through Host.Prefab before PopupManager stores it.
    /// </summary>
    static GameObject PopupPrefab()
    {
        GameObject go = Kit.Node("Popup", null);
        Popup popup = go.AddComponent<Popup>();
        popup.panel = (RectTransform)Kit.Panel("Panel", go.transform).transform;
        popup.title = Kit.Text("Title", popup.panel, "", true);
        popup.description = Kit.Text("Description", popup.panel);
        popup.buttonHolder = Kit.Node("Buttons", popup.panel).transform;
        return Host.Prefab(go);
    }

    /// <summary>
    /// The popup button template is an Image with the button sprite resource, colour flags, a
    /// CustomButton and a hover sound, followed by Gradient, Icon and Label children in that order.
    /// </summary>
    static GameObject PopupButtonPrefab()
    {
        GameObject go = Kit.Node("Popup Button", null);
        go.AddComponent<Image>();
        go.AddComponent<ChangeResource>().resource = ChangeResource.Resource.button;
        go.AddComponent<ChangeUiColor>().buttonColor = true;
        go.AddComponent<CustomButton>();
        Kit.Sound(go, PlayRandomSound.SoundType.hover, true);
        Kit.Image("Gradient", go.transform).gameObject.AddComponent<ChangeUiColor>().gradient = true;
        Kit.Image("Icon", go.transform);
        Kit.Text("Label", go.transform, "", true);
        return Host.Prefab(go);
    }

    /// <summary>
    /// Builds the cursor as a sprite with an Animator and an Outline child sprite, each taking its
    /// own resource and colour flag. MouseCursor is added last, after both parts exist.
    /// </summary>
    public static void Cursor()
    {
        GameObject cursor = new GameObject("Cursor", typeof(SpriteRenderer), typeof(Animator));
        cursor.AddComponent<ChangeResource>().resource = ChangeResource.Resource.cursorBase;
        ChangeUiColor colors = cursor.AddComponent<ChangeUiColor>();
        colors.cursorBase = true;
        colors.cursorSize = true;
        GameObject outline = new GameObject("Outline", typeof(SpriteRenderer));
        // With worldPositionStays false, the outline keeps its zero local position under the
        // cursor.
        outline.transform.SetParent(cursor.transform, false);
        outline.AddComponent<ChangeResource>().resource = ChangeResource.Resource.cursorOutline;
        outline.AddComponent<ChangeUiColor>().cursorOutline = true;
        cursor.AddComponent<MouseCursor>();
    }

    /// <summary>
    /// Returns the Animator so that Build can store it as MainMenu.backgroundAnim. The sprite is
    /// left unparented.
    /// </summary>
    public static Animator Background()
    {
        GameObject background = new GameObject("Background", typeof(SpriteRenderer));
        background.AddComponent<ChangeUiColor>().background = true;
        return background.AddComponent<Animator>();
    }

    /// <summary>
    /// The main menu holds the logo images, five buttons calling MainMenu methods by name, and the
    /// version text. The Quit button calls PopupQuit, while Quit itself runs only from quitEvent as
    /// bound in Build.
    /// </summary>
    static Transform MenuPanel(Transform ui, MainMenu menu)
    {
        Transform panel = Kit.Node("Menu", ui).transform;
        Transform logo = Kit.Node("Logo", panel).transform;
        Kit.Image("Typo", logo, ChangeResource.Resource.typo);
        Kit.Image("Jam", logo, ChangeResource.Resource.jam);
        // The underscore image is kept on MainMenu, and its gradient is parented to it so the two
        // move together.
        menu.underScore = Kit.Image("Underscore", logo, ChangeResource.Resource.underscore);
        Kit.Image("Underscore Gradient", menu.underScore.transform, ChangeResource.Resource.underscoreGradient);
        Kit.Button("Play", panel, menu, "Play");
        Kit.Button("Map Editor", panel, menu, "MapEditor");
        Kit.Button("Settings", panel, menu, "Settings");
        Kit.Button("Credits", panel, menu, "Credits");
        Kit.Button("Quit", panel, menu, "PopupQuit");
        menu.versionText = Kit.Text("Version", panel);
        return panel;
    }

    /// <summary>
    /// MapListManager sits on its own node under the Canvas rather than under the inactive Play
    /// node. The fields it receives still point inside the Play node.
    /// </summary>
    static Transform PlayPanel(Transform ui, MainMenu menu)
    {
        GameObject panel = Kit.Node("Play", ui, false);
        MapListManager list = Kit.Add<MapListManager>("Map List", ui);

        list.mapBackground = Kit.Image("Map Background", panel.transform);
        list.mapBackground.gameObject.AddComponent<Animator>();
        list.loadingPanel = Kit.Panel("Loading", panel.transform).transform;
        Kit.Image("Loading Icon", list.loadingPanel, ChangeResource.Resource.loading_circle).gameObject.AddComponent<RotateObject>();

        // The scroll content starts at 600 by 1600 and is handed to MapListManager as
        // mapContentHolder, next to the entry template.
        list.beatmaps = Kit.Node("Beatmaps", panel.transform).transform;
        GameObject scroll = Kit.Node("Map Scroll", list.beatmaps);
        ScrollRect rect = scroll.AddComponent<ScrollRect>();
        rect.content = (RectTransform)Kit.Node("Maps", scroll.transform).transform;
        rect.content.sizeDelta = new Vector2(600, 1600);
        scroll.AddComponent<SmoothScroll>();
        list.mapContentHolder = rect.content;
        list.mapContentPrefab = SongPrefab();

        Transform info = Kit.Panel("Map Info", list.beatmaps).transform;
        list.mapImage = Kit.Image("Map Image", info);
        list.mapNameText = Kit.Text("Map Name", info, "", true);
        list.mapperText = Kit.Text("Mapper", info);
        list.songText = Kit.Text("Song", info);
        list.artistText = Kit.Text("Artist", info);
        list.albumText = Kit.Text("Album", info);
        list.lengthText = Kit.Text("Length", info);
        list.inputContentHolder = Kit.Node("Key Counts", info).transform;
        // The key count template is stored first and its Count text is added afterwards, so the
        // stored object gains that child.
        list.inputTextPref = Host.Prefab(Kit.Node("Key Count", null));
        Kit.Text("Count", list.inputTextPref.transform);
        list.noMapText = Kit.Text("No Maps", list.beatmaps, "No maps found.").gameObject;
        list.vSc = Kit.Add<VisualizerScript>("Visualizer", list.beatmaps).gameObject;

        Kit.Button("Play Map", list.beatmaps, menu, "PlayMap");
        Kit.Button("Delete Map", list.beatmaps, list, "DeleteMapPopup");
        Kit.Button("Back", panel.transform, menu, "Menu");
        // The Escape key returns to the menu. Its component is kept as backButton so that
        // deleteMapEvent and cancelEvent can pass true to its enabled setter; deleteMapEvent runs
        // DeleteMap first.
        list.backButton = Kit.Key(panel, KeyCode.Escape, menu, "Menu");
        Kit.Bind(list.deleteMapEvent, list, "DeleteMap");
        Kit.Bind(list.deleteMapEvent, list.backButton, "set_enabled", true);
        Kit.Bind(list.cancelEvent, list.backButton, "set_enabled", true);
        return panel.transform;
    }

    // A map list entry; its first child holds the SongContent.
    static GameObject SongPrefab()
    {
        GameObject entry = Kit.Node("Song Entry", null);
        GameObject go = Kit.Node("Song", entry.transform);
        go.AddComponent<Image>();
        go.AddComponent<Animator>();
        SongContent song = go.AddComponent<SongContent>();
        // Each entry has its own looping AudioSource, separate from MainMenu.song.
        song.song = go.AddComponent<AudioSource>();
        song.song.loop = true;
        song.background = Kit.Image("Background", go.transform);
        song.mapImage = Kit.Image("Map Image", go.transform);
        // The selection highlight starts inactive, and SongContent holds it as a GameObject so it
        // can be toggled.
        song.selectImage = Kit.Image("Selected", go.transform).gameObject;
        song.selectImage.SetActive(false);
        song.mapNameText = Kit.Text("Map Name", go.transform, "", true);
        song.artistText = Kit.Text("Artist", go.transform);
        // The difficulty value text is a child of the difficulty image.
        song.difficultyImage = Kit.Image("Difficulty", go.transform, ChangeResource.Resource.map_difficulty);
        song.difficultyText = Kit.Text("Difficulty Value", song.difficultyImage.transform);
        song.selectSound = Kit.Sound(go, PlayRandomSound.SoundType.click1);
        song.hoverSound = Kit.Sound(go, PlayRandomSound.SoundType.hover);
        return Host.Prefab(entry);
    }

    /// <summary>
    /// The credits panel is inactive and holds two one-element RawImage arrays and a Website button
    /// that passes a fixed link string to OpenUrl. Both the Back button and Escape call Menu.
    /// </summary>
    static Transform CreditsPanel(Transform ui, MainMenu menu)
    {
        GameObject panel = Kit.Panel("Credits", ui, false);
        Kit.Text("Credits Text", panel.transform, "Made with love.");
        menu.evPfp = new[] { Kit.Add<RawImage>("Developer One", panel.transform) };
        menu.waffPfp = new[] { Kit.Add<RawImage>("Developer Two", panel.transform) };
        Kit.Button("Website", panel.transform, menu, "OpenUrl", "https://credits.example/");
        Kit.Button("Back", panel.transform, menu, "Menu");
        Kit.Key(panel, KeyCode.Escape, menu, "Menu");
        return panel.transform;
    }

    /// <summary>
    /// Builds the inactive Settings panel and returns its component. The tab names fix the panel
    /// indices (0 Gameplay, 1 Display, 2 Audio, 3 Theme, 4 Last.fm), and the code below reads
    /// panels by those literal indices, so reordering the names changes which tab gets which
    /// controls.
    /// </summary>
    static Settings SettingsPanel(Transform ui, MainMenu menu)
    {
        GameObject go = Kit.Panel("Settings", ui, false);
        Settings s = go.AddComponent<Settings>();
        Transform tabs = Kit.Node("Tabs", go.transform).transform;
        string[] names = { "Gameplay", "Display", "Audio", "Theme", "Last.fm" };
        s.panels = new GameObject[names.Length];
        s.panelButton = new Animator[names.Length];
        // Each tab toggle passes its own index to OpenPanel; for example, the third toggle calls
        // OpenPanel with 2, the Audio tab.
        for (int i = 0; i < names.Length; i++)
        {
            s.panels[i] = Kit.Node(names[i] + " Panel", go.transform, false);
            s.panelButton[i] = Kit.Toggle(names[i], tabs, s, "OpenPanel", i);
        }
        // applyButton and backButton must exist before ThemePanel runs. ThemePanel binds every
        // colour change to applyButton.SetActive(true) and puts backButton in the presets key's
        // bttns. Apply starts hidden.
        s.applyButton = Kit.Button("Apply", go.transform, s, "ApplySettings").gameObject;
        s.applyButton.SetActive(false);
        Kit.Button("Back", go.transform, menu, "Menu");
        s.backButton = Kit.Key(go, KeyCode.Escape, menu, "Menu");

        Transform gameplay = s.panels[0].transform;
        s.scrollSpeedSlider = Kit.Slider("Scroll Speed", gameplay, 1, 30, s, "OnScrollSpeedChange");
        s.scrollSpeedText = Kit.Text("Scroll Speed Value", gameplay);
        s.offsetSlider = Kit.Slider("Offset", gameplay, -0.5f, 0.5f, s, "OnOffsetValueChange");
        s.offsetText = Kit.Text("Offset Value", gameplay);
        s.deleteNoteToggle = Kit.Toggle("Delete Notes", gameplay, s, "ToggleDeleteNote");
        s.particlesToggle = Kit.Toggle("Particles", gameplay, s, "ToggleParticles");

        Transform display = s.panels[1].transform;
        s.uiScaleSlider = Kit.Slider("UI Scale", display, 0.5f, 1.5f, s, "OnUiScaleChange");
        s.uiScaleText = Kit.Text("UI Scale Value", display);
        s.cursorSizeText2 = Kit.Text("Cursor Size Label", display, "Cursor size").gameObject;
        s.cursorSizeSlider = Kit.Slider("Cursor Size", display, 0.5f, 2, s, "OnCursorSizeChange");
        s.cursorSizeText = Kit.Text("Cursor Size Value", display);
        s.systemCursorToggle = Kit.Toggle("System Cursor", display, s, "ToggleSystemCursor");
        s.fpsCapSlider = Kit.Slider("FPS Cap", display, 0, 360, s, "OnFpsCapValueChange", true);
        s.fpsCapText = Kit.Text("FPS Cap Value", display);
        s.saturationSlider = Kit.Slider("Saturation", display, -100, 100, s, "OnSaturationValueChange", true);
        s.saturationText = Kit.Text("Saturation Value", display);
        s.backgroundShakeToggle = Kit.Toggle("Background Shake", display, s, "ToggleBackgroundShake");

        Transform audio = s.panels[2].transform;
        s.musicSlider = Kit.Slider("Music", audio, 0.0001f, 1, s, "OnMusicValueChange");
        s.musicText = Kit.Text("Music Value", audio);
        s.sfxSlider = Kit.Slider("SFX", audio, 0.0001f, 1, s, "OnSfxValueChange");
        s.sfxText = Kit.Text("SFX Value", audio);
        // These are the same groups VolumeManager holds, taken from the static fields set in
        // Build.
        s.musicGroup = musicGroup;
        s.sfxGroup = sfxGroup;

        ThemePanel(s, s.panels[3].transform);
        LastFmPanel(s, s.panels[4].transform);

        // Settings' own events: apply calls ApplyChanges and discard calls DiscardChanges. Both
        // cancelEvent and LogoutLastFMEvent pass true to backButton's enabled setter, and logout
        // calls LogoutLastFM first.
        Kit.Bind(s.applyEvent, s, "ApplyChanges");
        Kit.Bind(s.discardChangesEvent, s, "DiscardChanges");
        Kit.Bind(s.cancelEvent, s.backButton, "set_enabled", true);
        Kit.Bind(s.LogoutLastFMEvent, s, "LogoutLastFM");
        Kit.Bind(s.LogoutLastFMEvent, s.backButton, "set_enabled", true);
        return s;
    }

    /// <summary>
    /// Twelve theme colours, one swatch each. s.colors is filled in the same order, so s.colors[i]
    /// belongs to colorNames[i].
    /// </summary>
    static readonly string[] colorNames =
    {
        "Box", "Button", "Text", "Text 2", "Cursor Outline", "Cursor Base", "Timeline", "Perfect", "Good", "Miss", "Note", "Note Text"
    };

    /// <summary>
    /// Fills the Theme tab with the shadow and gradient controls and one swatch per colour. It also
    /// creates the presets, export, backgrounds and new-background panels under theme.parent,
    /// beside the tab panels. These are created inactive and are opened and closed through
    /// OpenPanel2 and ClosePanel2 with the panel as argument.
    /// </summary>
    static void ThemePanel(Settings s, Transform theme)
    {
        s.shadowAlphaSlider = Kit.Slider("Shadow Alpha", theme, 0, 255, s, "OnShadowAlphaChange", true);
        s.shadowAlphaText = Kit.Text("Shadow Alpha Value", theme);
        s.buttonGradientToggle = Kit.Toggle("Button Gradient", theme, s, "ToggleButtonGradient");

        Transform swatches = Kit.Node("Colors", theme).transform;
        ColorPicker hsv = Kit.Add<ColorPicker>("Color Picker", theme);
        hsv.colorText = Kit.Text("Color Name", hsv.transform);
        s.colors = new Image[colorNames.Length];
        for (int i = 0; i < colorNames.Length; i++)
        {
            // The swatch button is given no target, so its click action comes only from the
            // ToggleColorPicker binding at the end of the loop.
            Button swatch = Kit.Button(colorNames[i], swatches, null, null);
            s.colors[i] = swatch.GetComponent<Image>();
            // This GetComponent relies on Kit.Button having added a ChangeUiColor. Its buttonColor
            // flag is turned off on the swatch, whose Image colour is set through the picker
            // binding below.
            swatch.GetComponent<ChangeUiColor>().buttonColor = false;
            GameObject pickerObject = Kit.Node(colorNames[i] + " Picker", swatch.transform, false);
            FlexibleColorPicker picker = pickerObject.AddComponent<FlexibleColorPicker>();
            // Each colour change recolours the swatch and then shows Apply. For example, editing
            // the Miss picker sets s.colors[9].color and activates applyButton.
            Kit.Bind(picker.onColorChange, s.colors[i], "set_color");
            Kit.Bind(picker.onColorChange, s.applyButton, "SetActive", true);
            ColorPreview preview = swatch.gameObject.AddComponent<ColorPreview>();
            preview.colorPicker = hsv;
            preview.colorName = colorNames[i];
            // The opener gets the swatch's hidden picker node and the swatch's Image.
            OpenColorPicker opener = swatch.gameObject.AddComponent<OpenColorPicker>();
            opener.colorPicker = pickerObject;
            opener.color = s.colors[i];
            Kit.Bind(swatch.onClick, opener, "ToggleColorPicker");
        }

        s.presetsPanel = Kit.Panel("Presets", theme.parent, false);
        Kit.Button("Presets", theme, s, "OpenPanel2", s.presetsPanel);
        s.presetContentHolder = Kit.Node("Preset List", s.presetsPanel.transform).transform;
        s.presetButtonPref = PresetPrefab();
        Kit.Button("Close Presets", s.presetsPanel.transform, s, "ClosePanel2", s.presetsPanel);
        // The presets Escape key calls ClosePanel2 for the presets panel only. Its bttns array
        // holds the Settings backButton.
        s.themeBackButton = Kit.Key(s.presetsPanel, KeyCode.Escape, s, "ClosePanel2", s.presetsPanel);
        s.themeBackButton.bttns = new[] { s.backButton };

        s.exportPanel = Kit.Panel("Export", theme.parent, false);
        Kit.Button("Export Theme", theme, s, "OpenPanel2", s.exportPanel);
        s.themeNameText = Kit.Field("Theme Name", s.exportPanel.transform);
        Kit.Button("Export", s.exportPanel.transform, s, "ExportTheme");
        Kit.Button("Cancel Export", s.exportPanel.transform, s, "ClosePanel2", s.exportPanel);

        s.bgPanel = Kit.Panel("Backgrounds", theme.parent, false);
        Kit.Button("Backgrounds", theme, s, "OpenPanel2", s.bgPanel);
        s.bgContentHolder = Kit.Node("Background List", s.bgPanel.transform).transform;
        Kit.Button("New Background", s.bgContentHolder, s, "OpenNewBackground");
        s.backgroundButtonPref = BackgroundPrefab();
        Kit.Button("Close Backgrounds", s.bgPanel.transform, s, "ClosePanel2", s.bgPanel);

        s.newBgPanel = Kit.Panel("New Background Panel", theme.parent, false);
        Kit.Button("Browse", s.newBgPanel.transform, s, "GetNewBgImage");
        s.newBgFileName = Kit.Text("New Background File", s.newBgPanel.transform, "File not selected.");
        Kit.Button("Add Background", s.newBgPanel.transform, s, "AddNewBackground");
        Kit.Button("Cancel Background", s.newBgPanel.transform, s, "CloseNewBackground");
    }

    /// <summary>
    /// Each preset entry has an apply button, whose Label becomes nameText, and a delete button
    /// with an icon. On the apply box and on its label, the plain colour flags are swapped for the
    /// theme flags, tied back to this PresetButton. The code relies on Kit.Button naming its text
    /// child Label.
    /// </summary>
    static GameObject PresetPrefab()
    {
        GameObject go = Kit.Node("Preset", null);
        PresetButton preset = go.AddComponent<PresetButton>();
        Kit.Sound(go, PlayRandomSound.SoundType.click1);
        Button apply = Kit.Button("Apply Preset", go.transform, preset, "SetTheme");
        preset.nameText = apply.transform.Find("Label").GetComponent<TMP_Text>();
        ChangeUiColor box = apply.GetComponent<ChangeUiColor>();
        box.buttonColor = false;
        box.buttonColorTheme = true;
        box.themeButton = preset;
        ChangeUiColor label = preset.nameText.GetComponent<ChangeUiColor>();
        label.textColor2 = false;
        label.textColor2Theme = true;
        label.themeButton = preset;
        Button delete = Kit.Button("Delete Preset", go.transform, preset, "DeleteThemePopup");
        preset.icon = Kit.Image("Delete Icon", delete.transform, ChangeResource.Resource.delete);
        // The order is the apply image, then the delete image.
        preset.buttonImages = new[] { apply.GetComponent<Image>(), delete.GetComponent<Image>() };
        Kit.Bind(preset.deleteThemeEvent, preset, "DeleteTheme");
        Kit.Bind(preset.cancelEvent, preset, "Cancel");
        return Host.Prefab(go);
    }

    // A background pick button; its first child holds the BackgroundButton, whose own first child
    // shows the preview.
    static GameObject BackgroundPrefab()
    {
        GameObject go = Kit.Node("Background Entry", null);
        Button pick = Kit.Button("Pick Background", go.transform, null, null);
        BackgroundButton background = pick.gameObject.AddComponent<BackgroundButton>();
        Kit.Bind(pick.onClick, background, "SetBackground");
        Kit.Image("Preview", pick.transform).transform.SetSiblingIndex(0);
        background.loadingIcon = Kit.Image("Loading", pick.transform, ChangeResource.Resource.loading_circle).gameObject;
        return Host.Prefab(go);
    }

    /// <summary>
    /// Builds the login fields and buttons, with the signed-in name and profile picture as children
    /// of the Log Out button. The profile loading icon starts hidden. For each scrobble option,
    /// Kit.Toggle returns an Animator, which is stored both as itself and as its GameObject.
    /// </summary>
    static void LastFmPanel(Settings s, Transform panel)
    {
        s.usernameInput = Kit.Field("Username", panel);
        s.passwordInput = Kit.Field("Password", panel);
        s.loginButton = Kit.Button("Log In", panel, s, "LoginToLastFM").gameObject;
        s.logoutButton = Kit.Button("Log Out", panel, s, "LogoutLastFMPopup").gameObject;
        s.usernameText = Kit.Text("Signed In As", s.logoutButton.transform);
        s.profileImage = Kit.Add<RawImage>("Profile Picture", s.logoutButton.transform);
        s.loadingIcon = Kit.Image("Profile Loading", panel, ChangeResource.Resource.loading_circle).gameObject;
        s.loadingIcon.SetActive(false);
        s.scrobbleToggleAnim = Kit.Toggle("Scrobble", panel, s, "ToggleScrobble");
        s.scrobbleToggle = s.scrobbleToggleAnim.gameObject;
        s.scrobbleOnDeathToggleAnim = Kit.Toggle("Scrobble On Death", panel, s, "ToggleScrobbleOnDeath");
        s.scrobbleOnDeathToggle = s.scrobbleOnDeathToggleAnim.gameObject;
    }
}
