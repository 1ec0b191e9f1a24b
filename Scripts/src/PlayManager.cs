/*
 * Keeps one object alive across scene loads to carry the chosen mapName into the play scene, where
 * MapPlayer.Start reads it. A copy created later destroys itself in Awake, so the first instance
 * and its value remain.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayManager : MonoBehaviour
{
    private static PlayManager instance;
    public string mapName;

    private void Awake() {
        if(instance != null) {
            Destroy(gameObject);

            return;
        }

        instance = this;

        DontDestroyOnLoad(transform.gameObject);
    }
}
