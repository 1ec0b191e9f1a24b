/*
 * Animates a map-select screen: half a second after Start, it fades the parent's graphics in and
 * reveals the panel, and Menu fades the panel out and loads the main menu. The transitioning flag,
 * held for twice transitionTime by TransitionCo and LoadMenuCo, makes In and Menu ignore calls
 * during a transition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MapSelectAnimation : MonoBehaviour
{
    bool transitioning;
    public Transform panel;
    public Transform parent;

    public float transitionTime = 0.15f;

    private void Start() {
        panel.gameObject.SetActive(false);
        Invoke("In", 0.5f);
        Invoke("ShowPanel", 0.5f);
    }

    public void In() {
        if(transitioning == true) {
            return;
        }

        FadeMenu(0f, parent, 0f);
        GetComponent<Animator>().SetTrigger("In");
        FadeMenu(1f, parent, transitionTime);

        StartCoroutine(TransitionCo());
    }

    void ShowPanel() {
        panel.gameObject.SetActive(true);
    }


    public void Menu() {
        if(transitioning == true) {
            return;
        }

        GetComponent<Animator>().SetTrigger("Out");
        FadeMenu(0f, panel, transitionTime);

        StartCoroutine(LoadMenuCo());
    }



    /// <summary>
    /// This copy of FadeMenu passes ignoreTimeScale false, so the fade follows Time.timeScale.
    /// </summary>
    void FadeMenu(float alpha, Transform parent, float time) {
        Graphic[] graphics = parent.GetComponentsInChildren<Graphic>();

        foreach(var graphic in graphics)
            graphic.CrossFadeAlpha(alpha, time, false);
    }

    IEnumerator TransitionCo() {
        transitioning = true;

        // With the default 0.15 s, this blocks new transitions for 0.3 s of scaled time.
        yield return new WaitForSeconds(transitionTime * 2f);

        transitioning = false;
    }

    IEnumerator LoadMenuCo() {
        transitioning = true;

        yield return new WaitForSeconds(transitionTime * 2f);

        SceneManager.LoadScene("Main Menu");

        transitioning = false;
    }
}
