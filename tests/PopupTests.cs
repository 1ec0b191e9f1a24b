/*
 * Drives popups through the running game. A popup is built by PopupManager with two buttons and
 * checked for its description, panel size and button labels. Clicking one button must run only
 * that button's event and remove the popup, and a second popup must then open and close the same
 * way. A second test opens the quit popup from the main menu and expects it, with its title, to
 * still be present after switching to the Map Editor scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class PopupTests : GameTest
    {
        [Fact]
        public void PopupShowsItsButtonsRunsTheChosenOneAndCloses()
        {
            StartGame();
            // Counters let the test prove which button's event ran and how many times.
            int yes = 0, no = 0;
            UnityEvent yesEvent = new UnityEvent(), noEvent = new UnityEvent();
            yesEvent.AddListener(() => yes++);
            noEvent.AddListener(() => no++);

            Object.FindObjectOfType<PopupManager>().InstantiatePopup("Title", "Text",
                new[] { new NotificationButton("Yes", yesEvent), new NotificationButton("No", noEvent) }, new Vector2(640, 320));
            Frames(0.2f);
            Popup popup = Object.FindObjectOfType<Popup>();
            Assert.Equal("Text", popup.description.text);
            Assert.Equal(new Vector2(640, 320), popup.panel.sizeDelta);
            Assert.Equal(2, popup.buttonHolder.childCount);
            // Each button's label is read from its child at index 2, so the second button, index
            // 1, must read No.
            Assert.Equal("No", popup.buttonHolder.GetChild(1).GetChild(2).GetComponent<TMP_Text>().text);

            Commands.Click("No");
            Frames(0.2f);
            Assert.Equal(0, yes);
            Assert.Equal(1, no);
            Assert.Null(Object.FindObjectOfType<Popup>());

            // The same noEvent is reused, so after this popup closes the count must reach 2.
            Object.FindObjectOfType<PopupManager>().InstantiatePopup("Again", "Text",
                new[] { new NotificationButton("No", noEvent) }, new Vector2(640, 320));
            Frames(0.2f);
            Commands.Click("No");
            Frames(0.2f);
            Assert.Equal(2, no);
            Assert.Null(Object.FindObjectOfType<Popup>());
            // The error text gathered during the run must hold no MissingReferenceException, so
            // nothing may still reach the first popup after it was destroyed.
            Assert.DoesNotContain("MissingReferenceException", errors.ToString());
        }

        [Fact]
        public void PopupOutlivesASceneChange()
        {
            StartGame();
            // The quit popup is raised directly, and one frame runs before the scene change so it
            // exists when the click happens.
            Object.FindObjectOfType<MainMenu>().PopupQuit();
            Host.Frame();
            Commands.Click("Map Editor");
            Frames(0.7f);
            Assert.Equal("Map Editor", Host.activeScene);
            Assert.Equal("Exit game?", Object.FindObjectOfType<Popup>().title.text);
        }
    }
}
