using UnityEngine;

/// <summary>
/// Follows the preview of the selected map in the map list.
/// </summary>
public class VisualizerScript : MonoBehaviour
{
    public AudioSource audioSource;

    public void UpdateAudioClip()
    {
        foreach (SongContent song in FindObjectsOfType<SongContent>())
        {
            if (song.selected)
            {
                audioSource = song.song;
            }
        }
    }
}
