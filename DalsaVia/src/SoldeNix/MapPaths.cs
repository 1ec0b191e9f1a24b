/*
 * Describes a map on disk and its timed key inputs. MapPaths builds every map path from the
 * working directory, the Maps folder, the map name and file names stored in MapInfo, so mapName
 * must be set before any path is requested. MapInfo.LoadInputs reads the inputs JSON and sorts it
 * by time. Inputs then answers questions about that list, and its methods that need order call
 * Sort themselves, which replaces the list. SongInfo is plain data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

namespace SoldeNix {
    public class MapPaths {
        public static string mapsFolderPath = "Maps";
        public static string mapInfoFilename = "map-info.json";

        public static void CreateMapsDirectory() {
            Directory.CreateDirectory(GetMapsFolderPath());
        }

        public static void CreateMapDirectory(MapInfo mapInfo) {
            Directory.CreateDirectory(GetMapPath(mapInfo.mapName));
        }

        public static string GetMapsFolderPath() {
            return Directory.GetCurrentDirectory() + "/" + mapsFolderPath;
        }

        public static string GetMapPath(string mapName) {
            return GetMapsFolderPath() + "/" + mapName;
        }

        public static string GetMapInfoPath(string mapName) {
            return GetMapPath(mapName) + "/" + mapInfoFilename;
        }

        public static string GetInputsPath(MapInfo mapInfo) {
            return GetMapPath(mapInfo.mapName) + "/" + mapInfo.inputsFileName;
        }

        public static string GetAudioPath(MapInfo mapInfo) {
            return GetMapPath(mapInfo.mapName) + "/" + mapInfo.audioFileName;
        }

        public static string GetBackgroundPath(MapInfo mapInfo) {
            return GetMapPath(mapInfo.mapName) + "/" + mapInfo.backgroundFileName;
        }
    }

    public class Input {
        public string key { get; set; }
        public float time { get; set; }

        /// <summary>
        /// Accepts one of four multi-character names, compared case-sensitively, or a single ASCII
        /// letter. For example, Space and q pass, while space and 5 fail; an empty key fails
        /// because its length is not 1 and it matches no name.
        /// </summary>
        public bool IsValid() {
            if (key.Length != 1 && (key == "Return" || key == "Space" || key == "CapsLock" || key == "Any"))
                return true;

            if (key.Length != 1)
                return false;

            char keyChar = char.Parse(key);
            if (keyChar < 'a' || keyChar > 'z') {
                if (keyChar < 'A' || keyChar > 'Z') {
                    return false;
                }
            }

            return true;
        }
    }

    public class Inputs {
        public List<Input> inputs { get; set; }

        /// <summary>
        /// OrderBy is stable, so inputs with equal times keep their relative order. A null list is
        /// left as it is.
        /// </summary>
        public void Sort() {
            if (inputs == null)
                return;

            List<Input> newInputs = inputs.OrderBy(input => input.time).ToList();
            inputs = newInputs;
        }

        /// <summary>
        /// Counts each key string exactly as stored, so a and A are separate entries. For example,
        /// keys a, b, a give {a: 2, b: 1}.
        /// </summary>
        public Dictionary<string, int> GetCountPerInput() {
            Dictionary<string, int> counts = new Dictionary<string, int>();

            foreach (Input input in inputs) {
                if (counts.ContainsKey(input.key)) counts[input.key]++;
                else counts.Add(input.key, 1);
            }

            return counts;
        }

        /// <summary>
        /// The length is the time of the latest input in seconds, so a last input at 42.25 becomes
        /// 00:00:42.25. The list is sorted in place as a side effect.
        /// </summary>
        public TimeSpan GetMapLength() {
            if (inputs.Count == 0)
                return TimeSpan.Zero;

            Sort();

            return TimeSpan.FromSeconds(inputs[inputs.Count - 1].time);
        }

        /// <summary>
        /// After sorting, equal times sit next to each other, so comparing each input only with the
        /// previous one finds every repeated time. An empty list passes.
        /// </summary>
        public bool AllInputsValid() {
            Sort();

            Input lastInput = null;

            foreach (Input input in inputs) {
                if (lastInput != null && input.time == lastInput.time)
                    return false;
                if (!input.IsValid())
                    return false;

                lastInput = input;
            }

            return true;
        }
    }

    public class SongInfo {
        public string title { get; set; }
        public string artist { get; set; }
        public string album { get; set; }
        public float? bpm { get; set; }
        public float bpmTickMultiplier { get; set; }
    }

    public class MapInfo {
        public string mapName { get; set; }
        public string mapper { get; set; }

        public SongInfo songInfo { get; set; }

        public string inputsFileName { get; set; }
        public string audioFileName { get; set; }
        public string backgroundFileName { get; set; }

        public float difficulty { get; set; }

        public float songPreviewTime { get; set; }

        public Inputs LoadInputs(bool checkCapsLock) {
            Inputs inputs = Selroto.Json.DeserializeFromFile<Inputs>(MapPaths.GetInputsPath(this));

            // When checkCapsLock is set, keys stored as CapsLock are renamed to Caps Lock in the
            // loaded objects; the file on disk is unchanged.
            if (checkCapsLock) {
                foreach (Input input in inputs.inputs) {
                    if (input.key == "CapsLock") {
                        input.key = "Caps Lock";
                    }
                }
            }

            // Sorted here so callers receive the inputs in time order.
            inputs.Sort();

            return inputs;
        }

        /// <summary>
        /// Writes the inputs as given, without sorting, after making sure the Maps folder and the
        /// map's folder exist.
        /// </summary>
        public void SaveInputs(Inputs inputs) {
            MapPaths.CreateMapsDirectory();
            MapPaths.CreateMapDirectory(this);

            Selroto.Json.SerializeToFile(MapPaths.GetInputsPath(this), inputs);
        }

        public string GetAudioPath() {
            return MapPaths.GetAudioPath(this);
        }

        public string GetAudioURI() {
            return "file://" + GetAudioPath();
        }

        public string GetBackgroundPath() {
            return MapPaths.GetBackgroundPath(this);
        }
    }
}
