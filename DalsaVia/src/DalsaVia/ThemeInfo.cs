/*
 * Describes one theme as a plain object that ThemeManager reads from and writes to
 * theme-info.json. It holds colour strings, a background image file name, key colours and a tree
 * of resource overrides for sprites, audio and fonts. Only ThemeInfo has behaviour:
 * UpdateBackground swaps the background file on disk and changes backgroundFileName. The caller
 * must then save the object, as ThemeManager.ApplyBackgroundToUserTheme does, or the JSON keeps
 * naming the deleted file. Every path it touches comes from ThemePaths and is built from
 * themeName, so themeName must be set before any file call.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DalsaVia {
    public class ThemeInfo {
        public string themeName { get; set; }

        /// <summary>
        /// The default theme stores these as six-digit hex strings such as FEFFF2, the form
        /// ThemeManager.HexToColor reads and ColorToHex writes.
        /// </summary>
        public string boxColor { get; set; }
        public string buttonColor { get; set; }
        public string textColor { get; set; }
        public string textColor2 { get; set; }
        public float shadowAlpha { get; set; }
        public bool buttonGradient { get; set; }
        public string cursorOutline { get; set; }
        public string cursorBase { get; set; }
        public string timelineColor { get; set; }

        public string perfectColor { get; set; }
        public string goodColor { get; set; }
        public string missColor { get; set; }
        public string noteColor { get; set; }
        public string noteTextColor { get; set; }
        /// <summary>
        /// Only a file name: ThemePaths.GetBackgroundPath joins it to the folder named by
        /// themeName, so the two fields together locate the image.
        /// </summary>
        public string backgroundFileName { get; set; }

        public List<KeyColor> keyColors { get; set; }

        /// <summary>
        /// Holds relative asset paths such as sprites/button.png, and
        /// ThemePaths.GetThemeResourceFullPath can join such a path to a theme's resources folder.
        /// </summary>
        public ResourceOverride resourceOverride { get; set; }

        /// <summary>
        /// Copies the image at newBackgroundPath into this theme's folder under a new name and
        /// deletes the old background. It throws if the source is missing, before anything on disk
        /// changes.
        /// </summary>
        public void UpdateBackground(string newBackgroundPath) {
            if (!File.Exists(newBackgroundPath))
                throw new System.Exception("New background `" + newBackgroundPath + "` doesn't exist");

            string currentBackgroundPath = ThemePaths.GetBackgroundPath(this);
            string newBackgroundFilename = Path.GetFileName(newBackgroundPath);
            string currentBackgroundFilename = Path.GetFileName(currentBackgroundPath);

            // Names are compared without their directories, so passing the current background
            // itself returns here instead of deleting the file it would then copy from. Any other
            // path ending in the same file name also returns with nothing copied.
            if (currentBackgroundFilename == newBackgroundFilename)
                return;

            string ext = Path.GetExtension(newBackgroundPath);
            // The new name is a GUID plus the source extension, so photo.jpg becomes <guid>.jpg
            // and differs from the name about to be deleted.
            backgroundFileName = $"{System.Guid.NewGuid()}{ext}";

            // The old path was computed before backgroundFileName changed, while the destination
            // on the next line is recomputed from the new name. File.Delete does nothing if the
            // file is already gone.
            File.Delete(currentBackgroundPath);
            File.Copy(newBackgroundPath, ThemePaths.GetBackgroundPath(this));
        }
    }

    public class ResourceOverride {
        public SpriteOverride spriteOverride { get; set; }
        public AudioOverride audioOverride { get; set; }
        public FontOverride fontOverride { get; set; }
    }

    public class SpriteOverride {
        public CustomSprite typoSprite { get; set; }
        public CustomSprite jamSprite { get; set; }
        public CustomSprite underscoreSprite { get; set; }

        public CustomSprite typoGradientSprite { get; set; }
        public CustomSprite jamGradientSprite { get; set; }
        public CustomSprite underscoreGradientSprite { get; set; }

        public CustomSprite buttonSprite { get; set; }

        public CustomSprite cursorBaseSprite { get; set; }
        public CustomSprite cursorOutlineSprite { get; set; }

        public CustomSprite perfectHitSprite { get; set; }
        public CustomSprite goodHitSprite { get; set; }
        public CustomSprite missedHitSprite { get; set; }

        public CustomSprite applySprite { get; set; }
        public CustomSprite arrowSprite { get; set; }
        public CustomSprite audioSprite { get; set; }
        public CustomSprite backgroundSprite { get; set; }
        public CustomSprite deleteSprite { get; set; }
        public CustomSprite discordSprite { get; set; }
        public CustomSprite displaySprite { get; set; }
        public CustomSprite editSprite { get; set; }
        public CustomSprite exportSprite { get; set; }
        public CustomSprite fileSprite { get; set; }
        public CustomSprite gearSprite { get; set; }
        public CustomSprite heartSprite { get; set; }
        public CustomSprite infoSprite { get; set; }
        public CustomSprite listSprite { get; set; }
        public CustomSprite loadingSprite { get; set; }
        public CustomSprite difficultySprite { get; set; }
        public CustomSprite menuSprite { get; set; }
        public CustomSprite presetSprite { get; set; }
        public CustomSprite quitSprite { get; set; }
        public CustomSprite refreshSprite { get; set; }
        public CustomSprite retrySprite { get; set; }
        public CustomSprite themeSprite { get; set; }
        public CustomSprite addSprite { get; set; }

        public CustomSprite capsSprite { get; set; }
        public CustomSprite noteSprite { get; set; }

        public CustomSprite spaceSprite { get; set; }
        public CustomSprite enterSprite { get; set; }
        public CustomSprite capsLockSprite { get; set; }
        public CustomSprite anySprite { get; set; }
    }

    public class AudioOverride {
        public List<CustomAudio> menuSongs { get; set; }

        public CustomAudio click1 { get; set; }
        public CustomAudio click2 { get; set; }
        public CustomAudio hover { get; set; }

        public List<CustomAudio> typeSounds { get; set; }

        public CustomAudio hitSound { get; set; }
        public CustomAudio missSound { get; set; }
    }

    public class CustomSprite {
        public string imagePath { get; set; }
        public CustomSpriteBorder spriteBorder { get; set; }
        public int pixelsPerUnit { get; set; }

        /// <summary>
        /// A sprite whose pixelsPerUnit is not set afterwards keeps 100. In the default theme, only
        /// the button sprite changes it.
        /// </summary>
        public CustomSprite() {
            pixelsPerUnit = 100;
        }
    }

    public class CustomSpriteBorder {
        public int left { get; set; }
        public int top { get; set; }
        public int right { get; set; }
        public int bottom { get; set; }
    }

    public class CustomAudio {
        public string audioPath { get; set; }
        /// <summary>
        /// Null when the clip has no tempo. In the default theme, only the menu songs carry one.
        /// </summary>
        public float? bpm { get; set; }
    }

    public class FontOverride {
        public string normalFontPath { get; set; }
        public string boldFontPath { get; set; }
        public string gameplayFontPath { get; set; }
        public string noteFontPath { get; set; }
    }

    public class KeyColor {
        public string key { get; set; }
        public string color { get; set; }
    }
}
