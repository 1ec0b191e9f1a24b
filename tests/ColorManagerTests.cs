/*
 * Checks that ColorManager starts with the default theme colors, a frame cap of 240 and a
 * 1-pixel-wide background, picks up a changed theme and changed user settings when LoadSettings is
 * called, and stays the only instance when its scene is loaded again.
 */
using DalsaVia;
using PriveRex;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ColorManagerTests : RunFolder
    {
        [Fact]
        public void LoadsTheChangedThemeAndSettingsAndStaysSingle()
        {
            // The builder runs on every load of "Scene", so the second load below builds a second
            // ColorManager.
            Host.AddScene("Scene", () => new GameObject("Managers").AddComponent<ColorManager>());
            Host.LoadScene("Scene");
            ColorManager colors = ColorManager.instance;
            Assert.Equal("FEFFF2", colors.boxColor);
            Assert.Equal("7D693E", colors.timeLineColor);
            Assert.Equal(240, Application.targetFrameRate);
            Assert.Equal(1, colors.background.texture.width);

            ThemeInfo theme = ThemeManager.LoadUserThemeInfo();
            theme.boxColor = "112233";
            theme.timelineColor = "445566";
            ThemeManager.SaveThemeInfo(theme);
            UserSettings settings = SettingsManager.LoadUserSettingsOrDefault();
            settings.fpsCap = 0;
            settings.scrollSpeed = 7;
            settings.deleteNote = true;
            SettingsManager.SaveUserSettings(settings);
            // Theme and settings are first written to disk, then LoadSettings reads them back; the
            // asserts below check the values it read.
            colors.LoadSettings();

            Assert.Equal("112233", colors.boxColor);
            Assert.Equal("445566", colors.timeLineColor);
            Assert.Equal(7f, colors.scrollSpeed);
            Assert.True(colors.deleteNote);
            // An fpsCap of 0 is expected to become -1, Unity's value for the platform's default
            // frame rate.
            Assert.Equal(-1, Application.targetFrameRate);

            Host.LoadScene("Scene");
            Host.Frame();
            // One frame after the reload, the newly built copy must be gone and instance must
            // still be the first object.
            Assert.Single(Object.FindObjectsOfType<ColorManager>());
            Assert.Same(colors, ColorManager.instance);
        }
    }
}
