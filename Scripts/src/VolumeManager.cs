/*
 * A singleton kept across scene loads that holds the music and sound-effect volumes, loaded from
 * saved user settings. Changing either slider sets the mixer in decibels, saves the settings, and
 * shows an overlay panel. The panel fades out 2.25 unscaled seconds after the last change. Holding
 * LeftAlt and scrolling moves the music slider. While a Settings screen exists the overlay stays
 * hidden, and the saved values are passed to that screen once each time it appears.
 */
using System.Collections;
using System.Collections.Generic;
using PriveRex;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class VolumeManager : MonoBehaviour
{
    private static VolumeManager instance;

    public Slider musicVol;
    public Slider sfxVol;

    public TMP_Text musicText;
    public TMP_Text sfxText;

    public AudioMixerGroup musicGroup;
    public AudioMixerGroup sfxGroup;

    /// <summary>
    /// active: the overlay is showing and its close timer is running. t: unscaled seconds since the
    /// last change.
    /// </summary>
    bool active;
    float t;

    public GameObject panel;

    PriveRex.UserSettings userSettings;
    /// <summary>
    /// once: the current Settings screen has already received the values; it is cleared when no
    /// Settings screen exists.
    /// </summary>
    bool once = false;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(transform.gameObject);
        }

        userSettings = SettingsManager.LoadUserSettingsOrDefault();
        musicVolume = userSettings.musicVol;
        sfxVolume = userSettings.sfxVol;
        this.musicVol.value = userSettings.musicVol;
        this.sfxVol.value = userSettings.sfxVol;
    }

    private float musicVolume = 1f;
    private float sfxVolume = 1f;

    private void Update()
    {
        if (Input.GetKey(KeyCode.LeftAlt) && FindObjectOfType<Settings>() == null)
        {

            // Each wheel notch moves the slider by 0.1, and the slider clamps to its own range.
            // The overlay opens on the stored volumes before the notch is added to them.
            // Clearing once makes the next Settings screen receive fresh values.
            if (Input.mouseScrollDelta.y != 0) OnSlider();
            musicVol.value += Input.mouseScrollDelta.y * 0.1f;
            once = false;
        }

        if(active)
        {
            t += Time.unscaledDeltaTime;
            // Counting in unscaled time, the panel still closes while the game is paused.
            if(t >= 2.25f)
            {
                ClosePanel(panel);
                t = 0f;
                active = false;
            }
        }

        if (FindObjectOfType<Settings>() != null)
        {
            if(panel.active)
            {
                panel.SetActive(false);
            }

            // Pushing settings into the screen also sets its sliders and hides its apply button,
            // so this runs only on the first frame the screen exists.
            if(!once)
            {
                musicVolume = userSettings.musicVol;
                sfxVolume = userSettings.sfxVol;
                FindObjectOfType<Settings>().userSettings = userSettings;
                FindObjectOfType<Settings>().OnMusicValueChange(musicVolume);
                FindObjectOfType<Settings>().OnSfxValueChange(sfxVolume);
                FindObjectOfType<Settings>().musicSlider.value = musicVolume;
                FindObjectOfType<Settings>().sfxSlider.value = sfxVolume;
                FindObjectOfType<Settings>().applyButton.SetActive(false);
                once = true;
            }
        }
        else
        {
            once = false;
        }
    }

    public void OnMusicSliderChange(float value)
    {
        musicVolume = value;
        // The label shows a truncated percentage, for example 0.555 shows as 55.
        musicText.text = ((int)(value*100)).ToString();
        // Maps linear volume to decibels: 1 gives 0 dB, 0.5 about -6 dB, 0.1 gives -20 dB; 0 gives
        // negative infinity.
        musicGroup.audioMixer.SetFloat("Music Volume", Mathf.Log10(musicVolume) * 20);
        OnSlider();
    }

    public void OnSfxSliderChange(float value)
    {
        sfxVolume = value;
        sfxText.text = ((int)(value * 100)).ToString();
        sfxGroup.audioMixer.SetFloat("SFX Volume", Mathf.Log10(sfxVolume) * 20);
        OnSlider();
    }

    private void OnSlider()
    {
        // A panel that is hidden or still fading out is opened again.
        bool closed = !panel.active || !active;
        active = true;
        t = 0f;
        if(closed)
        {
            OpenPanel(panel);
        }
        userSettings.musicVol = musicVolume;
        userSettings.sfxVol = sfxVolume;

        SettingsManager.SaveUserSettings(userSettings);
    }

    private void OpenPanel(GameObject panel)
    {
        FadeMenu(0f, panel.transform, 0f);
        panel.SetActive(true);
        FadeMenu(1f, panel.transform, .15f);

        // OnSlider calls this before it writes the new volumes into userSettings, so the fields
        // and sliders are set back to the last saved values here.
        musicVolume = userSettings.musicVol;
        sfxVolume = userSettings.sfxVol;
        this.musicVol.value = userSettings.musicVol;
        this.sfxVol.value = userSettings.sfxVol;
    }

    /// <summary>
    /// Fades the panel out over 0.15 s and then deactivates it, unless a newer change has set
    /// active again in the meantime.
    /// </summary>
    private void ClosePanel(GameObject panel)
    {
        FadeMenu(1f, panel.transform, 0f);
        panel.SetActive(true);
        FadeMenu(0f, panel.transform, .15f);
        StartCoroutine(PanelDisabling());
        IEnumerator PanelDisabling()
        {
            yield return new WaitForSecondsRealtime(.15f);
            if(!active) panel.SetActive(false);

            yield break;
        }
    }

    private void FadeMenu(float alpha, Transform t, float time)
    {
        Graphic[] graphics = t.GetComponentsInChildren<Graphic>();

        foreach (Graphic g in graphics)
        {
            // The true argument makes the fade ignore Time.timeScale, matching the unscaled close
            // timer.
            g.CrossFadeAlpha(alpha, time, true);
        }
    }

}
