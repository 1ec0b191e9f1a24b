using UnityEngine;

/// <summary>
/// The map player's intro: once it has played, the song starts, as the scene's animation event does.
/// </summary>
public class IntroAnimation : MonoBehaviour
{
    public MapPlayer player;
    public float length = 1f;

    private void Update()
    {
        length -= Time.deltaTime;
        if (length <= 0)
        {
            player.StartSong();
            enabled = false;
        }
    }
}
