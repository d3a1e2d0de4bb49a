/*
 * Plays each clip of the attached legacy Animation component once, in the order the component
 * enumerates them, then stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoopAnimator : MonoBehaviour {
    
    private List<AnimationState> clips;
    
    private int current;
    // Use this for initialization
    void Start ()
    {

        clips = new List<AnimationState>();

        foreach(AnimationState c in animation)
        {
            clips.Add(c);  
        }
        
        StartCoroutine(Player());    
    }

    // Update is called once per frame
    void Update ()
    {
    
    }

    IEnumerator Player()
    {
        foreach (AnimationState c in clips)
        {
            animation.Play(c.name);
            // Polls about once per frame, waiting the last frame's duration, until the clip stops,
            // then moves to the next clip.
            while (animation.IsPlaying(c.name))
            {
                yield return new WaitForSeconds(Time.deltaTime);
            }
        }
    }
}
