/*
 * Drives the settings screen of the running game through clicks, slides, typing and key presses.
 * Each test opens Settings from the main menu, changes values, and checks both the widgets and
 * what SettingsManager or ThemeManager have saved to disk. Changes stay pending behind the Apply
 * button until applied. Leaving with pending changes raises a popup whose Yes saves and whose No
 * discards. The tests cover display, gameplay and audio values, theme colours, backgrounds and
 * presets, resource reloading, the Alt-wheel volume overlay and Last.fm sign in and out.
 */
using System.IO;
using System.Linq;
using DalsaVia;
using PriveRex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SettingsScreenTests : GameTest
    {
        /// <summary>
        /// Opens the settings screen from a fresh game, with frames run after the start and after
        /// the click so the menu and the screen are ready before the Settings component is looked
        /// up.
        /// </summary>
        Settings OpenSettings()
        {
            StartGame();
            Frames(0.7f);
            Commands.Click("Settings");
            Frames(0.8f);
            return Object.FindObjectOfType<Settings>();
        }

        [Fact]
        public void SlidersAndTogglesRaiseApplyWhichSavesAndUnsavedChangesAsk()
        {
            Settings settings = OpenSettings();
            Commands.Click("Display");
            Frames(0.1f);
            // Clicking a category shows only its panel: Display is panel 1 and the first panel,
            // index 0, is hidden.
            Assert.True(settings.panels[1].activeSelf);
            Assert.False(settings.panels[0].activeSelf);

            // An FPS cap of 0 is shown as Unlimited. Any changed value must bring up the Apply
            // button.
            Commands.Slide("FPS Cap", 0);
            Assert.Equal("Unlimited", settings.fpsCapText.text);
            Assert.True(settings.applyButton.activeSelf);
            Commands.Slide("UI Scale", 1.25f);
            Assert.Equal("1.25", settings.uiScaleText.text);
            Assert.True(settings.applyButton.activeSelf);
            Commands.Click("System Cursor");
            Commands.Click("Apply");
            Frames(0.1f);
            UserSettings saved = SettingsManager.LoadUserSettings();
            Assert.Equal(1.25f, saved.uiScale);
            Assert.True(saved.systemCursor);
            // The saved cap stays 0, while Application.targetFrameRate gets -1, Unity's value for
            // no fixed frame rate.
            Assert.Equal(0f, saved.fpsCap);
            Assert.Equal(-1, Application.targetFrameRate);
            // A UI scale of 1.25 must scale the canvas by 1.25 on all three axes.
            Assert.Equal(Vector3.one * 1.25f, Find<Canvas>("Canvas").transform.localScale);
            // Applying clears the pending state, so the Apply button hides again.
            Assert.False(settings.applyButton.activeSelf);

            Commands.Click("Gameplay");
            Commands.Slide("Offset", 0.123f);
            // 0.123 is shown with two decimals as 0.12, and the value saved later is 0.12 too.
            Assert.Equal("0.12", settings.offsetText.text);
            // Switching category while a change is unsaved asks with a popup instead of switching.
            Commands.Click("Audio");
            Frames(0.2f);
            Assert.Equal("Save settings?", Object.FindObjectOfType<Popup>().title.text);
            Commands.Click("Cancel");
            Frames(0.2f);
            // Cancel keeps the unsaved change and returns control: Back works again and the screen
            // stays on the panel that was shown.
            Assert.True(settings.backButton.enabled);
            Assert.True(settings.panels[0].activeSelf);

            Commands.Click("Back");
            Frames(0.2f);
            // Yes on the leave prompt saves the pending offset and closes the screen.
            Commands.Click("Yes");
            Frames(0.8f);
            Assert.Equal(0.12f, SettingsManager.LoadUserSettings().songOffset);
            Assert.Null(Object.FindObjectOfType<Settings>());

            Commands.Click("Settings");
            Frames(0.8f);
            Commands.Click("Gameplay");
            Commands.Slide("Scroll Speed", 25);
            Commands.Click("Back");
            Frames(0.2f);
            // No discards the scroll speed of 25, so the saved value is still the default of 10.
            Commands.Click("No");
            Frames(0.8f);
            Assert.Equal(10f, SettingsManager.LoadUserSettings().scrollSpeed);
            Assert.Null(Object.FindObjectOfType<Settings>());
        }

        [Fact]
        public void SwatchPickersOpenOneAtATimeAndThePickedColourIsApplied()
        {
            Settings settings = OpenSettings();
            Commands.Click("Theme");
            Frames(0.1f);
            // A swatch opens its own picker, named after it, seeded with the theme's current
            // colour.
            Commands.Click("Box");
            Frames(0.1f);
            FlexibleColorPicker box = Find<FlexibleColorPicker>("Box Picker");
            Assert.Equal(ThemeManager.HexToColor("FEFFF2"), box.color);
            Commands.Click("Button");
            Frames(0.1f);
            // Opening the Button picker must remove the Box picker, so only one picker is open at
            // a time.
            Assert.Null(Find<FlexibleColorPicker>("Box Picker"));
            FlexibleColorPicker button = Find<FlexibleColorPicker>("Button Picker");
            Assert.Equal(ThemeManager.HexToColor("F6C151"), button.color);

            // The open Button picker's colour is set to 336699 through its colour setter, and the
            // test expects this to mark the theme as changed so Apply appears.
            Commands.Call("FlexibleColorPicker.set_color 336699");
            Assert.True(settings.applyButton.activeSelf);
            Commands.Click("Apply");
            Frames(0.1f);
            // Applying must write the colour to the user theme file, to ColorManager, and to UI
            // that uses the button colour, such as the Back image.
            Assert.Equal("336699", ThemeManager.LoadUserThemeInfo().buttonColor);
            Assert.Equal("336699", ColorManager.instance.buttonColor);
            Assert.Equal(ThemeManager.HexToColor("336699"), Find<Image>("Back").color);

            ColorPreview text = Find<ColorPreview>("Text"), note = Find<ColorPreview>("Note");
            ColorPicker picker = Object.FindObjectOfType<ColorPicker>();
            text.SelectColor();
            // Selecting Note must deselect Text, and the picker heading switches to the selected
            // preview's name.
            note.SelectColor();
            Assert.False(text.selected);
            Assert.Equal("Note", picker.colorText.text);
            // Hue 0.5 is 180 degrees, and at full saturation and value that is cyan, red 0, green
            // 1, blue 1, as checked below.
            picker.h = 0.5f;
            picker.s = 1f;
            picker.v = 1f;
            picker.ApplyColor();
            // One frame runs so the applied colour can reach the preview's Image before the check.
            Host.Frame();
            Assert.Equal(new Color(0, 1, 1), note.GetComponent<Image>().color);
        }

        [Fact]
        public void BackgroundIsAddedThroughTheFileBrowserPickedAndApplied()
        {
            // The 3 by 2 picture's width of 3 identifies it later, both in the list thumbnail and
            // in the applied background.
            Texture2D picture = new Texture2D(3, 2);
            File.WriteAllBytes("sky.png", picture.EncodeToPNG());
            Settings settings = OpenSettings();
            string before = ThemeManager.LoadUserThemeInfo().backgroundFileName;
            Commands.Click("Theme");
            Commands.Click("Backgrounds");
            Frames(0.2f);
            Commands.Click("New Background");
            Frames(0.4f);
            // The answers for the file dialog are registered before Browse is clicked: type the
            // full path of sky.png, then click Open.
            Dialogs.Answer("type File name " + Path.GetFullPath("sky.png"), "click Open");
            Commands.Click("Browse");
            // Only the file name, not the full path, is shown as the chosen background.
            Assert.Equal("sky.png", settings.newBgFileName.text);
            Commands.Click("Add Background");
            Frames(0.8f);
            Assert.Single(EverlyBackgroundManager.BackgroundManager.GetBackgroundPaths());
            // After one background is added, the holder has two children, and the thumbnail at
            // child 1 must carry the 3-pixel-wide picture.
            Assert.Equal(2, settings.bgContentHolder.childCount);
            Assert.Equal(3, settings.bgContentHolder.GetChild(1).GetChild(0).GetChild(0).GetComponent<Image>().sprite.texture.width);

            Commands.Click("Pick Background");
            Frames(0.2f);
            // Picking a background counts as a pending change until Apply.
            Assert.True(settings.applyButton.activeSelf);
            Commands.Click("Apply");
            Frames(0.1f);
            ThemeInfo theme = ThemeManager.LoadUserThemeInfo();
            Assert.NotEqual(before, theme.backgroundFileName);
            // Applying a new background gives the theme a new file name and removes the previous
            // file from the theme folder.
            Assert.False(File.Exists(ThemePaths.GetThemePath(theme.themeName) + "/" + before));
            Assert.Equal(3, ColorManager.instance.background.texture.width);
        }

        [Fact]
        public void PresetIsExportedListedAppliedAndDeletedAfterAsking()
        {
            Settings settings = OpenSettings();
            Commands.Click("Theme");
            Commands.Click("Export Theme");
            Frames(0.2f);
            Commands.Type("Theme Name dark");
            Commands.Click("Export");
            Frames(0.3f);
            // Exporting under the name dark adds exactly one preset.
            Assert.Equal(new[] { "dark" }, ThemeManager.GetThemeNames());
            PresetButton preset = Object.FindObjectOfType<PresetButton>();
            // No preset button exists until the Presets panel is opened.
            Assert.Null(preset);

            // The preset file is edited directly, so its colour only reaches the list if the panel
            // reads it when opened.
            ThemeInfo dark = ThemeManager.LoadThemeInfo("dark");
            dark.buttonColor = "202020";
            ThemeManager.SaveThemeInfo(dark);
            Commands.Click("Presets");
            Frames(0.2f);
            preset = Object.FindObjectOfType<PresetButton>();
            Assert.Equal("dark", preset.nameText.text);
            // Each preset's Apply Preset image is tinted with that preset's button colour.
            Assert.Equal(ThemeManager.HexToColor("202020"), Find<Image>("Apply Preset").color);

            // Clicking the preset's name applies it to the user theme, to ColorManager and to the
            // swatch at index 1 of the screen's colour list.
            Commands.Click("dark");
            Frames(0.3f);
            Assert.Equal("202020", ThemeManager.LoadUserThemeInfo().buttonColor);
            Assert.Equal("202020", ColorManager.instance.buttonColor);
            Assert.Equal(ThemeManager.HexToColor("202020"), settings.colors[1].color);

            Commands.Click("Presets");
            Frames(0.2f);
            Commands.Click("Delete Preset");
            Frames(0.2f);
            // Delete Preset asks first, so the preset still exists until Yes.
            Assert.Equal(new[] { "dark" }, ThemeManager.GetThemeNames());
            Commands.Click("Yes");
            Frames(0.2f);
            Assert.Empty(ThemeManager.GetThemeNames());
            Assert.Null(Object.FindObjectOfType<PresetButton>());
            // The first Escape closes only the presets panel and leaves the settings screen
            // active, and the second Escape closes the screen.
            UnityEngine.Input.Press(KeyCode.Escape);
            Frames(0.8f);
            Assert.False(settings.presetsPanel.activeSelf);
            Assert.True(settings.gameObject.activeSelf);
            UnityEngine.Input.Press(KeyCode.Escape);
            Frames(0.8f);
            Assert.Null(Object.FindObjectOfType<Settings>());
        }

        [Fact]
        public void ThemeResourcesReachTheirBindingsAndAltRReloadsThem()
        {
            StartGame();
            Frames(0.7f);
            ResourceManager resources = ResourceManager.instance;
            Image play = Find<Image>("Play");
            // The Play button must use the very sprite and bold font objects that ResourceManager
            // loaded, not copies.
            Assert.Same(resources.buttonSprite, play.sprite);
            // The button sprite is expected to carry a 127-pixel nine-slice border on every side.
            Assert.Equal(new Vector4(127, 127, 127, 127), play.sprite.border);
            Assert.Same(resources.boldFont, play.GetComponentInChildren<TMP_Text>().font);
            Assert.Equal("Comfortaa-Bold", resources.boldFont.name);
            Assert.Equal(4, resources.typeSounds.Count);
            // The gradient tint is given as a Color32 with alpha 65 and compared as a Color. The
            // shadow alpha is checked on the 0 to 255 scale as 100.
            Assert.Equal((Color)new Color32(0x30, 0x16, 0x00, 65), play.transform.Find("Gradient").GetComponent<Image>().color);
            Assert.Equal(100, ((Color32)play.GetComponent<Shadow>().effectColor).a);

            // The user theme's button sprite is replaced with a 4 by 4 image, and holding Alt and
            // R must reload it, so the Play sprite becomes 4 pixels wide.
            File.WriteAllBytes(ThemePaths.GetThemeResourceFullPath(ThemeManager.userThemeName, "sprites/button.png"), new Texture2D(4, 4).EncodeToPNG());
            UnityEngine.Input.Hold(KeyCode.LeftAlt);
            UnityEngine.Input.Hold(KeyCode.R);
            Frames(0.1f);
            Assert.Equal(4, Find<Image>("Play").sprite.texture.width);

            UserSettings settings = SettingsManager.LoadUserSettingsOrDefault();
            settings.saturation = -40;
            settings.particles = false;
            SettingsManager.SaveUserSettings(settings);
            // After the saved settings are changed, ColorManager reloads them and each
            // ChangeUiColor refreshes before the checks.
            ColorManager.instance.LoadSettings();
            foreach (ChangeUiColor colors in Object.FindObjectsOfType<ChangeUiColor>())
                colors.UpdateColor();
            Object.FindObjectOfType<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile.TryGetSettings(out UnityEngine.Rendering.PostProcessing.ColorGrading grading);
            // A saturation of -40 must reach the post-processing colour grading unchanged.
            Assert.Equal(-40f, grading.saturation.value);
            // Turning particles off must leave no Particles object.
            Assert.Null(Find<RandomRotation>("Particles"));
        }

        [Fact]
        public void AltWheelOpensTheOverlayOnTheAppliedVolumesThenChangesTheMusicVolume()
        {
            OpenSettings();
            Commands.Click("Audio");
            // Music 0.3 and SFX 0.7 are applied before leaving, so the overlay starts from the
            // applied values.
            Commands.Slide("Music", 0.3f);
            Commands.Slide("SFX", 0.7f);
            Commands.Click("Apply");
            Commands.Click("Back");
            Frames(0.8f);
            VolumeManager volume = Object.FindObjectOfType<VolumeManager>();
            Assert.False(volume.panel.activeSelf);
            UnityEngine.Input.Hold(KeyCode.LeftAlt);
            // While Alt is held, the wheel opens the overlay and changes the music volume. The
            // numbers fit 0.1 per scroll unit: 0.3 plus 3 gives 0.6, then plus 2 gives 0.8.
            UnityEngine.Input.Scroll(3);
            Frames(0.1f);
            Assert.True(volume.panel.activeSelf);
            Assert.Equal(0.6f, volume.musicVol.value, 3);
            // The SFX volume of 0.7 is shown as the percentage 70 and is left unchanged by the
            // wheel.
            Assert.Equal("70", volume.sfxText.text);
            UnityEngine.Input.Scroll(2);
            Frames(0.1f);
            UnityEngine.Input.Release(KeyCode.LeftAlt);
            Assert.Equal(0.8f, volume.musicVol.value, 3);
            // Wheel changes are saved straight away, with no Apply step.
            Assert.Equal(0.8f, SettingsManager.LoadUserSettings().musicVol, 3);
            Assert.Equal(0.7f, SettingsManager.LoadUserSettings().sfxVol, 3);
            Frames(2.5f);
            // After 2.5 seconds without scrolling, the overlay has hidden itself.
            Assert.False(volume.panel.activeSelf);

            Commands.Click("Settings");
            Frames(0.8f);
            Settings settings = Object.FindObjectOfType<Settings>();
            Assert.Equal("80", settings.musicText.text);
            // Reopened settings show the saved music volume of 80 with nothing pending.
            Assert.False(settings.applyButton.activeSelf);
        }

        [Fact]
        public void LastFmSignInShowsTheUserAndPictureAndSignOutAsksFirst()
        {
            using (LastFmStandIn lastFm = new LastFmStandIn())
            {
                Settings settings = OpenSettings();
                Commands.Click("Last.fm");
                Commands.Type("Username alice");
                Commands.Type("Password guess");
                int changes = 0;
                // Status changes are counted so the test can wait for the first login attempt to
                // finish.
                ColorManager.instance.lfm.LoginStatusChange += (s, e) => changes++;
                Commands.Click("Log In");
                FramesUntil(() => changes == 1);
                // The attempt with the password guess must leave the user logged out, with the
                // login button still shown.
                Assert.False(ColorManager.instance.lfm.loggedIn);
                Assert.True(settings.loginButton.activeSelf);

                // The password field is cleared first, so the newly typed password replaces the
                // old one.
                settings.passwordInput.text = "";
                Commands.Type("Password wonder");
                Commands.Click("Log In");
                // A successful login is waited for until the profile picture arrives. It must show
                // the user name, swap the buttons and turn scrobbling on.
                FramesUntil(() => settings.profileImage.texture != null);
                Assert.Equal("alice", settings.usernameText.text);
                Assert.True(ColorManager.instance.lfm.loggedIn, "logged in");
                Assert.False(settings.loginButton.activeSelf, "login button");
                Assert.True(settings.logoutButton.activeSelf);
                Assert.True(settings.scrobble);

                Commands.Click("Log Out");
                Frames(0.2f);
                // Log Out asks first and stays logged in until Yes.
                Assert.True(ColorManager.instance.lfm.loggedIn);
                Commands.Click("Yes");
                Frames(0.2f);
                Assert.False(ColorManager.instance.lfm.loggedIn);
                Assert.True(settings.loginButton.activeSelf);
                Assert.False(settings.usernameText.gameObject.activeInHierarchy);
            }
        }
    }
}
