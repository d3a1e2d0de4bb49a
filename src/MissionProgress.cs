/*
 * Counts completed actions for a mission; it is complete once Progress reaches ActionCount, and
 * its percentage is clamped to 0–1.
 */
using System;
using UnityEngine;

public class MissionProgress
{
    public MissionProgress()
    {       
    }

    public Mission Mission { get; set; }
    public int Progress { get; set; }

    public bool IsCompleted
    {
        get { return Progress >= Mission.ActionCount; }
    }

    public float ProgressPercent
    {
        get { return Mathf.Clamp01((float)Progress / Mission.ActionCount); }
    }
}
