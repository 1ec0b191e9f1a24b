/*
 * Exercises ThemeManager and ThemePaths on disk in a fresh run folder. The first load creates the
 * user theme with its background and resource files, and restores missing resources on later
 * loads. Presets are saved from, applied to and deleted alongside the user theme, which is never
 * listed among them. Themes are exported to and imported from zip files, and an import is refused
 * when the name is unsafe or already taken. A theme file whose stored name differs from its folder
 * is refused, and colours convert between hex and Color.
 */
using System;
using System.IO;
using DalsaVia;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ThemeTests : RunFolder
    {
        /// <summary>
        /// Builds a path to a file in the user theme's folder.
        /// </summary>
        static string UserTheme(string file) => ThemePaths.GetThemePath(ThemeManager.userThemeName) + "/" + file;

        [Fact]
        public void FirstRunCreatesTheDefaultUserTheme()
        {
            ThemeInfo info = ThemeManager.LoadUserThemeInfo();

            Assert.True(ThemeManager.ThemeExists(ThemeManager.userThemeName));
            Assert.Equal("F6C151", ThemeManager.LoadThemeInfo(ThemeManager.userThemeName).buttonColor);
            Texture2D background = new Texture2D(2, 2);
            Assert.True(background.LoadImage(File.ReadAllBytes(ThemePaths.GetBackgroundPath(info))));
            // The default background is an image 1 pixel wide.
            Assert.Equal(1, background.width);
            Assert.True(File.Exists(ThemePaths.GetThemeResourceFullPath(info.themeName,
                info.resourceOverride.audioOverride.hitSound.audioPath)));
            // The user theme is not counted as a preset.
            Assert.Empty(ThemeManager.GetThemeNames());

            // Once the resources folder is deleted, loading the user theme again must write the
            // default resources back.
            Directory.Delete(ThemePaths.GetThemeResourcesPath(info.themeName), true);
            ThemeManager.LoadUserThemeInfo();
            Assert.True(File.Exists(ThemePaths.GetThemeResourceFullPath(info.themeName,
                info.resourceOverride.fontOverride.boldFontPath)));
        }

        [Fact]
        public void PresetIsSavedListedAppliedAndDeleted()
        {
            ThemeInfo user = ThemeManager.LoadUserThemeInfo();
            File.WriteAllBytes("picture.png", new byte[] { 7 });
            // Applying a background copies it into the user theme under a new name and removes the
            // old background.png.
            ThemeManager.ApplyBackgroundToUserTheme(Path.GetFullPath("picture.png"));
            user = ThemeManager.LoadUserThemeInfo();
            Assert.NotEqual("background.png", user.backgroundFileName);
            Assert.False(File.Exists(UserTheme("background.png")));
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(ThemePaths.GetBackgroundPath(user)));

            user.boxColor = "123456";
            ThemeManager.SaveThemeInfo(user);
            // Saving the user theme as blue copies it, resources folder included, into a preset.
            ThemeManager.SaveUserThemeAs("blue");
            Assert.Equal(new[] { "blue" }, ThemeManager.GetThemeNames());
            Assert.True(ThemePaths.HasResourcesFolder("blue"));

            user.boxColor = "FFFFFF";
            ThemeManager.SaveThemeInfo(user);
            // Applying blue brings back its box colour 123456 over the later FFFFFF and keeps the
            // copied background bytes.
            ThemeManager.ApplyThemeToUserTheme(ThemeManager.LoadThemeInfo("blue"));
            ThemeInfo applied = ThemeManager.LoadUserThemeInfo();
            Assert.Equal("123456", applied.boxColor);
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(ThemePaths.GetBackgroundPath(applied)));
            Assert.True(ThemePaths.HasResourcesFolder(ThemeManager.userThemeName));

            ThemeManager.DeleteTheme("blue");
            Assert.Empty(ThemeManager.GetThemeNames());
        }

        [Fact]
        public void ThemeIsExportedAndImported()
        {
            ThemeManager.LoadUserThemeInfo();
            ThemeManager.SaveUserThemeAs("shared");
            ThemeManager.CompressThemeToFile(ThemeManager.LoadThemeInfo("shared"), "shared.zip");

            // Importing must fail while a theme named shared already exists. After shared is
            // deleted, the same file imports and gives its name back.
            Assert.Throws<Exception>(() => ThemeManager.LoadThemeNameAndExtractThemeFromFile("shared.zip"));

            ThemeManager.DeleteTheme("shared");
            Assert.Equal("shared", ThemeManager.LoadThemeNameAndExtractThemeFromFile("shared.zip"));
            ThemeInfo imported = ThemeManager.LoadThemeInfo("shared");
            Assert.True(File.Exists(ThemePaths.GetBackgroundPath(imported)));
            Assert.True(File.Exists(ThemePaths.GetThemeResourceFullPath("shared",
                imported.resourceOverride.audioOverride.hitSound.audioPath)));
        }

        [Fact]
        public void ImportRefusesANameOutsideTheThemesFolder()
        {
            ThemeInfo info = ThemeManager.LoadUserThemeInfo();
            // Each name is refused: one climbs to the parent folder, one holds a slash, and one is
            // only blank.
            foreach (string name in new[] { "../escaped", "a/b", " " })
            {
                Directory.CreateDirectory("packed");
                info.themeName = name;
                Selroto.Json.SerializeToFile("packed/" + ThemePaths.themeInfoFilename, info);
                File.Delete("bad.zip");
                System.IO.Compression.ZipFile.CreateFromDirectory("packed", "bad.zip");
                Assert.Throws<Exception>(() => ThemeManager.LoadThemeNameAndExtractThemeFromFile("bad.zip"));
            }
            // None of the refused imports may have created a folder outside the themes folder.
            Assert.False(Directory.Exists("escaped"));
        }

        [Fact]
        public void LoadThemeInfoRefusesAMismatchedName()
        {
            ThemeInfo info = ThemeManager.LoadUserThemeInfo();
            info.themeName = "other";
            // The stored name other no longer matches the user theme's folder, so loading must
            // throw.
            Selroto.Json.SerializeToFile(ThemePaths.GetThemeInfoPath(ThemeManager.userThemeName), info);

            Assert.Throws<Exception>(() => ThemeManager.LoadThemeInfo(ThemeManager.userThemeName));
        }

        [Fact]
        public void ColoursConvertToAndFromHex()
        {
            Color color = ThemeManager.HexToColor("F6C151");
            // F6C151 gives green 0xC1, which is 193/255, about 0.757, and alpha is always 1.
            Assert.Equal(0xC1 / 255f, color.g);
            Assert.Equal(1f, color.a);
            // Converting back gives the same upper-case six-digit hex.
            Assert.Equal("F6C151", ThemeManager.ColorToHex(color));
        }
    }
}
