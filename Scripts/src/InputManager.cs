/*
 * Judges a rhythm game's keyboard input against the notes queued in MapPlayer, scoring each note
 * as perfect, good or miss, and tracks combo, accuracy and health. Update runs the whole loop each
 * frame: it recomputes accuracy, heals or clamps health, plays key-press and caps-lock animations,
 * then compares the front note's offset-adjusted time with map.time and calls TimingCheck or Miss.
 * Perfect, Good and Miss each pop the front note and the first timeline child together, so the two
 * must stay in the same order. When health runs out, time slows to a stop, Die shows the results
 * panel, and Menu or Retry leave the scene.
 */
using System;
using Everly;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Windows.Forms;
using UnityEngine.SceneManagement;
using EverlyLastFM;
using PriveRex;


public class InputManager : MonoBehaviour
{
    private MapPlayer map;
    private bool waitingForInput;

    /// <summary>
    /// Hit windows in the same units as map.time; a note is perfect within perfectHitTime, good
    /// within goodHitTime, and missed once map.time passes its time by more than missHitTime.
    /// </summary>
    public float perfectHitTime;
    public float goodHitTime;
    public float missHitTime;
    public int combo;
    public TMP_Text comboText;
    /// <summary>
    /// Counts hits since the last heal or miss; every second hit restores 24 health in Update.
    /// </summary>
    public int untilHeal;

    public double perfects;
    public double goods;
    public double totalKeys;
    /// <summary>
    /// Weights for the accuracy formula: a good counts half a perfect and a miss counts zero.
    /// </summary>
    public float perfectWeight = 1;
    public float goodWeight = 0.50f;

    public double accuracy = 100.00;
    public TMP_Text accText;
    private double smoothAccuracy = 100.00;

    /// <summary>
    /// Health runs from 0 to 500; the health bar shows it as a 0–1 fraction.
    /// </summary>
    public float health = 500f; //500
    public Slider healthBar;

    public Animator inputAnim;
    public Animator glowAnim;

    public GameObject dieCanvas;
    public Animator redPanel;

    [HideInInspector]
    public bool died;
    bool transitioning;

    public Animator blackPanelAnim;

    private double smoothPerfect, smoothGood, smoothMisses, smoothAccuracy2;
    public TMP_Text perfectText;
    public TMP_Text goodText;
    public TMP_Text missText;
    public TMP_Text accText2;
    public TMP_Text progressText;
    public GameObject scrobbleText;

    public GameObject pauseManager;

    private UserSettings userSettings;
    /// <summary>
    /// Song time when health first reached zero; it is used for the progress line on the death
    /// screen.
    /// </summary>
    float dieTime;

    private void Start()
    {
        map = FindObjectOfType<MapPlayer>();
        comboText.text = combo.ToString();

        ResourceManager resources = ResourceManager.instance;
        ColorManager colorManager = ColorManager.instance;

        // LFM - Events
        colorManager.lfm.ScrobbleError -= LFM_ScrobbleError;

        colorManager.lfm.ScrobbleSuccess += LFM_ScrobbleSuccess;

        colorManager.lfm.ScrobbleError += LFM_ScrobbleError;

        userSettings = SettingsManager.LoadUserSettingsOrDefault();

        inputAnim.GetComponent<SpriteRenderer>().color = GetColor(colorManager.textColor);

        perfectSprite = resources.perfectHitSprite;
        goodSprite = resources.goodHitSprite;
        missSprite = resources.missedHitSprite;

        perfectColor = GetColor(colorManager.perfectColor);
        goodColor = GetColor(colorManager.goodColor);
        missColor = GetColor(colorManager.missColor);
    }

    private void Update()
    {
        if (totalKeys > 0)
        {
            // Example: 8 perfects, 2 goods and 10 total keys give (8 + 2 × 0.5) / 10 × 100 = 90%.
            // Before any key is judged, the starting value of 100 is kept.
            accuracy = (((perfects * perfectWeight) + (goods * goodWeight)) / totalKeys) * 100;
        }
        // The displayed value eases toward the real accuracy instead of jumping on each hit.
        smoothAccuracy = Mathf.Lerp((float)smoothAccuracy, (float)accuracy, 15f * Time.deltaTime);

        accText.text = string.Format("{0:0.00}%",smoothAccuracy);
        healthBar.value = Mathf.Lerp(healthBar.value, health / 500f, 10f * Time.deltaTime);
        if (untilHeal >= 2)
        {
            // A miss costs 47 health and this heal restores 24, so from full health 11 misses in a
            // row are fatal (500 − 10 × 47 = 30, then −17).
            health += 24f;
            untilHeal = 0;
        }
        if (health > 500f)
            health = 500f;

        if (health <= 0f)
        {
            // Time.deltaTime is itself scaled, so each frame takes off a smaller step and the
            // slowdown eases out; the song pitch follows the time scale.
            if (Time.timeScale > 0)
                Time.timeScale -= Time.deltaTime;
            redPanel.SetTrigger("Die");
            FindObjectOfType<MapPlayer>().song.pitch = Time.timeScale;
            pauseManager.SetActive(false);

            if (dieTime == 0)
                dieTime = map.time;
            // Once died is set, time scale is near zero, so the result counters ease with unscaled
            // delta time.
            if (died)
            {
                smoothPerfect = Mathf.Lerp((float)smoothPerfect, (float)perfects, 1f * Time.unscaledDeltaTime);
                smoothGood = Mathf.Lerp((float)smoothGood, (float)goods, 1f * Time.unscaledDeltaTime);
                // Misses are not stored; they are derived as total keys minus perfects and goods.
                smoothMisses = Mathf.Lerp((float)smoothMisses, (float)(totalKeys - (perfects + goods)), 1f * Time.unscaledDeltaTime);
                smoothAccuracy2 = Mathf.Lerp((float)smoothAccuracy2, (float)accuracy, 5f * Time.unscaledDeltaTime);

                perfectText.text = Math.Round(smoothPerfect, 0).ToString();
                goodText.text = Math.Round(smoothGood, 0).ToString();
                missText.text = Math.Round(smoothMisses, 0).ToString();
                accText2.text = string.Format("{0:0.00}%", smoothAccuracy2);
                var mapLength = FindObjectOfType<MapPlayer>().inp.GetMapLength().TotalSeconds;
                var progress = Math.Round((dieTime / mapLength) * 100, 0);
                // The shown progress is capped at 99 because the run ended before the map did.
                if (progress > 99)
                    progress = 99;
                progressText.text = string.Format("Progress: {0} ({1}%)", Math.Round(dieTime, 2), progress);

            }

            // Die runs once, when the slowdown falls below 0.125.
            if (!died && Time.timeScale < 0.125f)
                Die();
        }

        foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
        {
            // Only key codes whose names are one character long, plus Return, Space, Caps Lock and
            // both Shifts, drive the press and release animation.
            if (keyCode.ToString().Length <= 1 || keyCode == KeyCode.Return || keyCode == KeyCode.Space || keyCode == KeyCode.CapsLock
                    || keyCode == KeyCode.LeftShift || keyCode == KeyCode.RightShift)
            {
                if (Input.GetKeyDown(keyCode))
                    inputAnim.SetTrigger("Press");
                if (Input.GetKeyUp(keyCode))
                    inputAnim.SetTrigger("Release");
            }
        }

        // Caps Lock on or Shift held both count as uppercase mode; TimingCheck uses this to match
        // a note's letter case.
        capsLockEnabled = Control.IsKeyLocked(Keys.CapsLock) || (Control.ModifierKeys & Keys.Shift) != 0;
        capsAnim.SetBool("Active", capsLockEnabled);

        if (map.inputs.inputs.Count > 0)
        {
            var curInput = map.inputs.inputs[0];
            // The user's song offset is subtracted from the note time, so a positive offset
            // expects the press earlier.
            var inputTime = curInput.time + (userSettings.songOffset*-1);
            var curDifference = Mathf.Abs(map.time - inputTime);
            // An "Any" note accepts any key but Escape. The press is judged even outside the miss
            // window; if it falls outside the good window, nothing is scored and the note stays
            // queued.
            if (curInput.key == "Any")
            {
                if (Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Escape))
                {
                    TimingCheck();
                }
                else if(map.time>inputTime+ missHitTime)
                {
                    Miss();
                }
            }
            else
            {
                // The key name is lowercased for Input.GetKeyDown; case is checked later in
                // TimingCheck. Presses while paused or before the map starts are ignored, though
                // misses still count.
                if (Input.GetKeyDown(curInput.key.ToLower()) && curDifference <= missHitTime && !pauseManager.GetComponent<PauseManager>().paused && map.started)
                {
                    TimingCheck();
                } else if(map.time > inputTime + missHitTime)
                {
                    Miss();
                }
            }
        }

    }

    private void Perfect()
    {
        // After death, late hits are not scored and the note stays queued.
        if (health <= 0) return;
        map.inputs.inputs.RemoveAt(0);
        // Passing false marks a perfect hit; Good passes true.
        map.timeLine.GetChild(0).gameObject.GetComponent<KeyAnimations>().HitNote(false);
        hitText.GetComponent<SpriteRenderer>().sprite = perfectSprite;
        hitText.GetComponent<SpriteRenderer>().color = perfectColor;
        hitText.GetComponent<Animator>().SetTrigger("Hit");
        perfects++;
        totalKeys++;
        combo++;
        untilHeal++;
        comboText.text = combo.ToString();
        comboText.gameObject.GetComponent<Animator>().SetTrigger("Hit");
        glowAnim.SetTrigger("Hit");
        glowAnim.GetComponent<SpriteRenderer>().color = perfectColor;
        cameraAnim.SetTrigger("Hit");
    }

    private void Good()
    {
        if (health <= 0) return;
        map.inputs.inputs.RemoveAt(0);
        map.timeLine.GetChild(0).gameObject.GetComponent<KeyAnimations>().HitNote(true);
        hitText.GetComponent<SpriteRenderer>().sprite = goodSprite;
        hitText.GetComponent<SpriteRenderer>().color = goodColor;
        hitText.GetComponent<Animator>().SetTrigger("Hit");
        goods++;
        totalKeys++;
        combo++;
        untilHeal++;
        comboText.text = combo.ToString();
        comboText.gameObject.GetComponent<Animator>().SetTrigger("Hit");
        glowAnim.SetTrigger("Hit");
        glowAnim.GetComponent<SpriteRenderer>().color = goodColor;
        cameraAnim.SetTrigger("Hit");
    }

    private void Miss()
    {
        // The note is always removed so the queue keeps moving after death, but score, combo and
        // health change only while alive.
        map.inputs.inputs.RemoveAt(0);
        map.timeLine.GetChild(0).gameObject.GetComponent<KeyAnimations>().MissNote();
        if (health > 0f)
        {
            hitText.GetComponent<SpriteRenderer>().sprite = missSprite;
            hitText.GetComponent<SpriteRenderer>().color = missColor;
            hitText.GetComponent<Animator>().SetTrigger("Hit");

            redPanel.SetTrigger("Miss");
            totalKeys++;
            combo = 0;
            untilHeal = 0;
            health -= 47f; //47
            comboText.text = combo.ToString();
            comboText.gameObject.GetComponent<Animator>().SetTrigger("Hit");
            glowAnim.SetTrigger("Hit");
            glowAnim.GetComponent<SpriteRenderer>().color = missColor;
        }
    }

    /// <summary>
    /// Scores the front note from its distance to map.time, for example with windows of 0.05 and
    /// 0.1, a press 0.07 away is Good. A press beyond goodHitTime but still within missHitTime
    /// scores nothing, and the note later misses.
    /// </summary>
    private void TimingCheck()
    {
        var curInput = map.inputs.inputs[0];
        var inputTime = curInput.time + (userSettings.songOffset * -1);
        var curDifference = Mathf.Abs(map.time - inputTime);

        // Keys with names longer than one character skip the case check.
        if (curInput.key.Length > 1)
        {
            if (curDifference <= perfectHitTime)
            {
                Perfect();
            }
            else if (curDifference <= goodHitTime)
            {
                Good();
            }
        }
        else if ((char.IsUpper(curInput.key[0]) && capsLockEnabled) || (char.IsLower(curInput.key[0]) && !capsLockEnabled))
        {
            if (curDifference <= perfectHitTime)
            {
                Perfect();
            }
            else if (curDifference <= goodHitTime)
            {
                Good();
            }
        }
    }

    private void Die()
    {
        died = true;
        map.SetCursorVisiblity(true);
        dieCanvas.SetActive(true);
        // Alpha is first set to 0 instantly, then faded to 1 over 0.35 s, so the panel fades in
        // from clear.
        FadeMenu(0, dieCanvas.transform, 0.00f);
        dieCanvas.transform.GetChild(1).GetComponent<Animator>().SetTrigger("In");
        FadeMenu(1, dieCanvas.transform, 0.35f);

        ColorManager colorManager = ColorManager.instance;
        // The map end is reported on death only when the user is logged in and both scrobble
        // settings are on.
        if (colorManager.lfm.loggedIn && colorManager.userSettings.scrobble && colorManager.userSettings.scrobbleOnDeath)
            colorManager.lfm.OnMapEnd();
    }

    private void FadeMenu(float alpha, Transform parent, float time)
    {
        foreach (var g in parent.GetComponentsInChildren<Graphic>())
        {
            g.CrossFadeAlpha(alpha, time, true);
        }
    }

    public void Menu()
    {
        // The transitioning flag blocks a second Menu or Retry click from starting a second scene
        // load.
        if (transitioning) return;
        transitioning = true;
        dieCanvas.transform.GetChild(1).GetComponent<Animator>().SetTrigger("Out");
        FadeMenu(0, dieCanvas.transform.GetChild(1).transform, 0.35f);
        StartCoroutine(PreMenu());
    }

    IEnumerator PreMenu()
    {
        // Waits in real time because the time scale is near zero after death. It then restores a
        // time scale of 1 before loading, because Time.timeScale carries over into the next scene.
        yield return new WaitForSecondsRealtime(0.7f);
        Time.timeScale = 1;
        SceneManager.LoadScene("Main Menu");
    }

    public void Retry()
    {
        if (transitioning) return;
        transitioning = true;
        dieCanvas.transform.GetChild(1).GetComponent<Animator>().SetTrigger("Out");
        FadeMenu(0, dieCanvas.transform, 0.35f);
        blackPanelAnim.gameObject.SetActive(true);
        blackPanelAnim.SetTrigger("In");
        StartCoroutine(PreRetry());
    }

    IEnumerator PreRetry()
    {
        yield return new WaitForSecondsRealtime(0.7f);
        Time.timeScale = 1;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Reads the first six characters as RRGGBB hex with full alpha, for example "FF8000" gives
    /// (255, 128, 0, 255). A string shorter than six characters throws.
    /// </summary>
    private Color32 GetColor(string colorName)
    {
        byte r = Convert.ToByte(colorName.Substring(0, 2), 16);
        byte g = Convert.ToByte(colorName.Substring(2, 2), 16);
        byte b = Convert.ToByte(colorName.Substring(4, 2), 16);
        return new Color32(r, g, b, 255);
    }

    private void LFM_ScrobbleError(object sender, ErrorEventArgs e)
    {
        Debug.LogError(e.message);
    }

    private void LFM_ScrobbleSuccess(object sender, EventArgs e)
    {
        // Unity's overloaded bool check skips a text object that is unassigned or destroyed, for
        // example after a scene change.
        if (scrobbleText)
            scrobbleText.SetActive(true);
    }

    bool capsLockEnabled = false;
    public Animator capsAnim;

    //sprites
    public GameObject hitText;
    public Animator cameraAnim;
    /// <summary>
    /// Sprites and colours are copied from ResourceManager and ColorManager in Start and used by
    /// Perfect, Good and Miss.
    /// </summary>
    private Sprite perfectSprite;
    private Sprite goodSprite;
    private Sprite missSprite;
    //colors
    private Color perfectColor;
    private Color goodColor;
    private Color missColor;
}
