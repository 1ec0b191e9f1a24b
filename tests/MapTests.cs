/*
 * Tests MapManager, MapInfo and Inputs directly on files in the test folder, without running any
 * scene. NewMap writes a map's inputs, a one-byte audio file and its info, so ValidateMap can find
 * the audio; no background file is written. The tests cover listing, loading, difficulty, export
 * and delete, the refusal of invalid maps, empty maps, key validity and note ordering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using SoldeNix;
using Xunit;

namespace Tests
{
    public class MapTests : RunFolder
    {
        static Input Note(string key, float time) => new Input { key = key, time = time };

        static MapInfo NewMap(string name, params Input[] notes)
        {
            MapInfo info = new MapInfo
            {
                mapName = name,
                mapper = "mapper",
                songInfo = new SongInfo { title = "song", artist = "artist", bpm = 120, bpmTickMultiplier = 4 },
                inputsFileName = "inputs.json",
                audioFileName = "audio.mp3",
                backgroundFileName = "background.png"
            };
            info.SaveInputs(new Inputs { inputs = new List<Input>(notes) });
            // InvalidMapsAreRefused deletes this file to make validation fail, so only its
            // presence matters.
            File.WriteAllBytes(info.GetAudioPath(), new byte[] { 1 });
            MapManager.SaveMapInfo(info);
            return info;
        }

        [Fact]
        public void MapIsSavedListedLoadedValidatedExportedAndDeleted()
        {
            Assert.Empty(MapManager.GetMapNames());
            Assert.True(Directory.Exists("Maps"));

            MapInfo info = NewMap("first", Note("a", 1f), Note("Return", 0.5f), Note("b", 2f), Note("Space", 1.5f));
            info.difficulty = MapManager.CalculateMapDifficulty(info);
            MapManager.SaveMapInfo(info);

            Assert.Equal(new[] { "first" }, MapManager.GetMapNames());
            Assert.True(MapManager.MapExists("first"));
            Assert.False(MapManager.MapExists("second"));
            MapInfo loaded = MapManager.LoadMapInfo("first");
            Assert.Equal("song", loaded.songInfo.title);
            // Four notes ending at 2 seconds are expected to give a difficulty of 4 / 2 = 2.
            Assert.Equal(2f, loaded.difficulty);
            MapManager.ValidateMap("first");

            string archive = MapPaths.GetMapsFolderPath() + "/first.jam";
            // Exporting twice must still leave 3 entries, so the second export to the same path
            // does not add to the archive; the .jam file in the maps folder is not listed as a map
            // either.
            MapManager.CompressMapToFile(info, archive);
            MapManager.CompressMapToFile(info, archive);
            using (ZipArchive zip = ZipFile.OpenRead(archive))
                Assert.Equal(3, zip.Entries.Count);
            Assert.Equal(new[] { "first" }, MapManager.GetMapNames());

            MapManager.DeleteMap("first");
            Assert.False(MapManager.MapExists("first"));
            Assert.Empty(MapManager.GetMapNames());
        }

        [Fact]
        public void InvalidMapsAreRefused()
        {
            MapInfo info = NewMap("map", Note("a", 1f), Note("b", 1f));
            // Two notes at the same time, 1 s, make the map invalid.
            Assert.Throws<Exception>(() => MapManager.ValidateMap("map"));

            info.SaveInputs(new Inputs { inputs = new List<Input> { Note("a", 1f) } });
            File.Delete(info.GetAudioPath());
            // Valid notes do not save a map whose audio file is gone.
            Assert.Throws<Exception>(() => MapManager.ValidateMap("map"));

            info.mapName = "other";
            // The info stored under "map" now names another map, and loading it by folder name
            // must throw.
            Selroto.Json.SerializeToFile(MapPaths.GetMapInfoPath("map"), info);
            Assert.Throws<Exception>(() => MapManager.LoadMapInfo("map"));
        }

        [Fact]
        public void EmptyMapHasNoLengthNorDifficulty()
        {
            MapInfo info = NewMap("empty");
            // With no notes the length is zero and the difficulty is 0.
            Assert.Equal(TimeSpan.Zero, info.LoadInputs(false).GetMapLength());
            Assert.Equal(0f, MapManager.CalculateMapDifficulty(info));
            MapManager.ValidateMap("empty");
        }

        [Fact]
        public void NoteKeysAreValidatedCountedAndSorted()
        {
            foreach (string key in new[] { "a", "Z", "Return", "Space", "CapsLock", "Any" })
                Assert.True(Note(key, 0).IsValid(), key);
            foreach (string key in new[] { "1", "Tab", "Caps Lock", "[" })
                Assert.False(Note(key, 0).IsValid(), key);

            Inputs inputs = new Inputs { inputs = new List<Input> { Note("b", 3f), Note("a", 1f), Note("b", 2f) } };
            Assert.Equal(2, inputs.GetCountPerInput()["b"]);
            Assert.True(inputs.AllInputsValid());
            // The list was built out of time order, so one of the calls above is expected to have
            // sorted it in place.
            Assert.Equal(new[] { 1f, 2f, 3f }, inputs.inputs.ConvertAll(i => i.time));
            // The length is the time of the last note, 3 s.
            Assert.Equal(TimeSpan.FromSeconds(3), inputs.GetMapLength());

            inputs.inputs.Add(Note("c", 2f));
            // c at 2 shares its time with b, which makes the set invalid even though every key is
            // valid.
            Assert.False(inputs.AllInputsValid());
        }

        [Fact]
        public void LoadInputsRenamesCapsLockOnlyWhenAsked()
        {
            MapInfo info = NewMap("caps", Note("CapsLock", 2f), Note("a", 1f));

            // Both loads return the notes sorted by time, and only LoadInputs(true) renames
            // CapsLock to Caps Lock, a name that counts as an invalid key above.
            Assert.Equal(new[] { "a", "Caps Lock" }, info.LoadInputs(true).inputs.ConvertAll(i => i.key));
            Assert.Equal(new[] { "a", "CapsLock" }, info.LoadInputs(false).inputs.ConvertAll(i => i.key));
        }
    }
}
