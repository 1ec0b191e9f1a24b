/*
 * Holds the player's settings as plain properties that SettingsManager writes to and reads from
 * JSON. A new instance starts at zero and false; SettingsManager.DefaultUserSettings supplies the
 * starting values.
 */
namespace PriveRex {
    public class UserSettings {
        public float scrollSpeed { get; set; }
        public float songOffset { get; set; }
        public float fpsCap { get; set; }
        public float saturation { get; set; }
        public float musicVol { get; set; }
        public float sfxVol { get; set; }
        public bool deleteNote { get; set; }
        public bool particles { get; set; }
        public float uiScale { get; set; }
        public bool backgroundShake { get; set; }
        public bool systemCursor { get; set; }
        public float cursorSize { get; set; }
        public bool scrobble { get; set; }
        public bool scrobbleOnDeath { get; set; }
    }
}
