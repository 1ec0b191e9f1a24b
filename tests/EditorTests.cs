/*
 * Drives the Map Editor scene through the menu and checks the map files it writes. OpenEditor
 * starts the game and enters the editor, and EditMap also waits for the map list and opens one
 * map. Saved reads a map's notes back from disk as key@time strings, and Note finds a note's
 * on-screen editor by its label. The tests cover creating, exporting and deleting a map, editing
 * notes, and reloading a messy map and playing it in the editor.
 */
using System.IO;
using System.Linq;
using SoldeNix;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class EditorTests : GameTest
    {
        InputRecorder OpenEditor()
        {
            StartGame();
            // The menu needs 0.7 seconds to settle, and 1.2 seconds after the click lets the scene
            // change finish before the check.
            Frames(0.7f);
            Commands.Click("Map Editor");
            Frames(1.2f);
            Assert.Equal("Map Editor", Host.activeScene);
            return Object.FindObjectOfType<InputRecorder>();
        }

        static void Choose(string button, string path)
        {
            // The answer is set before the click, so the file dialog that the button opens finds
            // it.
            Dialogs.Answer("type File name " + path, "click Open");
            Commands.Click(button);
        }

        [Fact]
        public void NewMapIsCreatedFromTheFormEditedExportedAndDeleted()
        {
            // Both files are written into the working folder, so the dialog answers can give their
            // full paths.
            File.WriteAllBytes("song.mp3", TestMaps.SilentMp3(3));
            File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Resources/default-background.png"), "picture.png");
            InputRecorder recorder = OpenEditor();
            Assert.True(recorder.noMapsText.activeSelf);

            Commands.Click("New Map");
            Frames(0.1f);
            Commands.Type("Map Name first");
            Commands.Type("Mapper me");
            Commands.Type("Song Title");
            Commands.Type("Artist Band");
            Commands.Type("BPM 500");
            Frames(0.1f);
            // With every text field filled but no audio or background chosen, Create stays hidden.
            Assert.False(recorder.createButton.activeSelf);
            Choose("Choose Audio", Path.GetFullPath("song.mp3"));
            Assert.Equal("song.mp3", recorder.audioFileName.text);
            Choose("Choose Background", Path.GetFullPath("picture.png"));
            Frames(0.1f);
            Assert.True(recorder.createButton.activeSelf);
            Commands.Click("Create");
            Frames(0.5f);

            MapInfo info = MapManager.LoadMapInfo("first");
            // The form was given BPM 500, yet the saved map is expected to hold 400 with a tick
            // multiplier of 4.
            Assert.Equal(400f, info.songInfo.bpm);
            Assert.Equal(4f, info.songInfo.bpmTickMultiplier);
            Assert.True(File.Exists(info.GetAudioPath()));
            Assert.True(File.Exists(info.GetBackgroundPath()));
            Assert.Empty(info.LoadInputs(false).inputs);
            Assert.Equal("first", recorder.mapNameText.text);
            Assert.False(recorder.mapSelectionPanel.activeSelf);

            Commands.Click("Export Map");
            Assert.True(File.Exists(MapPaths.GetMapsFolderPath() + "/first.jam"));
            Commands.Click("Exit Editor");
            // The map list fills in the background, so frames run until the new map's entry
            // appears.
            FramesUntil(() => recorder.mapContentHolder.childCount == 1);
            Assert.Equal("first", recorder.mapContentHolder.GetChild(0).GetComponent<MapContent>().mapNameText.text);
            Frames(0.2f);

            Commands.Click("Edit");
            Frames(0.2f);
            Assert.Equal("first", recorder.mapName);
            Commands.Click("Exit Editor");
            Frames(0.2f);
            Commands.Click("Delete");
            Frames(0.2f);
            Commands.Click("Yes");
            FramesUntil(() => recorder.mapContentHolder.childCount == 0);
            Assert.False(MapManager.MapExists("first"));

            UnityEngine.Input.Press(KeyCode.Escape);
            Frames(0.6f);
            Assert.Equal("Main Menu", Host.activeScene);
        }

        InputRecorder EditMap(string name)
        {
            InputRecorder recorder = OpenEditor();
            FramesUntil(() => recorder.mapContentHolder.childCount > 0);
            Frames(0.2f);
            Commands.Call("MapContent[" + name + "].EditMap");
            Frames(0.2f);
            return recorder;
        }

        static string[] Saved(string name)
        {
            return MapManager.LoadMapInfo(name).LoadInputs(false).inputs.Select(i => i.key + "@" + i.time).ToArray();
        }

        static KeyEditor Note(string key)
        {
            // The label is the note's second child; Single throws if no note or more than one note
            // carries that text.
            return Object.FindObjectsOfType<KeyEditor>().Single(k => k.transform.GetChild(1).GetComponent<TMP_Text>().text == key);
        }

        [Fact]
        public void NotesAreRecordedPlacedMovedChangedDeletedAndReset()
        {
            TestMaps.Create("notes", 4, 120);
            InputRecorder recorder = EditMap("notes");
            Assert.Equal(32, recorder.bpmTickTimeline.childCount);

            Commands.Click("Start Recording");
            Assert.Equal("Stop Recording", recorder.recordButtonText.text);
            FramesUntil(() => recorder.time >= 0.48f);
            UnityEngine.Input.Press(KeyCode.A);
            FramesUntil(() => recorder.time >= 1.1f);
            UnityEngine.Input.Press(KeyCode.Tab);
            Host.Frame();
            Commands.Click("Stop Recording");
            // Times land on a 0.125-second grid: the press near 0.48 s is stored at 0.5, and the
            // Tab press near 1.1 s becomes an Any note at 1.125.
            Assert.Equal(new[] { "a@0.5", "Any@1.125" }, Saved("notes"));

            UnityEngine.Input.Hold(KeyCode.LeftControl);
            Host.Frame();
            UnityEngine.Input.Press(KeyCode.B);
            Frames(0.1f);
            UnityEngine.Input.Release(KeyCode.LeftControl);
            Frames(0.1f);
            // Pressing B while Control is held places a note without recording, and it is expected
            // at time 0, ahead of the recorded notes.
            Assert.Equal(new[] { "b@0", "a@0.5", "Any@1.125" }, Saved("notes"));

            Commands.Click("a", true);
            Frames(0.1f);
            Commands.Click("Move");
            // Turns a world x of 1.5 into screen x 1122 on a 1920x1080 screen, taking an
            // orthographic half-height of 5 and so a half-width of 5 × 16/9 ≈ 8.89: (1.5 / 8.89 +
            // 1) / 2 × 1920 = 1122.
            UnityEngine.Input.MoveMouse(new Vector3((1.5f / (5 * 16f / 9) + 1) / 2 * 1920, 540, 0));
            Frames(0.1f);
            UnityEngine.Input.Press(KeyCode.Mouse0);
            Frames(0.1f);
            // Both sides are sorted because the test checks which notes are saved, not their order
            // after a move.
            Assert.Equal(new[] { "b@0", "Any@1.125", "a@0.625" }.OrderBy(k => k), Saved("notes").OrderBy(k => k));

            Note("a").ToggleMenu();
            Frames(0.1f);
            Commands.Click("Change Key");
            Frames(0.1f);
            UnityEngine.Input.Press(KeyCode.C);
            Frames(0.1f);
            Assert.Contains("c@0.625", Saved("notes"));

            Note("b").ToggleMenu();
            Frames(0.1f);
            Commands.Click("Delete Note");
            Frames(0.1f);
            Assert.DoesNotContain("b@0", Saved("notes"));
            // The notes left are Any at 1.125 and c at 0.625, and the expected difficulty is 2
            // notes over the last time, 2 / 1.125 ≈ 1.778, compared to 3 decimals.
            Assert.Equal(2 / 1.125f, MapManager.LoadMapInfo("notes").difficulty, 3);

            Commands.Click("Reset Map");
            Frames(0.2f);
            Commands.Click("Yes");
            Frames(0.2f);
            Assert.Empty(Saved("notes"));
            Assert.Equal(0f, MapManager.LoadMapInfo("notes").difficulty);
            Assert.Equal(0, recorder.timeLine.childCount);

            Commands.Click("Exit Editor");
            Frames(0.2f);
            Assert.True(recorder.mapSelectionPanel.activeSelf);
        }

        [Fact]
        public void ReloadDropsDuplicatesAndInvalidKeysAndPlayModeHitsTheNotes()
        {
            TestMaps.Create("messy", 4, 120, ("a", 0.25f), ("b", 0.25f), ("1", 0.5f), ("c", 0.75f));
            InputRecorder recorder = EditMap("messy");
            // Of a and b, both at 0.25, only a is kept, and key 1, which MapTests lists as
            // invalid, is dropped.
            Assert.Equal(new[] { "a@0.25", "c@0.75" }, Saved("messy"));
            Canvas note = recorder.timeLine.GetChild(0).GetComponent<Canvas>();
            Assert.True(note.enabled);
            // A start time of 20 puts the note at 0.25 out of view, and its Canvas is expected to
            // stay disabled until the start time comes back to 0.
            Commands.Slide("Start Time", 20);
            Frames(0.5f);
            Assert.False(note.enabled);
            Commands.Slide("Start Time", 0);
            Frames(0.5f);
            Assert.True(note.enabled);

            // The right arrow moves the start time by one 0.125 step, and a scroll of 2 adds two
            // more steps: 0.125 + 0.25 = 0.375.
            UnityEngine.Input.Press(KeyCode.RightArrow);
            Frames(0.1f);
            Assert.Equal(0.125f, recorder.startTimeSlider.value);
            UnityEngine.Input.Scroll(2);
            Frames(0.1f);
            Assert.Equal(0.375f, recorder.startTimeSlider.value);
            UnityEngine.Input.Press(KeyCode.A);
            Frames(0.1f);
            // Pressing A is expected to move the editor time to 0.25, where the a note sits.
            Assert.Equal(0.25f, recorder.time);
            Commands.Slide("Zoom", 8);
            Host.Frame();
            Assert.Equal(8f, Camera.main.orthographicSize);

            Commands.Slide("Start Time", 0.125f);
            Commands.Click("Start Playing");
            FramesUntil(() => recorder.time > 0.9f);
            Assert.All(Object.FindObjectsOfType<KeyAnimations>(), note => Assert.True(note.hit));
            Commands.Click("Stop Playing");
            // Stopping puts the song back at the start time it was played from, 0.125, and both
            // notes stay on the timeline.
            Assert.Equal(0.125f, recorder.song.time);
            Frames(0.1f);
            Assert.Equal(2, recorder.timeLine.childCount);
        }
    }
}
