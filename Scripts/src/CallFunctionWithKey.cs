/*
 * Invokes a UnityEvent when its key is pressed, and while enabled disables the listed key handlers
 * so they stop responding.
 */
using UnityEngine;
using UnityEngine.Events;

public class CallFunctionWithKey : MonoBehaviour
{
    public KeyCode key;
    public UnityEvent ev;
    public CallFunctionWithKey[] bttns;

    private void Update()
    {
        if (Input.GetKeyDown(key))
        {
            ev.Invoke();
        }
    }

    private void OnEnable()
    {
        foreach (CallFunctionWithKey c in bttns)
        {
            c.enabled = false;
        }
    }

    private void OnDisable()
    {
        foreach (CallFunctionWithKey c in bttns)
        {
            // Re-enables them all, whatever their earlier state.
            c.enabled = true;
        }
    }
}
