/*
 * Runs the game from the splash scene into the main menu and checks each menu screen, the quit
 * popup, the menu music's beat and the Map Editor button. Each click is followed by 0.7 seconds of
 * frames so panel transitions finish before the checks.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests : GameTest
    {
        [Fact]
        public void MenuOpensEachScreenAndQuitsThroughThePopup()
        {
            StartGame();
            Frames(0.7f);
            MainMenu menu = Object.FindObjectOfType<MainMenu>();
            Assert.True(menu.menuPanel.gameObject.activeInHierarchy);

            Commands.Click("Play");
            Frames(0.7f);
            Assert.True(menu.playPanel.gameObject.activeInHierarchy);
            Assert.False(menu.menuPanel.gameObject.activeInHierarchy);
            // With no maps saved, the No Maps label is fully opaque.
            Assert.Equal(1f, Find<Transform>("No Maps").GetComponent<Graphic>().canvasRenderer.GetAlpha());
            Input.Press(KeyCode.Escape);
            Frames(0.7f);
            Assert.True(menu.menuPanel.gameObject.activeInHierarchy);

            Commands.Click("Credits");
            Frames(0.7f);
            Assert.True(menu.creditsPanel.gameObject.activeInHierarchy);
            Commands.Click("Website");
            // The link is checked through the game's log, which GameTest captures from the
            // console.
            Assert.Contains("Opening URL: https://credits.example/", log.ToString());
            Commands.Click("Back");
            Frames(0.7f);

            Commands.Click("Settings");
            Frames(0.7f);
            Assert.NotNull(Object.FindObjectOfType<Settings>());
            Assert.Equal("10", Find<TMPro.TMP_Text>("Scroll Speed Value").text);
            Commands.Click("Back");
            Frames(0.7f);
            Assert.True(menu.menuPanel.gameObject.activeInHierarchy);
            // The Settings object is expected to exist only while its screen is open.
            Assert.Null(Object.FindObjectOfType<Settings>());

            Commands.Click("Quit");
            Frames(0.7f);
            // Quit only opens a popup, and the quit request is made after Yes.
            Assert.False(Host.quitRequested);
            Commands.Click("Yes");
            Frames(0.7f);
            Assert.True(Host.quitRequested);
        }

        [Fact]
        public void MenuMusicKeepsTheBeat()
        {
            StartGame();
            Frames(1);
            MainMenu menu = Object.FindObjectOfType<MainMenu>();
            Assert.True(menu.song.isPlaying);
            Assert.Equal(170f, menu.bpm);
            Animator background = Find<Animator>("Background");
            int beats = background.triggers.Count(t => t == "Beat");
            bool underscore = menu.underScore.enabled;
            // At 170 BPM a beat lasts 60 / 170 ≈ 0.353 s; 0.373 s rounds to 22 frames, enough for
            // one more Beat trigger and one toggle of the underscore.
            Frames(60f / 170f + 0.02f);
            Assert.Equal(beats + 1, background.triggers.Count(t => t == "Beat"));
            Assert.NotEqual(underscore, menu.underScore.enabled);
        }

        [Fact]
        public void MapEditorLoadsItsSceneAndVersionCheckFailsOffline()
        {
            StartGame();
            // The version check is expected to fail offline and log an error, so frames run until
            // that error appears.
            FramesUntil(() => errors.ToString().Contains("Couldn't check version ("));
            Commands.Click("Map Editor");
            Frames(0.7f);
            Assert.Equal("Map Editor", Host.activeScene);
            Assert.NotNull(Object.FindObjectOfType<InputRecorder>());
            Assert.NotNull(ColorManager.instance);
        }
    }
}
