/*
 * Spawns prefab copies one after another as children at this object's origin. After a random first
 * delay, each copy lives for a random time in [minTime, maxTime], and the next copy appears once
 * that same time has passed.
 */
using UnityEngine;
using System.Collections;

public class AutoCreator : MonoBehaviour {
    public GameObject prefab;
    public float minTime;
    public float maxTime;

    IEnumerator Main() {
        yield return new WaitForSeconds(Random.Range(minTime, maxTime));
        while (true) {
            var time = Random.Range(minTime, maxTime);
            var go = Instantiate(prefab) as GameObject;

            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;
            Destroy(go, time);

            yield return new WaitForSeconds(time);
        }

    }
}
