/*
 * Stores maps on disk, one folder per map named after it and holding an info file, and lists,
 * loads, saves, deletes and zips those folders. Loading checks the stored name against the folder
 * name; validation and difficulty both read the map's inputs through its info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SoldeNix {
    public class MapManager {
        /// <summary>
        /// A map counts as existing only when its info file is there, not merely its folder.
        /// </summary>
        public static bool MapExists(string mapName) {
            return File.Exists(MapPaths.GetMapInfoPath(mapName));
        }

        public static string[] GetMapNames() {
            MapPaths.CreateMapsDirectory();

            string[] mapDirectories = Directory.GetDirectories(MapPaths.GetMapsFolderPath());

            List<string> mapNames = new List<string>();

            // DirectoryInfo.Name keeps just the last path part, so a full path yields the bare map
            // name.
            for (int i = 0; i < mapDirectories.Length; i++)
                mapNames.Add(new DirectoryInfo(mapDirectories[i]).Name);

            return mapNames.ToArray();
        }

        public static MapInfo LoadMapInfo(string mapName) {
            MapInfo mapInfo = Selroto.Json.DeserializeFromFile<MapInfo>(MapPaths.GetMapInfoPath(mapName));

            // A folder whose name differs from the mapName stored inside it is refused.
            if (mapInfo.mapName != mapName) {
                throw new Exception("Map's name doesn't match name in " +
                                    MapPaths.mapInfoFilename);
            }

            return mapInfo;
        }

        public static void SaveMapInfo(MapInfo mapInfo) {
            MapPaths.CreateMapsDirectory();
            MapPaths.CreateMapDirectory(mapInfo);

            Selroto.Json.SerializeToFile(MapPaths.GetMapInfoPath(mapInfo.mapName), mapInfo);
        }

        public static void DeleteMap(string mapName) {
            Directory.Delete(MapPaths.GetMapPath(mapName), true);
        }

        /// <summary>
        /// Returns normally for a sound map and throws on the first problem found: a name mismatch,
        /// missing audio or invalid inputs.
        /// </summary>
        public static void ValidateMap(string mapName) {
            MapInfo mapInfo = LoadMapInfo(mapName);

            if (!File.Exists(mapInfo.GetAudioPath()))
                throw new Exception("Map's audio file `" + mapInfo.GetAudioPath() + "` doesn't exist");

            if (!mapInfo.LoadInputs(false).AllInputsValid())
                throw new Exception("Map `" + mapName + "` has invalid inputs");
        }

        // The difficulty is the map's average number of notes per second.
        public static float CalculateMapDifficulty(MapInfo mapInfo) {
            Inputs inputs = mapInfo.LoadInputs(false);
            double length = inputs.GetMapLength().TotalSeconds;

            // A zero or negative length would give an infinite or negative rate, so it scores 0;
            // otherwise 300 inputs over 150 seconds give 2.0.
            if (length <= 0)
                return 0;

            return (float)(inputs.inputs.Count / length);
        }

        public static void CompressMapToFile(MapInfo mapInfo, string outputFilePath) {
            // ZipFile.CreateFromDirectory refuses an existing destination, so an old archive is
            // removed first.
            if (File.Exists(outputFilePath))
                File.Delete(outputFilePath);

            ZipFile.CreateFromDirectory(MapPaths.GetMapPath(mapInfo.mapName), outputFilePath);
        }
    }
}
