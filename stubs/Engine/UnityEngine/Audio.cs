// Engine stand-in: audio clips and sources. No sound device: a source only keeps its play position.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLayer;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        // Reads the length from a WAV header or from the frames of an MP3 file; null when neither fits.
        internal static AudioClip Decode(byte[] data, AudioType type)
        {
            try
            {
                if (data.Length >= 12 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WAVE")
                    return FromWav(data);
                if (type == AudioType.MPEG)
                {
                    using (MpegFile mp3 = new MpegFile(new MemoryStream(data)))
                    {
                        return new AudioClip { length = (float)mp3.Duration.TotalSeconds };
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        static AudioClip FromWav(byte[] data)
        {
            int byteRate = 0;
            for (int at = 12; at + 8 <= data.Length;)
            {
                string id = Encoding.ASCII.GetString(data, at, 4);
                int size = BitConverter.ToInt32(data, at + 4);
                if (id == "fmt ")
                    byteRate = BitConverter.ToInt32(data, at + 16);
                else if (id == "data" && byteRate > 0)
                    return new AudioClip { length = (float)size / byteRate };
                at += 8 + size + (size & 1);
            }
            return null;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float time;
        [NonSerialized] bool playing;

        public bool isPlaying => playing && isActiveAndEnabled;

        public void Play()
        {
            if (playing)
                time = 0;
            playing = clip != null;
        }

        public void Stop()
        {
            playing = false;
            time = 0;
        }

        internal override void EngineUpdate()
        {
            if (!isPlaying)
                return;
            time += Time.unscaledDeltaTime * pitch;
            if (time < clip.length)
                return;
            if (loop && clip.length > 0)
            {
                time %= clip.length;
            }
            else
            {
                playing = false;
                time = 0;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            // Any name is accepted and kept, so this always returns true; Unity returns false for
            // a name the mixer does not expose.
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            // Only names set earlier are found; Unity also reads an exposed parameter that was
            // never set.
            return values.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
