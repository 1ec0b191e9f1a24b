/*
 * Spins its object about Z by half a degree per frame, so the speed follows frame rate.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
    private void Update()
    {
        transform.Rotate(new Vector3(0, 0, 0.5f));
    }
}
