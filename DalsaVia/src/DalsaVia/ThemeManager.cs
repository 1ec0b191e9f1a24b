/*
 * Manages themes stored as folders under Themes, each holding theme-info.json, a background image
 * and an optional resources subfolder. Editing happens in a working theme named .user-theme:
 * LoadUserThemeInfo creates it with built-in defaults on first use, and ApplyThemeToUserTheme
 * copies a saved theme into it. ApplyBackgroundToUserTheme replaces its background, and
 * SaveUserThemeAs copies it out under a new name. Themes travel as zip files of a theme folder:
 * CompressThemeToFile writes one, and LoadThemeNameAndExtractThemeFromFile validates and installs
 * one. HexToColor and ColorToHex convert between Unity colours and the theme's hex strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace DalsaVia {
    public class ThemeManager {
        /// <summary>
        /// GetThemeNames leaves this folder out, so the working theme does not appear in theme
        /// lists.
        /// </summary>
        public static string userThemeName = ".user-theme";

        /// <summary>
        /// A theme counts as existing only if its theme-info.json file is present; a bare folder
        /// does not count.
        /// </summary>
        public static bool ThemeExists(string themeName) {
            return File.Exists(ThemePaths.GetThemeInfoPath(themeName));
        }

        /// <summary>
        /// Returns the name of each subfolder of Themes except the working theme, whether or not
        /// that subfolder holds theme-info.json. Directory.GetDirectories throws if the Themes
        /// folder has not been created yet.
        /// </summary>
        public static string[] GetThemeNames() {
            string[] themeDirectories = Directory.GetDirectories(ThemePaths.GetThemesFolderPath());

            List<string> themeNames = new List<string>();

            for (int i = 0; i < themeDirectories.Length; i++) {
                string themeName = new DirectoryInfo(themeDirectories[i]).Name;

                if (themeName == userThemeName)
                    continue;

                themeNames.Add(themeName);
            }

            return themeNames.ToArray();
        }

        /// <summary>
        /// Deletes any existing theme with the target name first, then writes the working theme's
        /// info, background and resources into the new folder.
        /// </summary>
        public static void SaveUserThemeAs(string newName) {
            if (ThemeExists(newName))
                DeleteTheme(newName);

            ThemeInfo userThemeInfo = LoadUserThemeInfo();

            // Captured before the rename because the path is built from themeName; after the
            // rename it would point into the new folder.
            string currentBackgroundPath = ThemePaths.GetBackgroundPath(userThemeInfo);

            userThemeInfo.themeName = newName;
            // SaveThemeInfo creates the new theme folder, which File.Copy on a later line needs as
            // its destination.
            SaveThemeInfo(userThemeInfo);

            File.Copy(currentBackgroundPath, ThemePaths.GetBackgroundPath(userThemeInfo));

            if (ThemePaths.HasResourcesFolder(userThemeName)) {
                Selroto.Other.CopyDirectory(ThemePaths.GetThemeResourcesPath(userThemeName),
                    ThemePaths.GetThemeResourcesPath(userThemeInfo.themeName));
            }
        }

        /// <summary>
        /// Makes the working theme a copy of the given theme's info, background and resources. The
        /// caller's object is changed in place, so afterwards its themeName is .user-theme.
        /// </summary>
        public static void ApplyThemeToUserTheme(ThemeInfo themeInfo) {
            string themeName = themeInfo.themeName;

            // Applying the working theme to itself does nothing.
            if (themeName == userThemeName)
                return;

            // The source background path must be taken while themeName still names the source
            // theme.
            string currentBackgroundPath = ThemePaths.GetBackgroundPath(themeInfo);

            // Loaded to learn the working theme's current background file name before it is
            // overwritten; this also creates the working theme if it is missing.
            ThemeInfo userThemeInfo = LoadUserThemeInfo();

            themeInfo.themeName = userThemeName;
            SaveThemeInfo(themeInfo);

            File.Delete(ThemePaths.GetBackgroundPath(userThemeInfo));
            File.Copy(currentBackgroundPath, ThemePaths.GetBackgroundPath(themeInfo));

            // themeInfo.themeName now equals userThemeName, so this clears the working theme's
            // resources. If the source theme has none, the working theme stays without a resources
            // folder until LoadUserThemeInfo copies the defaults back in.
            if (ThemePaths.HasResourcesFolder(themeInfo.themeName))
                Directory.Delete(ThemePaths.GetThemeResourcesPath(userThemeName), true);

            if (ThemePaths.HasResourcesFolder(themeName)) {
                Selroto.Other.CopyDirectory(ThemePaths.GetThemeResourcesPath(themeName),
                    ThemePaths.GetThemeResourcesPath(userThemeName));
            }
        }

        /// <summary>
        /// Throws when the name inside the file differs from the folder name, since every later
        /// path is built from the stored name and would point at another folder.
        /// </summary>
        public static ThemeInfo LoadThemeInfo(string themeName) {
            ThemeInfo themeInfo = Selroto.Json.DeserializeFromFile<ThemeInfo>(ThemePaths.GetThemeInfoPath(themeName));

            if (themeInfo.themeName != themeName) {
                throw new System.Exception("Theme's name doesn't match name in " +
                                           ThemePaths.themeInfoFilename);
            }

            return themeInfo;
        }

        /// <summary>
        /// Creates the Themes folder and the theme's folder if needed before writing the JSON, so
        /// it also serves to create a new theme.
        /// </summary>
        public static void SaveThemeInfo(ThemeInfo themeInfo) {
            ThemePaths.CreateThemesDirectory();
            ThemePaths.CreateThemeDirectory(themeInfo);

            Selroto.Json.SerializeToFile(ThemePaths.GetThemeInfoPath(themeInfo.themeName), themeInfo);
        }

        /// <summary>
        /// Returns the working theme, creating it on the first call. An existing working theme that
        /// lacks a resources folder gets the default resources copied in before it is loaded.
        /// </summary>
        public static ThemeInfo LoadUserThemeInfo() {
            if (ThemeExists(userThemeName)) {
                if (!ThemePaths.HasResourcesFolder(userThemeName)) {
                    Selroto.Other.CopyDirectory(ThemePaths.GetDefaultResourcesFolderPath(),
                        ThemePaths.GetThemeResourcesPath(userThemeName));
                }

                return LoadThemeInfo(userThemeName);
            }

            // This is the built-in starting theme, and its resource paths are relative.
            // buttonSprite is the only sprite that sets pixelsPerUnit (256) and a border (127 on
            // each side); the rest keep the constructor's 100 and no border.
            ThemeInfo defaultTheme = new ThemeInfo() {
                themeName = userThemeName,

                boxColor = "FEFFF2",
                buttonColor = "F6C151",
                textColor = "FBFFEA",
                textColor2 = "301600",
                shadowAlpha = 100,
                buttonGradient = true,
                cursorOutline = "311700",
                cursorBase = "FCFFEB",
                timelineColor = "7D693E",

                perfectColor = "FFB58F",
                goodColor = "49CD79",
                missColor = "C00929",
                noteColor = "FEFFF2",
                noteTextColor = "301600",

                backgroundFileName = "background.png",

                resourceOverride = new ResourceOverride() {
                    spriteOverride = new SpriteOverride() {
                        typoSprite = new CustomSprite() {
                            imagePath = "sprites/logo/1-typo.png"
                        },
                        jamSprite = new CustomSprite() {
                            imagePath = "sprites/logo/2-jam.png"
                        },
                        underscoreSprite = new CustomSprite() {
                            imagePath = "sprites/logo/3-underscore.png"
                        },

                        typoGradientSprite = new CustomSprite() {
                            imagePath = "sprites/logo/1-typo-gradient.png"
                        },
                        jamGradientSprite = new CustomSprite() {
                            imagePath = "sprites/logo/2-jam-gradient.png"
                        },
                        underscoreGradientSprite = new CustomSprite() {
                            imagePath = "sprites/logo/3-underscore-gradient.png"
                        },

                        buttonSprite = new CustomSprite() {
                            imagePath = "sprites/button.png",
                            pixelsPerUnit = 256,
                            spriteBorder = new CustomSpriteBorder() {
                                left = 127,
                                top = 127,
                                right = 127,
                                bottom = 127
                            }
                        },

                        cursorBaseSprite = new CustomSprite() {
                            imagePath = "sprites/cursor-base.png"
                        },
                        cursorOutlineSprite = new CustomSprite() {
                            imagePath = "sprites/cursor-outline.png"
                        },

                        perfectHitSprite = new CustomSprite() {
                            imagePath = "sprites/perfect-hit.png"
                        },
                        goodHitSprite = new CustomSprite() {
                            imagePath = "sprites/good-hit.png"
                        },
                        missedHitSprite = new CustomSprite() {
                            imagePath = "sprites/missed-hit.png"
                        },

                        applySprite = new CustomSprite() {
                            imagePath = "sprites/icons/apply.png",
                        },
                        arrowSprite = new CustomSprite() {
                            imagePath = "sprites/icons/arrow.png"
                        },
                        audioSprite = new CustomSprite() {
                            imagePath = "sprites/icons/audio.png"
                        },
                        backgroundSprite = new CustomSprite() {
                            imagePath = "sprites/icons/background.png"
                        },
                        deleteSprite = new CustomSprite() {
                            imagePath = "sprites/icons/delete.png"
                        },
                        discordSprite = new CustomSprite() {
                            imagePath = "sprites/icons/discord.png"
                        },
                        displaySprite = new CustomSprite() {
                            imagePath = "sprites/icons/display.png"
                        },
                        editSprite = new CustomSprite() {
                            imagePath = "sprites/icons/edit.png"
                        },
                        exportSprite = new CustomSprite() {
                            imagePath = "sprites/icons/export.png"
                        },
                        fileSprite = new CustomSprite() {
                            imagePath = "sprites/icons/file-explorer.png"
                        },
                        gearSprite = new CustomSprite() {
                            imagePath = "sprites/icons/gear.png"
                        },
                        heartSprite = new CustomSprite() {
                            imagePath = "sprites/icons/heart.png"
                        },
                        infoSprite = new CustomSprite() {
                            imagePath = "sprites/icons/info.png"
                        },
                        listSprite = new CustomSprite() {
                            imagePath = "sprites/icons/list.png"
                        },
                        loadingSprite = new CustomSprite() {
                            imagePath = "sprites/icons/loading-circle.png"
                        },
                        difficultySprite = new CustomSprite() {
                            imagePath = "sprites/icons/map-difficulty.png"
                        },
                        menuSprite = new CustomSprite() {
                            imagePath = "sprites/icons/menu.png"
                        },
                        presetSprite = new CustomSprite() {
                            imagePath = "sprites/icons/preset.png"
                        },
                        quitSprite = new CustomSprite() {
                            imagePath = "sprites/icons/quit.png"
                        },
                        refreshSprite = new CustomSprite() {
                            imagePath = "sprites/icons/refresh.png"
                        },
                        retrySprite = new CustomSprite() {
                            imagePath = "sprites/icons/retry.png"
                        },
                        themeSprite = new CustomSprite() {
                            imagePath = "sprites/icons/theme.png"
                        },
                        addSprite = new CustomSprite() {
                            imagePath = "sprites/icons/add.png"
                        },

                        capsSprite = new CustomSprite() {
                            imagePath = "sprites/caps.png"
                        },
                        noteSprite = new CustomSprite() {
                            imagePath = "sprites/note/note.png"
                        },

                        spaceSprite = new CustomSprite() {
                            imagePath = "sprites/note/space.png"
                        },
                        enterSprite = new CustomSprite() {
                            imagePath = "sprites/note/enter.png"
                        },
                        capsLockSprite = new CustomSprite() {
                            imagePath = "sprites/note/caps-lock.png"
                        },
                        anySprite = new CustomSprite() {
                            imagePath = "sprites/note/any.png"
                        },
                    },
                    audioOverride = new AudioOverride() {
                        menuSongs = new List<CustomAudio>() {
                            new CustomAudio() {
                                // Only the menu songs carry a bpm, 170 each; the sound effects
                                // leave it null.
                                audioPath = "audio/menu/menu-loop-1.wav",
                                bpm = 170
                            },
                            new CustomAudio() {
                                audioPath = "audio/menu/menu-loop-2.wav",
                                bpm = 170
                            },
                        },

                        click1 = new CustomAudio() {
                            audioPath = "audio/sfx/click-1.wav"
                        },
                        click2 = new CustomAudio() {
                            audioPath = "audio/sfx/click-2.wav"
                        },
                        hover = new CustomAudio() {
                            audioPath = "audio/sfx/hover.wav"
                        },

                        typeSounds = new List<CustomAudio>() {
                            new CustomAudio() {
                                audioPath = "audio/sfx/type/type-1.wav"
                            },
                            new CustomAudio() {
                                audioPath = "audio/sfx/type/type-2.wav"
                            },
                            new CustomAudio() {
                                audioPath = "audio/sfx/type/type-3.wav"
                            },
                            new CustomAudio() {
                                audioPath = "audio/sfx/type/type-4.wav"
                            }
                        },

                        hitSound = new CustomAudio() {
                            audioPath = "audio/sfx/keys/hit.wav"
                        },
                        missSound = new CustomAudio() {
                            audioPath = "audio/sfx/keys/miss.wav"
                        },
                    },
                    fontOverride = new FontOverride() {
                        normalFontPath = "fonts/Comfortaa-Light.ttf",
                        boldFontPath = "fonts/Comfortaa-Bold.ttf",
                        gameplayFontPath = "fonts/VECTRO-Bold.otf",
                        noteFontPath = "fonts/Comfortaa-Bold.ttf"
                    }
                }
            };

            // Saved first so the theme folder exists before the background and resources are
            // written into it.
            SaveThemeInfo(defaultTheme);

            // The background comes from a Unity Resources sprite named default-background,
            // re-encoded as PNG and saved under backgroundFileName.
            byte[] defaultBackgroundBytes = Resources.Load<Sprite>("default-background").texture.EncodeToPNG();
            File.WriteAllBytes(ThemePaths.GetBackgroundPath(defaultTheme), defaultBackgroundBytes);

            Selroto.Other.CopyDirectory(ThemePaths.GetDefaultResourcesFolderPath(),
                ThemePaths.GetThemeResourcesPath(defaultTheme.themeName));

            return defaultTheme;
        }

        /// <summary>
        /// Removes the whole theme folder recursively, and throws if the folder does not exist.
        /// </summary>
        public static void DeleteTheme(string themeName) {
            Directory.Delete(ThemePaths.GetThemePath(themeName), true);
        }

        /// <summary>
        /// The save after UpdateBackground is what makes theme-info.json name the new file rather
        /// than the deleted one.
        /// </summary>
        public static void ApplyBackgroundToUserTheme(string backgroundPath) {
            ThemeInfo userTheme = LoadUserThemeInfo();

            userTheme.UpdateBackground(backgroundPath);
            SaveThemeInfo(userTheme);
        }

        /// <summary>
        /// CreateFromDirectory stores the folder's contents at the root of the zip, which is where
        /// the importer looks for theme-info.json. It throws if the output file already exists.
        /// </summary>
        public static void CompressThemeToFile(ThemeInfo themeInfo, string outputFilePath) {
            ZipFile.CreateFromDirectory(ThemePaths.GetThemePath(themeInfo.themeName), outputFilePath);
        }

        /// <summary>
        /// Installs a theme from a zip and returns its name. The zip is unpacked to a new temporary
        /// folder, and its theme-info.json supplies the name. The theme is copied in only when that
        /// name resolves to a new direct child of Themes.
        /// </summary>
        public static string LoadThemeNameAndExtractThemeFromFile(string themeFilename) {
            string tempPath = Path.GetTempPath() + "/" + Path.GetRandomFileName();
            Directory.CreateDirectory(tempPath);
            try {
                ZipFile.ExtractToDirectory(themeFilename, tempPath);

                ThemeInfo themeInfo = Selroto.Json.DeserializeFromFile<ThemeInfo>(tempPath + "/" +
                    ThemePaths.themeInfoFilename);

                // Rejects names such as ../x, a/b or blank ones, whose folders would land outside
                // Themes or nested below another folder.
                if (!IsDirectChildOfThemesFolder(themeInfo.themeName)) {
                    throw new Exception("Theme name `" + themeInfo.themeName +
                                        "` is not a valid folder name");
                }

                // An import never overwrites an existing theme.
                if (Directory.Exists(ThemePaths.GetThemePath(themeInfo.themeName))) {
                    throw new Exception("Theme with name `" + themeInfo.themeName +
                                        "` already exists");
                }

                string newThemeFilePath = ThemePaths.GetThemePath(themeInfo.themeName);

                Selroto.Other.CopyDirectory(tempPath, newThemeFilePath);

                return themeInfo.themeName;
            } finally {
                // Runs both on success and on any exception, so the temporary folder is removed
                // either way.
                Directory.Delete(tempPath, true);
            }
        }

        /// <summary>
        /// Resolves the theme folder to a full path and checks that its parent is exactly the
        /// Themes folder. For example, with Themes at /game/Themes, Foo gives /game/Themes/Foo,
        /// whose parent matches. The names . and .. resolve to Themes itself or above it, so they
        /// fail. Trailing separators are trimmed so both sides compare in the same form.
        /// </summary>
        private static bool IsDirectChildOfThemesFolder(string themeName) {
            if (string.IsNullOrWhiteSpace(themeName))
                return false;

            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string themesFolder = Path.GetFullPath(ThemePaths.GetThemesFolderPath()).TrimEnd(separators);
            string themePath = Path.GetFullPath(ThemePaths.GetThemePath(themeName)).TrimEnd(separators);

            return string.Equals(Path.GetDirectoryName(themePath), themesFolder, StringComparison.Ordinal);
        }

        /// <summary>
        /// Drops alpha and truncates each channel, so r = 0.5 gives 127.5, cast to 127 and written
        /// as 7F. Channels are expected to lie in 0 to 1.
        /// </summary>
        public static string ColorToHex(Color color) {
            return $"{(int)(color.r * 255):X2}{(int)(color.g * 255):X2}{(int)(color.b * 255):X2}";
        }

        /// <summary>
        /// Reads the first six characters as RR GG BB hex with no # prefix and returns an opaque
        /// colour, so F6C151 gives r = 246/255, about 0.965. Shorter strings or non-hex digits
        /// throw.
        /// </summary>
        public static Color HexToColor(string hex) {
            int r = Convert.ToInt32(hex.Substring(0, 2), 16);
            int g = Convert.ToInt32(hex.Substring(2, 2), 16);
            int b = Convert.ToInt32(hex.Substring(4, 2), 16);

            return new Color(r / 255f, g / 255f, b / 255f, 1f);
        }
    }
}
