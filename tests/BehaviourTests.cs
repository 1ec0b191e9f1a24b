/*
 * Xunit tests that run the game's small behaviour components frame by frame and check what each
 * leaves behind. They cover audio lookup and the one-shot sound objects, self-removing timers, the
 * cursor, tilting, scrolling, key and click handlers, off-screen culling and the TextMeshPro
 * sample validators. Each test first loads a scene: the game through StartGame, an empty scene
 * registered with Host.AddScene, or the TMP samples. It then builds or finds objects, feeds input
 * through Input, EventSystem.current or Commands, advances time with Host.Frame or Frames, and
 * asserts on component state.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class BehaviourTests : GameTest
    {
        [Fact]
        public void SoundsPlayByNameAndClickHoverAndTypeSoundsRemoveThemselves()
        {
            StartGame();
            ResourceManager resources = ResourceManager.instance;
            GameObject go = new GameObject("Audio Manager");
            // The object stays inactive until sfx is filled in, so the manager's startup runs with
            // the sound list already in place; the asserts below rely on that startup having
            // created sfx[0].source.
            go.SetActive(false);
            AudioManager audio = go.AddComponent<AudioManager>();
            audio.sfx = new[] { new Sound { name = "click", clip = resources.click1, volume = 0.5f, pitch = 1 } };
            go.SetActive(true);
            audio.Play("click");
            Assert.True(audio.sfx[0].source.isPlaying);
            Assert.Equal(0.5f, audio.sfx[0].source.volume);
            // An unknown name only writes an error, captured in errors, and the test goes on, so
            // Play must not throw here.
            audio.Play("missing");
            Assert.Contains("Sound missing not found.", errors.ToString());

            Commands.Click("Credits");
            AudioSource click = Object.FindObjectsOfType<AudioSource>().Single(a => a.name == "Sound(Clone)" && a.clip == resources.click1);
            Assert.True(click.isPlaying);
            // The click clip has stopped within 0.5 s, yet its object still exists; it is removed
            // only by 0.7 s in all, so removal lags the end of the sound.
            Frames(0.5f);
            Assert.False(click.isPlaying);
            Assert.True(click);
            Frames(0.2f);
            Assert.Null(Find<AudioSource>("Sound(Clone)"));

            // The pointer enters the Label child, not the button itself, and the hover clip must
            // still play.
            EventSystem.current.PointerEnter(Find<Button>("Back").transform.Find("Label").gameObject);
            Assert.Same(resources.hover, Find<AudioSource>("Sound(Clone)").clip);
            Kit.Field("Keyboard", null);
            Host.Frame();
            Commands.Type("Keyboard a");
            // Typing one character into the Keyboard field must spawn a sound whose clip is one of
            // resources.typeSounds; the check looks at the last AudioSource that FindObjectsOfType
            // returns.
            Assert.Contains(Object.FindObjectsOfType<AudioSource>().Last().clip, resources.typeSounds);
        }

        [Fact]
        public void UntilDestroyCountsScaledTimeOrStoppedSound()
        {
            Host.AddScene("Empty", () => { });
            Host.LoadScene("Empty");
            UntilDestroy timed = new GameObject("Timed").AddComponent<UntilDestroy>();
            timed.time = 0.5f;
            Frames(0.45f);
            Assert.True(timed);
            // Worked numbers for a 0.5 s timer: 0.45 s pass at scale 1. Then 0.1 s at scale 0.25
            // adds only 0.025, giving 0.475, so the object survives. The next 0.2 s adds 0.05,
            // giving 0.525, which is past 0.5, so it is gone.
            Time.timeScale = 0.25f;
            Frames(0.1f);
            Assert.True(timed);
            Frames(0.2f);
            Assert.False(timed);
            Time.timeScale = 1;
            GameObject sounding = new GameObject("Sounding", typeof(AudioSource));
            // In audio mode the source never plays, yet the object is still alive at 0.45 s and
            // gone by 0.55 s, so a stopped sound is outlived by roughly half a second.
            sounding.AddComponent<UntilDestroy>().audio = true;
            Frames(0.45f);
            Assert.True(sounding);
            Frames(0.1f);
            Assert.False(sounding);
        }

        [Fact]
        public void KeysPointersCursorScrollsAndVisibilityBehaveAsWritten()
        {
            StartGame();
            Frames(0.7f);
            MouseCursor cursor = Object.FindObjectOfType<MouseCursor>();
            Input.MoveMouse(new Vector3(1920, 1080, 0));
            Host.Frame();
            // The pointer at (1920, 1080) must put the cursor at (5·16/9, 5, 0), about (8.89, 5,
            // 0). The expected value treats that pixel as the view's top-right corner, 5 units up
            // and 16/9 as far across from the centre.
            Assert.Equal(new Vector3(5 * 16f / 9, 5, 0), cursor.transform.position);
            Assert.False(Cursor.visible);
            Input.Press(KeyCode.Mouse0);
            Host.Frame();
            Assert.Contains("Click", cursor.GetComponent<Animator>().triggers);
            PriveRex.UserSettings settings = PriveRex.SettingsManager.LoadUserSettingsOrDefault();
            settings.systemCursor = true;
            PriveRex.SettingsManager.SaveUserSettings(settings);
            // Start is called again after the settings change, because the cursor reads
            // systemCursor there; it then shows the system cursor and hides its own sprite.
            cursor.Start();
            Host.Frame();
            Assert.True(Cursor.visible);
            Assert.False(cursor.GetComponent<SpriteRenderer>().enabled);

            RandomRotation tilt = new GameObject("Tilt").AddComponent<RandomRotation>();
            tilt.randomRot = new Vector2(20, 30);
            Host.Frame();
            // After one frame z lies within randomRot's 20 to 30, with a degree of slack below.
            // Within 5 s it must settle back to near 0.
            Assert.InRange(tilt.transform.eulerAngles.z, 19, 30);
            Frames(5);
            Assert.InRange(tilt.transform.eulerAngles.z, 0, 1);
            GameObject raised = new GameObject("Raised");
            raised.SetActive(false);
            raised.AddComponent<OnEnablePos>().posY = 2;
            raised.transform.position = new Vector3(3, 0, 1);
            // OnEnable sets only y to posY and keeps x and z, so (3, 0, 1) becomes (3, 2, 1); the
            // position is set while the object is inactive so that enabling comes after it.
            raised.SetActive(true);
            Assert.Equal(new Vector3(3, 2, 1), raised.transform.position);

            Commands.Click("Play");
            Frames(0.7f);
            SmoothScroll scroll = Object.FindObjectOfType<SmoothScroll>();
            ScrollRect list = scroll.GetComponent<ScrollRect>();
            EventSystem.current.PointerEnter(scroll.gameObject);
            Input.Scroll(-1);
            Frames(0.5f);
            // A scroll of -1 with the pointer over the list eases the position to about 0.9 within
            // half a second.
            Assert.InRange(list.verticalNormalizedPosition, 0.89f, 0.91f);
            GameObject other = new GameObject("Other Scroll");
            other.SetActive(false);
            other.AddComponent<ScrollRect>().content = list.content;
            SmoothScroll cover = other.AddComponent<SmoothScroll>();
            cover.scrolls = new[] { scroll };
            other.SetActive(true);
            // A SmoothScroll that lists another in scrolls switches it off while active and back
            // on when disabled.
            Assert.False(scroll.active);
            other.SetActive(false);
            Assert.True(scroll.active);
            GameObject empty = Kit.Node("Empty Scroll", null);
            ScrollRect emptyList = empty.AddComponent<ScrollRect>();
            emptyList.content = (RectTransform)Kit.Node("Empty Content", empty.transform).transform;
            empty.AddComponent<SmoothScroll>();
            EventSystem.current.PointerEnter(empty);
            Frames(0.1f);
            // An empty content must not turn the normalized position into NaN.
            Assert.False(float.IsNaN(emptyList.verticalNormalizedPosition));

            RotateObject spinner = new GameObject("Spinner").AddComponent<RotateObject>();
            Frames(0.5f);
            // With default settings the spinner turns 15° in 0.5 s, that is 30° per second,
            // checked to two decimal places.
            Assert.Equal(15f, spinner.transform.eulerAngles.z, 2);

            int menus = 0;
            GameObject target = new GameObject("Target");
            UiOnClick right = target.AddComponent<UiOnClick>();
            right.rightClickEvent.AddListener(() => menus++);
            EventSystem.current.PointerClick(target, PointerEventData.InputButton.Left);
            EventSystem.current.PointerClick(target, PointerEventData.InputButton.Right);
            // Only the right click raises rightClickEvent, so the left click adds nothing and the
            // count is 1.
            Assert.Equal(1, menus);

            GameObject seen = new GameObject("Seen", typeof(SpriteRenderer));
            seen.AddComponent<OffscreenVis>();
            Host.Frame();
            seen.transform.position = new Vector3(20, 0, 0);
            Host.Frame();
            // At x = 20 the sprite is past the half-width of about 8.89 seen above, so rendering
            // is forced off; back at the origin it is on again.
            Assert.True(seen.GetComponent<SpriteRenderer>().forceRenderingOff);
            seen.transform.position = Vector3.zero;
            Host.Frame();
            Assert.False(seen.GetComponent<SpriteRenderer>().forceRenderingOff);
        }

        [Fact]
        public void CallFunctionWithKeyFiresAndSilencesTheListedOnesWhileEnabled()
        {
            Host.AddScene("Empty", () => { });
            Host.LoadScene("Empty");
            int fired = 0;
            CallFunctionWithKey back = new GameObject("Back").AddComponent<CallFunctionWithKey>();
            back.key = KeyCode.Escape;
            back.ev.AddListener(() => fired++);
            GameObject popup = new GameObject("Popup");
            popup.SetActive(false);
            CallFunctionWithKey close = popup.AddComponent<CallFunctionWithKey>();
            close.key = KeyCode.Escape;
            close.bttns = new[] { back };
            Input.Press(KeyCode.Escape);
            Host.Frame();
            // The popup is still inactive, so only Back handles Escape.
            Assert.Equal(1, fired);

            popup.SetActive(true);
            // Activating the popup disables every listed component at once, before any frame runs.
            Assert.False(back.enabled);
            Host.Frame();
            Input.Press(KeyCode.Escape);
            Host.Frame();
            // With Back disabled and Close having no listeners, Escape adds nothing.
            Assert.Equal(1, fired);
            popup.SetActive(false);
            Assert.True(back.enabled);
        }

        [Fact]
        public void TextMeshProSamplesValidateDigitsAndPhoneNumbersAndShowTheSelection()
        {
            Host.LoadScene("TMP Samples");
            Host.Frame();
            Commands.Type("Digits a1b2-3");
            Assert.Equal("123", Find<TMP_InputField>("Digits").text);
            TMP_InputField phone = Find<TMP_InputField>("Phone");
            // Each character is typed on its own and the text is recorded after it, so step i
            // holds i + 1 characters. The tenth digit gives "(123) 456-7890", and the trailing 'x'
            // leaves that text unchanged.
            string[] steps = "1234567890x".Select(c => { Commands.Type("Phone " + c); return phone.text; }).ToArray();
            Assert.Equal("(1", steps[0]);
            Assert.Equal("(123) ", steps[2]);
            Assert.Equal("(123) 456-", steps[5]);
            Assert.Equal("(123) 456-7890", steps[10]);

            TMP_Text selection = Find<TMP_Text>("Selection");
            Commands.Click("Show");
            Assert.Equal("Error: Please make a selection", selection.text);
            Commands.Call("TMP_Dropdown[Options].set_value 2");
            Commands.Call("TMP_Dropdown[Placeholder].set_value 1");
            Commands.Click("Show");
            // The message gives the Options value, then the Placeholder value.
            Assert.Equal("Selected values:\n2 - 1", selection.text);
        }
    }
}
