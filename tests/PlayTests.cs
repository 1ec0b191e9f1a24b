/*
 * Plays generated maps through the full game and checks judging, health, death, song offset,
 * pausing and the map selection screen. OpenMap goes from the splash through the Play panel into
 * the Map Player and waits until the map has started. PressAt waits for a song time, presses a key
 * and runs one frame. After each press the tests read InputManager's counters to see how the note
 * was judged.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PlayTests : GameTest
    {
        MapPlayer OpenMap(string name)
        {
            StartGame();
            Frames(0.7f);
            Commands.Click("Play");
            // A non-empty selection shows that the map list has loaded.
            FramesUntil(() => Object.FindObjectOfType<MapListManager>().selectedMap != "");
            Commands.Click(name);
            Frames(0.2f);
            Commands.Click("Play Map");
            FramesUntil(() => Host.activeScene == "Map Player");
            MapPlayer player = Object.FindObjectOfType<MapPlayer>();
            FramesUntil(() => player.started);
            return player;
        }

        static void PressAt(MapPlayer player, float time, KeyCode key)
        {
            // Waiting until one frame (1/60 s) before the target makes the press land on the frame
            // that reaches it: for 1 s the wait ends at about 0.983 s. The frame after the press
            // lets the game handle it.
            FramesUntil(() => player.time >= time - 1 / 60f);
            Input.Press(key);
            Host.Frame();
        }

        [Fact]
        public void NotesAreJudgedAndTheEndScreenShowsTheResults()
        {
            TestMaps.Create("first", 6, 120, ("a", 1f), ("Return", 1.5f), ("b", 2f), ("Space", 2.5f), ("CapsLock", 3f));
            MapPlayer player = OpenMap("first");
            InputManager judge = Object.FindObjectOfType<InputManager>();
            Assert.Equal(5, player.timeLine.childCount);
            Assert.Equal("first", player.mapNameText.text);
            // Each note shows its key as text in its second child and, for keys such as Return and
            // CapsLock, a sprite in its third child.
            Assert.Equal("a", player.timeLine.GetChild(0).GetChild(1).GetComponent<TMP_Text>().text);
            Image enter = player.timeLine.GetChild(1).GetChild(2).GetComponent<Image>();
            Assert.True(enter.enabled);
            Assert.Same(ResourceManager.instance.enterSprite, enter.sprite);
            Assert.Same(ResourceManager.instance.capsLockSprite, player.timeLine.GetChild(4).GetChild(2).GetComponent<Image>().sprite);
            Frames(0.2f);
            // After 0.2 s, the first note's VisibilityController is expected to be off and the
            // last note's on.
            Assert.False(player.timeLine.GetChild(0).GetComponent<VisibilityController>().enabled);
            Assert.True(player.timeLine.GetChild(4).GetComponent<VisibilityController>().enabled);

            PressAt(player, 1f, KeyCode.A);
            Assert.Equal(1, judge.perfects);
            // A Return pressed 0.08 s late counts as good rather than perfect, and the combo still
            // rises to 2.
            PressAt(player, 1.5f + 0.08f, KeyCode.Return);
            Assert.Equal(1, judge.goods);
            Assert.Equal(2, judge.combo);
            FramesUntil(() => player.time > 2.2f);
            // The b note at 2 s is never pressed, so by 2.2 s it is a miss, the combo is reset and
            // health is 453.
            Assert.Equal(0, judge.combo);
            Assert.Equal(453f, judge.health);
            PressAt(player, 2.5f, KeyCode.Space);
            Assert.Equal(2, judge.perfects);
            Host.Frame();
            // After four judged notes, two perfects, one good and one miss, accuracy is expected
            // to be 62.5.
            Assert.Equal(62.5, judge.accuracy);
            PressAt(player, 3f, KeyCode.CapsLock);
            Assert.Equal(3, judge.perfects);

            FramesUntil(() => Find<Transform>("End Screen") != null);
            Frames(5);
            Assert.Equal("3", player.perfectText.text);
            Assert.Equal("1", player.goodText.text);
            // The end screen totals three perfects, the good Return and the missed b.
            Assert.Equal("1", player.missText.text);
            Commands.Click("Menu");
            Frames(0.6f);
            Assert.Equal("Main Menu", Host.activeScene);
        }

        [Fact]
        public void SelectingAMapShowsItAndPlaysItsPreviewAndDeletingItAsksFirst()
        {
            TestMaps.Create("first", 4, 120, ("a", 0.5f), ("Return", 1f), ("Return", 2f));
            TestMaps.Create("second", 4, 0, ("b", 1f));
            StartGame();
            Frames(0.7f);
            Commands.Click("Play");
            MapListManager list = Object.FindObjectOfType<MapListManager>();
            FramesUntil(() => list.selectedMap != "");
            Commands.Click("first");
            Frames(1.1f);

            Assert.Equal("tester", list.mapperText.text);
            Assert.Equal("first song", list.songText.text);
            Assert.Equal("None", list.albumText.text);
            Assert.Equal("00:02", list.lengthText.text);
            // Return is listed as Enter, with counts per key: a once, Return twice; the length of
            // 00:02 matches the last note at 2 s.
            Assert.Equal(new[] { "a: 1", "Enter: 2" }, list.inputContentHolder.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
            SongContent first = Object.FindObjectsOfType<SongContent>().Single(s => s.mapName == "first");
            Assert.True(first.song.isPlaying);
            Assert.Same(first.song, list.vSc.GetComponent<VisualizerScript>().audioSource);
            // The preview plays at a quarter of full volume and feeds the visualizer.
            Assert.Equal(0.25f, first.song.volume, 3);
            Assert.Equal((Color)new Color32(88, 255, 148, 255), first.difficultyImage.color);
            Assert.Contains("Big", list.mapBackground.GetComponent<Animator>().triggers);
            Assert.Contains("Small", list.mapBackground.GetComponent<Animator>().triggers);

            Commands.Click("Delete Map");
            Frames(0.2f);
            Assert.True(SoldeNix.MapManager.MapExists("first"));
            Commands.Click("Yes");
            Frames(0.3f);
            Assert.False(SoldeNix.MapManager.MapExists("first"));
            // Deleting the selected map moves the selection to the map that is left.
            Assert.Equal("second", list.selectedMap);
            Assert.Single(Object.FindObjectsOfType<SongContent>());
            // A new list entry made straight from the prefab must get through a frame without a
            // NullReferenceException in the captured errors.
            Object.Instantiate(list.mapContentPrefab, list.mapContentHolder);
            Host.Frame();
            Assert.DoesNotContain("NullReferenceException", errors.ToString());
        }

        [Fact]
        public void OffsetShiftsTheWindowsAndAnyKeyHitsAnAnyNote()
        {
            PriveRex.UserSettings settings = PriveRex.SettingsManager.DefaultUserSettings();
            // An offset of 0.2 moves every judging time 0.2 s earlier, so the notes at 1, 2, 3 and
            // 4 s are judged around 0.8, 1.8, 2.8 and 3.8.
            settings.songOffset = 0.2f;
            PriveRex.SettingsManager.SaveUserSettings(settings);
            TestMaps.Create("offset", 6, 120, ("Any", 1f), ("a", 2f), ("b", 3f), ("Any", 4f));
            MapPlayer player = OpenMap("offset");
            InputManager judge = Object.FindObjectOfType<InputManager>();

            // X hits the Any note, because any key counts for it.
            PressAt(player, 0.8f, KeyCode.X);
            Assert.Equal(1, judge.perfects);
            PressAt(player, 1.8f + 0.07f, KeyCode.A);
            Assert.Equal(1, judge.goods);
            PressAt(player, 2.8f - 0.12f, KeyCode.B);
            // Pressing b 0.12 s early is not judged at all, so totalKeys stays at 2.
            Assert.Equal(2, judge.totalKeys);
            FramesUntil(() => player.time > 2.8f + 0.16f);
            // 0.16 s after b's shifted time, b is counted as a miss and the combo is reset.
            Assert.Equal(3, judge.totalKeys);
            Assert.Equal(0, judge.combo);
            FramesUntil(() => player.time > 3.8f + 0.16f);
            Assert.Equal(4, judge.totalKeys);
            // The last Any note is never pressed and turns into a miss, so perfects stays at 1.
            Assert.Equal(1, judge.perfects);
        }

        [Fact]
        public void MissesHurtHitsHealAndElevenMissesInARowKill()
        {
            (string, float)[] notes = new[] { ("a", 1f), ("b", 1.2f), ("c", 1.4f) }
                .Concat(Enumerable.Range(0, 11).Select(i => ("d", 2f + i * 0.2f))).ToArray();
            // Three notes, then eleven d notes 0.2 s apart, the last at 2 + 10 × 0.2 = 4 s.
            TestMaps.Create("hard", 8, 120, notes);
            MapPlayer player = OpenMap("hard");
            InputManager judge = Object.FindObjectOfType<InputManager>();

            FramesUntil(() => player.time > 1.16f);
            // Missing a leaves health at 453, the same as after the miss in the judging test.
            Assert.Equal(453f, judge.health);
            PressAt(player, 1.2f, KeyCode.B);
            PressAt(player, 1.4f, KeyCode.C);
            Host.Frame();
            // The two hits raise health from 453 to 477, 24 in all.
            Assert.Equal(477f, judge.health);

            // The eleven d notes go unpressed, and that run of misses must end in death.
            FramesUntil(() => judge.died);
            Assert.True(judge.health <= 0);
            Assert.True(judge.dieCanvas.activeSelf);
            Frames(0.5f);
            Assert.StartsWith("Progress: 4.1", judge.progressText.text);
            Assert.EndsWith("(99%)", judge.progressText.text);
            Commands.Click("Retry");
            Frames(0.8f);
            Assert.NotSame(player, Object.FindObjectOfType<MapPlayer>());
            // Retry loads a new MapPlayer and must leave Time.timeScale at 1.
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void EscapePausesAndResumesWhereItStoppedAndTheRestartKeyReloads()
        {
            TestMaps.Create("pause", 8, 120, ("a", 6f));
            MapPlayer player = OpenMap("pause");
            FramesUntil(() => player.time > 1);
            Input.Press(KeyCode.Escape);
            Frames(0.6f);
            PauseManager pause = Object.FindObjectOfType<PauseManager>();
            // at is the player's time while paused, the mark for the resume checks below.
            float at = player.time;
            Assert.True(pause.paused);
            Assert.Equal(0f, Time.timeScale);
            Assert.False(player.song.isPlaying);
            Assert.True(pause.panel.gameObject.activeSelf);

            Input.Press(KeyCode.Escape);
            Frames(0.55f);
            Assert.False(pause.paused);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(player.song.isPlaying);
            // After resuming, the player's time and the song's time must be within 0.1 s after the
            // point where they stopped.
            Assert.InRange(player.time, at, at + 0.1f);
            Assert.InRange(player.song.time, at, at + 0.1f);

            // BackQuote reloads the scene with a new MapPlayer for the same map.
            Input.Press(KeyCode.BackQuote);
            Frames(0.6f);
            MapPlayer restarted = Object.FindObjectOfType<MapPlayer>();
            Assert.NotSame(player, restarted);
            Assert.Equal("pause", restarted.mapName);

            Input.Press(KeyCode.Escape);
            Frames(0.6f);
            Commands.Click("Menu");
            Frames(0.6f);
            Assert.Equal("Main Menu", Host.activeScene);
        }
    }
}
