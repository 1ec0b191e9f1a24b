/*
 * Destroys its GameObject after time seconds of scaled time or, with audio set, once its
 * AudioSource has been idle for over half a second.
 */
using UnityEngine;

public class UntilDestroy : MonoBehaviour
{
    public float time;
    public bool audio;
    private float stoppedTime;

    // Update is called once per frame
    void Update()
    {
        if (!audio)
        {
            time -= Time.deltaTime;
            if (time <= 0)
            {
                Destroy(this.gameObject);
            }
        }
        else
        {
            if (!GetComponent<AudioSource>().isPlaying)
            {
                // stoppedTime is never reset, so idle periods add up across pauses in playback.
                stoppedTime += Time.deltaTime;
                if (stoppedTime > 0.5f) Destroy(this.gameObject);
            }
        }
    }
}
