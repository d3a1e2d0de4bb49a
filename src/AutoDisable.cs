/*
 * Deactivates its object once more than destructIn seconds pass after each enable and moves it to
 * (0, 100, 0); enabling it again restarts the timer.
 */
using UnityEngine;

public class AutoDisable : MonoBehaviour
{
    public float destructIn;
    float start;

    void OnEnable()
    {
        start = Time.time;
    }

    void Update()
    {
        if (Time.time - start > destructIn)
        {
            gameObject.SetActive(false);
            transform.position = new Vector3(0, 100, 0);
        }
    }
}
