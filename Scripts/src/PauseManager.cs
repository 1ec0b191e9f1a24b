/*
 * Pauses and resumes a MapPlayer run with Escape or the pause-menu buttons. Pausing fades the
 * panel in, stops the song, sets Time.timeScale to 0 and shows the cursor. Resuming fades the
 * panel out and, after 0.5 s of real time, seeks the song to MapPlayer.time, plays it and restores
 * the time scale. All fades and waits use unscaled time, and transitioning blocks new toggles for
 * three times transitionTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PauseManager : MonoBehaviour
{
    [HideInInspector] public bool paused;

    MapPlayer mapPlayer;

    public AudioSource song;

    public float transitionTime = 0.15f;

    bool transitioning;

    public Transform panel;

    public GameObject blackPanel;

    void Start() {
        mapPlayer = FindObjectOfType<MapPlayer>();
    }

    void Update() {
        if(Input.GetKeyDown(KeyCode.Escape)) {
            TogglePause();
        }
    }

    public void FadeIn() {
        if(transitioning == true) {
            return;
        }

        panel.gameObject.SetActive(true);

        FadeMenu(0f, panel, 0f);
        panel.gameObject.GetComponent<Animator>().SetTrigger("In");
        FadeMenu(1f, panel, transitionTime);

        StartCoroutine(FadeInCo());
    }

    public void FadeOut() {
        if(transitioning == true) {
            return;
        }

        panel.gameObject.GetComponent<Animator>().SetTrigger("Out");
        FadeMenu(0f, panel, transitionTime);

        StartCoroutine(FadeOutCo());
    }

    void FadeMenu(float alpha, Transform parent, float time) {
        Graphic[] graphics = parent.GetComponentsInChildren<Graphic>();

        foreach(var graphic in graphics)
            graphic.CrossFadeAlpha(alpha, time, true);
    }


    public void TogglePause() {
        if(transitioning == true) {
            return;
        }

        // paused stays true during the 0.5 s resume delay, so MapPlayer keeps the timeline and
        // clock still until the song restarts.
        if(paused) {
            StartCoroutine(StartSong());

            FadeOut();
        } else {
            FadeIn();
            
            // Stop drops the playback position, so StartSong restores it from MapPlayer.time.
            song.Stop();

            Time.timeScale = 0f;

            paused = true;

            mapPlayer.SetCursorVisiblity(true);
        }
    }

    /// <summary>
    /// Fades the panel out, then reloads the current scene behind the black panel after three times
    /// transitionTime of real time, with the time scale reset to 1 first.
    /// </summary>
    public void Rerty() {
        FadeOut();

        StartCoroutine(Retry());
    }

    /// <summary>
    /// Fades the panel out and loads the main menu after twice transitionTime of real time, with
    /// the time scale reset to 1 first.
    /// </summary>
    public void Menu() {
        FadeOut();

        StartCoroutine(GoToMenu());
    }

    IEnumerator FadeInCo() {
        transitioning = true;

        yield return new WaitForSecondsRealtime(transitionTime * 3f);
        
        transitioning = false;
    }

    IEnumerator FadeOutCo() {
        transitioning = true;

        yield return new WaitForSecondsRealtime(transitionTime * 3f);

        panel.gameObject.SetActive(false);

        transitioning = false;
    }

    IEnumerator StartSong() {
        // The resume point is clamped to the clip's length: 200 s in a 180 s clip resumes at 180
        // s.
        float timePosition = Mathf.Clamp(mapPlayer.time, 0F, song.clip.length);

        yield return new WaitForSecondsRealtime(0.5f);

        song.time = timePosition;
        song.Play();

        Time.timeScale = 1f;

        paused = false;
    }

    IEnumerator Retry() {
        blackPanel.SetActive(true);
        blackPanel.GetComponent<Animator>().SetTrigger("In");

        yield return new WaitForSecondsRealtime(transitionTime * 3f);

        Time.timeScale = 1f;

        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    IEnumerator GoToMenu() {
        yield return new WaitForSecondsRealtime(transitionTime * 2f);

        Time.timeScale = 1f;

        SceneManager.LoadScene("Main Menu");
    }
}
