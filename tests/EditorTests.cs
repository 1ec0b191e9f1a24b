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
            Frames(0.7f);
            Commands.Click("Map Editor");
            Frames(1.2f);
            Assert.Equal("Map Editor", Host.activeScene);
            return Object.FindObjectOfType<InputRecorder>();
        }

        static void Choose(string button, string path)
        {
            Dialogs.Answer("type File name " + path, "click Open");
            Commands.Click(button);
        }

        [Fact]
        public void NewMapIsCreatedFromTheFormEditedExportedAndDeleted()
        {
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
            Assert.False(recorder.createButton.activeSelf);
            Choose("Choose Audio", Path.GetFullPath("song.mp3"));
            Assert.Equal("song.mp3", recorder.audioFileName.text);
            Choose("Choose Background", Path.GetFullPath("picture.png"));
            Frames(0.1f);
            Assert.True(recorder.createButton.activeSelf);
            Commands.Click("Create");
            Frames(0.5f);

            MapInfo info = MapManager.LoadMapInfo("first");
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
    }
}
