/*
 * Each time the object is enabled, plays one random clip from SoundArray through EffectManager. A
 * pitch of 0 means a random pitch from 0.7 to 1.2.
 */
using UnityEngine;

public class EnviromentSound : MonoBehaviour {
    [HideInInspector]
    public AudioClip Sound;
    public AudioClip[] SoundArray;
    public float pitch;
    public float volume = 1;
    void OnEnable() {
        EffectManager.PlaySound(gameObject, Helper.GetRandomValue(SoundArray), pitch == 0 ? Random.Range(0.7f, 1.2f) : pitch, volume);
    }
}
