/*
 * Destroys its game object once more than destructIn seconds have passed since Start ran.
 */
using UnityEngine;

public class AutoDestruct : MonoBehaviour
{
    public float destructIn;
    float start;

    void Start()
    {
        start = Time.time;
    }

    void Update()
    {
        if (Time.time - start > destructIn)
        {
            GameObject.Destroy(gameObject);
        }
    }
}
