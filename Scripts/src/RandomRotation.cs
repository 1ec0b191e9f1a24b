/*
 * Tilts the object to a random Z angle within randomRot, then eases it back to upright each frame.
 */
using UnityEngine;

public class RandomRotation : MonoBehaviour
{
    public Vector2 randomRot;
    void Start()
    {
        float rot = Random.Range(randomRot.x, randomRot.y);
        transform.rotation = Quaternion.Euler(0, 0, rot);
    }

    // Update is called once per frame
    void Update()
    {
        // With t = 2·deltaTime, at 60 fps each frame closes about 3% of the remaining angle.
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(new Vector3(0, 0, 0)), 2 * Time.deltaTime);
    }
}
