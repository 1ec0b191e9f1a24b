/*
 * Plays a UI sound by spawning a copy of soundPref and playing one clip from the scene's
 * ResourceManager, picked by the sound field; other scripts call PlaySound directly, and hover
 * makes pointer enter call it too.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayRandomSound : MonoBehaviour, IPointerEnterHandler
{
    public GameObject soundPref;
    ResourceManager rm;
    public enum SoundType
    {
        click1,
        click2,
        hover,
        type,
    }
    public SoundType sound;
    public bool hover = false;
    void Start()
    {
        rm = FindObjectOfType<ResourceManager>();
    }
    public void PlaySound()
    {
        // Start must have found a ResourceManager; before that, or when none exists, nothing is
        // spawned.
        if (rm == null) { return; }
        GameObject m = Instantiate(soundPref, new Vector3(0, 0, 0), Quaternion.identity);
        // When the matching clip is null, the prefab's own AudioSource clip stays in place and is
        // played.
        if (sound == SoundType.click1 && rm.click1 != null)
        {
            m.GetComponent<AudioSource>().clip = rm.click1;
        }
        if (sound == SoundType.click2 && rm.click2 != null)
        {
            m.GetComponent<AudioSource>().clip = rm.click2;
        }
        if (sound == SoundType.hover && rm.hover != null)
        {
            m.GetComponent<AudioSource>().clip = rm.hover;
        }
        if (sound == SoundType.type)
        {
            // Integer Random.Range excludes the upper bound, so with 4 type sounds c is 0 to 3.
            int c = Random.Range(0, rm.typeSounds.Count);
            m.GetComponent<AudioSource>().clip = rm.typeSounds[c];
        }
        m.GetComponent<AudioSource>().Play();
    }
    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if (hover)
        {
            PlaySound();
        }
    }
}
