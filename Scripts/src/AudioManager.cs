/*
 * Keeps one shared AudioManager, which on Awake gives each Sound its own AudioSource and later
 * plays sounds by name.
 */
using System;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    public Sound[] sfx;

    private void Awake()
    {
        // Singleton setup
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // A later copy is destroyed and returns early, so it adds no AudioSources.
            Destroy(gameObject);
            return;
        }

        // Add components
        foreach (Sound s in sfx)
        {
            s.source = gameObject.AddComponent<AudioSource>();
            s.source.clip = s.clip;
            s.source.volume = s.volume;
            s.source.pitch = s.pitch;
            s.source.loop = s.loop;
        }
    }

    public void Play(string soundName)
    {
        // Uses the first Sound whose name matches; if none matches, Find gives null.
        Sound sound = Array.Find(sfx, sfx => sfx.name == soundName);
        if (sound == null)
        {
            Debug.LogError("Sound " + soundName + " not found.");
            return;
        }
        sound.source.Play();
    }
}
