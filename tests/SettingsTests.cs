/*
 * Exercises SettingsManager and BackgroundManager directly, with no game running, inside the fresh
 * run folder given by RunFolder. One test checks that settings start at their defaults when no
 * file exists and that saved values survive a reload. The other checks that adding a background
 * copies the file into a list of rooted paths, one entry for each addition.
 */
using System.IO;
using EverlyBackgroundManager;
using PriveRex;
using Xunit;

namespace Tests
{
    public class SettingsTests : RunFolder
    {
        [Fact]
        public void SettingsStartAtTheDefaultsAndAreSaved()
        {
            // The run folder starts empty, so no settings file exists yet.
            Assert.False(SettingsManager.UserSettingsExists());
            UserSettings settings = SettingsManager.LoadUserSettingsOrDefault();
            // The defaults include an FPS cap of 240.
            Assert.Equal(240f, settings.fpsCap);

            settings.songOffset = 0.25f;
            settings.particles = false;
            SettingsManager.SaveUserSettings(settings);

            UserSettings loaded = SettingsManager.LoadUserSettingsOrDefault();
            Assert.Equal(0.25f, loaded.songOffset);
            Assert.False(loaded.particles);
            // A field that was never changed is still its default, 10, after saving and loading.
            Assert.Equal(10f, loaded.scrollSpeed);
        }

        [Fact]
        public void BackgroundIsAddedAndListed()
        {
            Assert.Empty(BackgroundManager.GetBackgroundPaths());
            File.WriteAllBytes("sky.jpg", new byte[] { 1, 2 });

            BackgroundManager.AddBackground("sky.jpg");
            // Adding the same file twice gives two entries, so added backgrounds are not merged.
            BackgroundManager.AddBackground("sky.jpg");

            string[] paths = BackgroundManager.GetBackgroundPaths();
            Assert.Equal(2, paths.Length);
            Assert.All(paths, path => Assert.Equal(".jpg", Path.GetExtension(path)));
            // The copy keeps the source's bytes and its .jpg extension, and its path is absolute.
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(paths[0]));
            Assert.True(Path.IsPathRooted(paths[0]));
        }
    }
}
