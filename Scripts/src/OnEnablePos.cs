/*
 * Each time the object is enabled, its y is reset to posY while x and z are kept.
 */
using UnityEngine;

public class OnEnablePos : MonoBehaviour
{
    public float posY;

    void OnEnable() {
        transform.position = new Vector3(transform.position.x, posY, transform.position.z);
    }
}
