using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoldeNix;

namespace Tests
{
    // Maps written as the editor writes them, with a silent MP3 of the given length.
    public static class TestMaps
    {
        public static MapInfo Create(string name, float seconds, float bpm, params (string key, float time)[] notes)
        {
            MapInfo info = new MapInfo
            {
                mapName = name,
                mapper = "tester",
                songInfo = new SongInfo { title = name + " song", artist = "Band", album = "", bpm = bpm, bpmTickMultiplier = 4 },
                inputsFileName = "inputs.json",
                audioFileName = "audio.mp3",
                backgroundFileName = "background.png"
            };
            info.SaveInputs(new Inputs { inputs = notes.Select(n => new Input { key = n.key, time = n.time }).ToList() });
            File.WriteAllBytes(info.GetAudioPath(), SilentMp3(seconds));
            info.difficulty = MapManager.CalculateMapDifficulty(info);
            MapManager.SaveMapInfo(info);
            return info;
        }

        // MPEG-1 layer III frames at 128 kbit/s and 44.1 kHz whose empty side information decodes as silence.
        public static byte[] SilentMp3(float seconds)
        {
            int frames = (int)(seconds * 44100 / 1152) + 1;
            byte[] data = new byte[frames * 417];
            for (int i = 0; i < frames; i++)
            {
                data[i * 417] = 0xFF;
                data[i * 417 + 1] = 0xFB;
                data[i * 417 + 2] = 0x90;
            }
            return data;
        }
    }
}
