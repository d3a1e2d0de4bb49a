/*
 * Keeps two play-time counters in hours in PlayerPrefs, a running total and one since the last
 * level-up. It adds the time since startTime to both whenever they are read, cleared, paused or
 * destroyed.
 */
using System;
using UnityEngine;
internal class TimeManager : MonoBehaviour
{
	private DateTime startTime;

	public static TimeManager Instance
	{
		get;
		private set;
	}

	private void Awake()
	{
		TimeManager.Instance = this;
		this.StartTimer();
	}

	private void StartTimer()
	{
		this.startTime = DateTime.Now;
	}

	public float GetTotalTime()
	{
		this.SaveTimer();
		return PlayerPrefs.GetFloat("total_time_hours", 0f);
	}

	public float GetPrevLvlUpTime()
	{
		this.SaveTimer();
		return PlayerPrefs.GetFloat("lvlup_time_hours", 0f);
	}

	public void ClearLvlupTimer()
	{
		this.SaveTimer();
		PlayerPrefs.SetFloat("lvlup_time_hours", 0f);
	}

	private void SaveTimer()
	{
		float @float = PlayerPrefs.GetFloat("total_time_hours", 0f);
		// Elapsed minutes are divided by 60, so 90 minutes adds 1.5; restarting the timer
		// afterwards keeps the same span from being counted twice.
		@float += (float)(DateTime.Now - this.startTime).TotalMinutes / 60f;
		PlayerPrefs.SetFloat("total_time_hours", @float);
		float float2 = PlayerPrefs.GetFloat("lvlup_time_hours", 0f);
		float2 += (float)(DateTime.Now - this.startTime).TotalMinutes / 60f;
		PlayerPrefs.SetFloat("lvlup_time_hours", float2);
		PlayerPrefs.Save();
		this.StartTimer();
	}

	private void OnDestroy()
	{
		this.SaveTimer();
	}

	private void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			this.SaveTimer();
		}
		else
		{
			// Resuming restarts the timer, so the paused time is not counted.
			this.StartTimer();
		}
	}
}
