/*
 * Plays the end of a single note's life. When the note is hit or missed, it either vanishes at
 * once or is knocked loose as a falling physics body recoloured from hex strings. It then plays a
 * sound and destroys itself two seconds later. Awake uses ResourceManager's audio clips when one
 * exists, and the hit flag lets HitNote and MissNote run at most once between them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class KeyAnimations : MonoBehaviour
{
    Rigidbody2D rb;
    
    /// <summary>
    /// Set once HitNote or MissNote has run; both return at once while it is true, and KeyEditor
    /// checks it before auto-triggering.
    /// </summary>
    public bool hit;
    
    /// <summary>
    /// Song time of this note in seconds; KeyEditor finds the note's list slot by matching this
    /// value.
    /// </summary>
    public float time;
    /// <summary>
    /// Extra seconds after time during which KeyEditor still auto-triggers the hit during playback.
    /// </summary>
    public float bonusHitTime;

    private PauseManager pauseManager;
    
    public AudioSource hitSound;
    public AudioSource missSound;

    public Image noteImage;
    public TMP_Text noteText;
    public Image noteImage2;

    public Image gradientImage;

    private float smoothPos = -10;
    
    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        if (FindObjectOfType<PauseManager>() != null)
        {
            pauseManager = FindObjectOfType<PauseManager>();
        }

        // Without a ResourceManager, the clips already set on the AudioSources stay as they are.
        if (ResourceManager.instance == null) return;
        var r = ResourceManager.instance;
        if (r.hitSound != null)
        {
            hitSound.clip = r.hitSound;
        }
        if (r.missSound != null)
        {
            missSound.clip = r.missSound;
        }
    }
    
    public void HitNote(bool good)
    {
        if (hit) return;
        
        var c = FindObjectOfType<ColorManager>();
        
        if (c.deleteNote)
        {
            var graphics = GetComponentsInChildren<Graphic>();
            foreach (var graphic in graphics)
            {
                graphic.CrossFadeAlpha(0, 0, true);
            }
        }
        else
        {
            rb.isKinematic = false;
            rb.gravityScale = 3;
            // The int overload of Random.Range excludes its max, so the upward impulse is 12 to 15
            // and the leftward one 10 to 14.
            rb.AddForce(transform.up * Random.Range(12, 16), ForceMode2D.Impulse);
            rb.AddForce(-transform.right * Random.Range(10, 15), ForceMode2D.Impulse);

            if (!good)
            {
                noteImage.color = GetColor(c.perfectColor);
            }
            else
            {
                noteImage.color = GetColor(c.goodColor);
            }
            noteText.color = GetColor(c.textColor2);
            noteImage2.color = GetColor(c.textColor2);   
        }
        
        // Detaching while keeping world position lets the note fall on its own instead of moving
        // with its former parent.
        transform.SetParent(null, true);
        hitSound.Play();
        
        StartCoroutine(UntilDestroy());
        hit = true;
    }
    public void MissNote()
    {
        if (hit) return;
        
        var c = FindObjectOfType<ColorManager>();

        if (c.deleteNote)
        {
            var graphics = GetComponentsInChildren<Graphic>();
            foreach (var graphic in graphics)
            {
                graphic.CrossFadeAlpha(0, 0, true);
            }
        }
        else
        {
            rb.isKinematic = false;
            rb.gravityScale = 3;
            rb.AddForce(-transform.right * Random.Range(10, 15), ForceMode2D.Impulse);

            noteImage.color = GetColor(c.missColor);
            noteText.color = GetColor(c.textColor2);
            noteImage2.color = GetColor(c.textColor2);   
        }
        
        transform.SetParent(null, true);

        if (FindObjectOfType<InputManager>().health > 0)
        {
            missSound.Play();
        }

        StartCoroutine(UntilDestroy());
        hit = true;
    }
    /// <summary>
    /// Parses the first six hex digits as RR GG BB with full alpha, e.g. "FF8000" gives (255, 128,
    /// 0, 255); a shorter string or non-hex digits throw.
    /// </summary>
    private Color32 GetColor(string colorName)
    {
        var r = System.Convert.ToByte(colorName.Substring(0, 2), 16);
        var g = System.Convert.ToByte(colorName.Substring(2, 2), 16);
        var b = System.Convert.ToByte(colorName.Substring(4, 2), 16);
        return new Color32(r, g, b, 255);
    }
    IEnumerator UntilDestroy()
    {
        yield return new WaitForSeconds(2f);
        Destroy(gameObject);
    }
}
