/*
 * Runs actions after a delay on a persistent object created on first access to Instance. Update
 * starts at most one queued coroutine per frame, so each delay counts from when its coroutine
 * starts, not from AddWork.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class Worker : MonoBehaviour
{
	private Queue<IEnumerator> works;

	private static Worker inst;

	public static Worker Instance
	{
		get
		{
			if (Worker.inst == null)
			{
				GameObject gameObject = new GameObject("worker");
				UnityEngine.Object.DontDestroyOnLoad(gameObject);
				Worker.inst = gameObject.AddComponent<Worker>();
				Worker.inst.works = new Queue<IEnumerator>();
			}
			return Worker.inst;
		}
	}

	public void AddWork(float delay, Action action)
	{
		this.works.Enqueue(Worker.DelayedAction(delay, action));
	}

	private void Update()
	{
		if (this.works.Count > 0)
		{
			base.StartCoroutine(this.works.Dequeue());
		}
	}

	private static IEnumerator DelayedAction(float delay, Action action)
	{
		yield return new WaitForSeconds(delay);
		action();
		yield break;
	}
}
