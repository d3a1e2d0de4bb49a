using UnityEngine;

/// <summary>
/// Measures frames per second over half-second windows; the debug panel shows fpsRate.
/// </summary>
public class Fps : MonoBehaviour
{
    public static float fpsRate;

    private int frames;
    private float time;

    private void Update()
    {
        frames++;
        time += Time.deltaTime;
        if (time >= 0.5f)
        {
            fpsRate = frames / time;
            frames = 0;
            time = 0;
        }
    }
}
