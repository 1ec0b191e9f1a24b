/*
 * Lets the level editor move a placed note along the timeline, rebind its key or delete it, and
 * auto-plays the note during editor playback. Move and ChangeInput set moving or recording, which
 * Update then services each frame. Each finished edit writes the change into the InputRecorder's
 * input list, recomputes and saves map difficulty and info, then re-sorts. Sorting reorders the
 * list, so the note's slot is never trusted across frames: UpdateIndex re-finds it by matching
 * time before each access. While editing, the recorder's editingKey is set and its back button
 * disabled, and every finishing or cancelling path restores both.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using TMPro;

public class KeyEditor : MonoBehaviour
{
    [HideInInspector]
    public GameObject menu;

    private InputRecorder inputRecorder;

    [HideInInspector]
    public bool moving;
    [HideInInspector]
    public bool recording;

    /// <summary>
    /// Seconds since Move began; placement clicks are ignored until this passes 0.05.
    /// </summary>
    private float t;

    /// <summary>
    /// Slot of this note in both inputRecorder.inputs.inputs and inputsToSpawn, or -1 when no input
    /// has its time.
    /// </summary>
    public int index;

    private KeyAnimations keyAnim;

    void Start()
    {
        inputRecorder = FindObjectOfType<InputRecorder>();

        UpdateIndex();

        keyAnim = GetComponent<KeyAnimations>();
    }

    void Update()
    {
        if (moving || recording)
        {
            transform.GetChild(0).GetComponent<Button>().enabled = false;
        }
        else
        {
            transform.GetChild(0).GetComponent<Button>().enabled = true;
        }

        if (moving)
        {
            t += Time.deltaTime;
            Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            float currentPositionOfNoteX = mousePosition.x;
            // While moving, the note follows the mouse horizontally and stays at y 0.
            transform.position = new Vector2(currentPositionOfNoteX, 0);

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelMoving();
            }
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(1))
            {
                // Ignoring clicks in the first 0.05 s stops the click that started the move from
                // dropping the note on the spot.
                if (t > 0.05f)
                {
                    UpdateIndex();

                    float timeLineX = -4.5f;
                    
                    // Converts x to song time: distance from the timeline at x -4.5, divided by
                    // scrollSpeed, plus the current playhead time.
                    var noteTime = (currentPositionOfNoteX - timeLineX) / inputRecorder.scrollSpeed + inputRecorder.time;

                    var bpm = inputRecorder.mapInfo.songInfo.bpm;
                    
                    // With a positive bpm the time snaps to the nearest tick and the note moves to
                    // that tick's x. For example, bpm 120 with multiplier 2 gives 60/240 = 0.25 s,
                    // so 1.13 s becomes round(4.52) = 5 ticks = 1.25 s.
                    if (bpm != null && (float)bpm > 0)
                    {
                        var bpmInterval = 60 / ((float)bpm * inputRecorder.mapInfo.songInfo.bpmTickMultiplier);
                        
                        var snappedTime = Mathf.RoundToInt(noteTime / bpmInterval) * bpmInterval;
                        
                        var snappedPositionX = inputRecorder.timeLine.position.x + snappedTime * inputRecorder.scrollSpeed;
                        transform.position = new Vector3(snappedPositionX, 0, 0);

                        noteTime = snappedTime;
                    }
                    
                    // index was refreshed above while KeyAnimations still held the old time, which
                    // UpdateIndex matches on; refreshing after the next line would miss.
                    inputRecorder.inputs.inputs[index].time = noteTime;
                    GetComponent<KeyAnimations>().time = noteTime;
                    inputRecorder.mapInfo.SaveInputs(inputRecorder.inputs);
                    inputRecorder.mapInfo.difficulty = SoldeNix.MapManager.CalculateMapDifficulty(inputRecorder.mapInfo);
                    SoldeNix.MapManager.SaveMapInfo(inputRecorder.mapInfo);

                    // Sorting reorders the list, so index is stale after this and is recomputed on
                    // next use.
                    inputRecorder.inputs.Sort();

                    moving = false;
                    inputRecorder.editingKey = false;
                    inputRecorder.backButtonEditor.enabled = true;
                }
            }
        }
        if (recording)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelRecording();
            }

            // Checks every KeyCode each frame for one pressed this frame.
            foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
            {
                if (Input.GetKeyDown(keyCode))
                {
                    // Only single-character key names plus Return, Space, CapsLock and Tab are
                    // accepted; any other key is skipped.
                    if (keyCode.ToString().Length > 1 && keyCode != KeyCode.Return && keyCode != KeyCode.Space && keyCode != KeyCode.CapsLock && keyCode != KeyCode.Tab) continue;
                    
                    UpdateIndex();
                    var keyCodeString = keyCode.ToString();

                    // Single characters are stored lowercase unless the recorder's caps lock mode
                    // is on; Tab is then stored as "Any".
                    if (!inputRecorder.capsLockEnabled && keyCodeString.Length <= 1)
                    {
                        keyCodeString = keyCodeString.ToLower();
                    }
                    
                    if (keyCode == KeyCode.Tab)
                    {
                        keyCodeString = "Any";
                    }
                    
                    inputRecorder.inputs.inputs[index].key = keyCodeString;
                    
                    inputRecorder.mapInfo.SaveInputs(inputRecorder.inputs);
                    inputRecorder.mapInfo.difficulty = SoldeNix.MapManager.CalculateMapDifficulty(inputRecorder.mapInfo);
                    SoldeNix.MapManager.SaveMapInfo(inputRecorder.mapInfo);

                    // Multi-character keys are shown as a sprite on the third child with the text
                    // child hidden; single characters go into the text child.
                    if (keyCodeString.Length > 1)
                    {
                        transform.GetChild(2).GetComponent<Image>().enabled = true;
                        transform.GetChild(1).gameObject.SetActive(false);
                        
                        if (keyCode == KeyCode.Return)
                        {
                            transform.GetChild(2).GetComponent<Image>().sprite = inputRecorder.enterSprite;
                        }

                        if (keyCode == KeyCode.Space)
                        {
                            transform.GetChild(2).GetComponent<Image>().sprite = inputRecorder.spaceSprite;
                        }

                        if (keyCode == KeyCode.CapsLock)
                        {
                            transform.GetChild(2).GetComponent<Image>().sprite = inputRecorder.capsLockSprite;
                        }

                        if (keyCode == KeyCode.Tab)
                        {
                            transform.GetChild(2).GetComponent<Image>().sprite = inputRecorder.anySprite;
                        }
                    }
                    else
                    {
                        transform.GetChild(1).GetComponent<TMP_Text>().text = keyCodeString;
                    }

                    inputRecorder.inputs.Sort();

                    recording = false;
                    inputRecorder.editingKey = false;
                    inputRecorder.backButtonEditor.enabled = true;
                }
            }
        }
        // During editor playback, a note not yet hit is triggered once the playhead lies within
        // [time, time + bonusHitTime], and its inputsToSpawn slot is set to true.
        if (!inputRecorder.recording && !keyAnim.hit)
        {
            if (inputRecorder.inputs.inputs.Count == 0) return;

            if (!(inputRecorder.time <= keyAnim.time + keyAnim.bonusHitTime) || !(inputRecorder.time >= keyAnim.time) ||
                !inputRecorder.playing) return;
            
            keyAnim.HitNote(false);
            UpdateIndex();
            
            inputRecorder.inputsToSpawn[index] = true;
        }
    }

    public void Move()
    {
        if (moving) return;
        
        moving = true;
        
        inputRecorder.editingKey = true;
        inputRecorder.backButtonEditor.enabled = false;
        
        // moving is already true, so ToggleMenu can only close an open menu here, never open one.
        ToggleMenu();
        
        // Restarting the timer arms the 0.05 s click guard in Update.
        t = 0;
    }

    public void ChangeInput()
    {
        // Shows "?" and hides the key sprite until a key is pressed or the rebind is cancelled.
        transform.GetChild(1).gameObject.SetActive(true);
        transform.GetChild(1).GetComponent<TMP_Text>().text = "?";
        transform.GetChild(2).GetComponent<Image>().enabled = false;
        recording = true;
        
        inputRecorder.editingKey = true;
        inputRecorder.backButtonEditor.enabled = false;
        
        ToggleMenu();
    }

    /// <summary>
    /// Removes the entry at the same index from both parallel lists, saves, and then destroys the
    /// note object.
    /// </summary>
    public void Delete()
    {
        UpdateIndex();
        inputRecorder.inputs.inputs.Remove(inputRecorder.inputs.inputs[index]);
        inputRecorder.inputsToSpawn.RemoveAt(index);
        inputRecorder.mapInfo.SaveInputs(inputRecorder.inputs);
        inputRecorder.mapInfo.difficulty = SoldeNix.MapManager.CalculateMapDifficulty(inputRecorder.mapInfo);
        SoldeNix.MapManager.SaveMapInfo(inputRecorder.mapInfo);
        inputRecorder.inputs.Sort();
        
        Destroy(gameObject);
    }

    public void ToggleMenu()
    {
        // Menus never toggle while the recorder records or plays. An open menu is closed;
        // otherwise, unless moving, every other open KeyEditor menu is closed first so only one
        // stays open.
        if (inputRecorder.recording || inputRecorder.playing) return;
        if (menu.active)
        {
            ClosePanel(menu); return;
        }
        if (moving) return;

        var keyEditors = FindObjectsOfType<KeyEditor>();

        foreach (var keyEditor in keyEditors)
        {
            if (keyEditor.menu.active)
            {
                keyEditor.ToggleMenu();
            }
        }
        OpenPanel(menu);
    }

    public void OpenPanel(GameObject panel)
    {
        FadeMenu(0, panel.transform, 0);
        panel.SetActive(true);
        FadeMenu(1, panel.transform, 0.05f);
    }

    /// <summary>
    /// Fades from 1 to 0 over 0.05 s and deactivates the panel after the same delay so the fade can
    /// finish.
    /// </summary>
    public void ClosePanel(GameObject panel)
    {
        FadeMenu(1, panel.transform, 0);
        panel.SetActive(true);
        FadeMenu(0, panel.transform, 0.05f);

        StartCoroutine(HidePanel());
        IEnumerator HidePanel()
        {
            yield return new WaitForSeconds(0.05f);
            panel.SetActive(false);
        }
    }

    private void FadeMenu(float alpha, Transform t, float time)
    {
        var graphics = t.GetComponentsInChildren<Graphic>();
        foreach (var graphic in graphics)
        {
            graphic.CrossFadeAlpha(alpha, time, true);
        }
    }

    /// <summary>
    /// Compares times by exact float equality and returns the first match, so two notes at the same
    /// time both resolve to the earlier slot.
    /// </summary>
    public void UpdateIndex()
    {
        index = inputRecorder.inputs.inputs.FindIndex(0, inputRecorder.inputs.inputs.Count, delegate (SoldeNix.Input a)
        {
            return a.time == GetComponent<KeyAnimations>().time;
        });
    }

    public void CancelMoving()
    {
        moving = false;
        inputRecorder.editingKey = false;
        inputRecorder.backButtonEditor.enabled = true;

        // Puts the note back at the x of its stored time, undoing the mouse-follow.
        float time = GetComponent<KeyAnimations>().time;
        var positionX = inputRecorder.timeLine.position.x + time * inputRecorder.scrollSpeed;
        transform.position = new Vector3(positionX, 0, 0);
    }

    public void CancelRecording()
    {
        UpdateIndex();
        // Reads back the stored key and redraws the label or sprite the way a finished rebind
        // would.
        string keyCodeString = inputRecorder.inputs.inputs[index].key;

        if (keyCodeString.Length > 1)
        {
            transform.GetChild(2).GetComponent<Image>().enabled = true;
            transform.GetChild(1).gameObject.SetActive(false);
            
            if (keyCodeString == "Return")
            {
                transform.GetChild(2).GetComponent<Image>().sprite = inputRecorder.enterSprite;
            }

            if (keyCodeString == "Space")
            {
                transform.GetChild(2).GetComponent<Image>().sprite = inputRecorder.spaceSprite;
            }

            if (keyCodeString == "CapsLock")
            {
                transform.GetChild(2).GetComponent<Image>().sprite = inputRecorder.capsLockSprite;
            }

            if (keyCodeString == "Any")
            {
                transform.GetChild(2).GetComponent<Image>().sprite = inputRecorder.anySprite;
            }
        }
        else
        {
            transform.GetChild(1).GetComponent<TMP_Text>().text = keyCodeString;
        }

        recording = false;
        inputRecorder.editingKey = false;
        inputRecorder.backButtonEditor.enabled = true;
    }
    
    void OnDisable()
    {
        // Both cancels run whichever mode was active, leaving the note at its stored time with a
        // label matching its stored key.
        if (recording || moving)
        {
            CancelMoving();
            CancelRecording();
            
            inputRecorder.editingKey = false;
            inputRecorder.backButtonEditor.enabled = true;
        }
    }
}
