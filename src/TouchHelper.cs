/*
 * Turns Unity touch input into a single-drag model with per-finger records. Each frame, Update
 * sends touch phases to down, drag and up handlers, which raise public events and track the drag's
 * start, latest position and path length. The per-frame movement and a short history of it produce
 * an inertia vector on release, which fades out over one second. Positions are stored in screen
 * space with y up and converted to GUI space with y down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TouchHelper : MonoBehaviour
{
	/// <summary>
	/// The latest position, start, frame reference and path length are shared by all fingers, so
	/// they describe whichever touch reported last.
	/// </summary>
	private Vector2 prewDrag;
	private Vector2 startPos;
	private Vector2 inertia;
	public Vector2 scroll;
	private Vector2 scrollPos;
	private float dragLen;
	private static TouchHelper instance;
	
	public class TouchInfo
	{
		public Vector2 StartPos { get; set; }
		public Vector2 CurrentPos { get; set; }
		public Vector2 Direction { get { return CurrentPos - StartPos; } }
	}
	
	public event Action<Vector2,int> OnDragEvent;
	public event Action<Vector2,int> OnTouchDownEvent;
	public event Action<Vector2,int> OnTouchUpEvent;
	
	public static TouchHelper Instance
	{
		get
		{
			return instance;
		}
	}
	
	public Vector2 InputPosition
	{
		get
		{
			return prewDrag;
		}
	}
	public bool IsSliding 
	{
		// A touch counts as sliding once its path exceeds 1% of screen height, e.g. 7.2 pixels on
		// a 720-pixel screen.
		get { return dragLen > Screen.height * 0.01f; }
	}
	
	public Vector2 CurrentPos
	{
		get { return MouseToGUIPosition(prewDrag); }
	}
	
	public Vector2 StartPos
	{
		get { return MouseToGUIPosition(startPos); }
	}
	
	public float DragLen
	{
		get 
		{
			return dragLen;
		}
	}
	
	public Vector2 Inertia
	{
		get
		{
			Vector2 temp;
			{
				// Inertia fades linearly: full at release, half after 0.5 seconds, and zero after
				// 1 second.
				float v = 1 - Mathf.Clamp01(Time.time - onUpTime);
				temp = inertia * v;
			}
			return temp;
		}
	}
	
	public TouchInfo GetTouchInfo(int id)
	{
		if (touchInfos.ContainsKey(id))
		{
			return touchInfos[id];
		}
		else
		{
			return null;
		}
	}
	
	void Awake()
	{
		instance = this;
		touches = new Dictionary<int, Touch>();
	}
	
	Dictionary<int, TouchInfo> touchInfos = new Dictionary<int, TouchInfo>();
	
	int button_down = -1;
	
	List<Vector2> inertias = new List<Vector2>();
	Dictionary<int, Touch> touches;
	
	private void Update()
	{
		foreach (Touch touch in Input.touches)
		{
			if (touch.phase == TouchPhase.Began)
		    {
				OnTouchDown(touch.position, touch.fingerId);
			}
			if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
			{
				OnDrag(touch.position, touch.fingerId);
			}
			if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
			{
				OnTouchUp(touch.position, touch.fingerId);
			}
		}
		// scroll is the movement since the previous frame, and zero when nothing moved.
		scroll = prewDrag - scrollPos;
		scrollPos = prewDrag;

		if (IsSliding)
		{
			inertias.Add(scroll * Time.deltaTime);
		}
		else
		{
			inertias.Add(Vector2.zero);
		}
		
		// The history keeps about 0.2 seconds of frames, i.e. 12 entries at 60 fps. At most one
		// entry is dropped per frame.
		int count = (int) (1f / Time.deltaTime * 0.2f);
		if (inertias.Count > count)
			inertias.RemoveAt(0);
	}
	
	private float onUpTime;
	
	private void OnTouchUp(Vector2 pos, int id)
	{
		inertia = Vector2.zero;
		foreach (var item in inertias)
		{
			// Inertia is the sum of the recent per-frame samples.
			inertia += item;
		}
		onUpTime = Time.time;
		prewDrag = pos;
		// dragLen is cleared only after a short delay, so IsSliding and DragLen still report the
		// finished drag until then.
		StartCoroutine(DelayAction(Time.deltaTime, () =>
			{
				dragLen = 0;
			}));

		if (OnTouchUpEvent != null)
		{
			OnTouchUpEvent(pos, id);
		}
	}
	
	private void OnTouchDown(Vector2 pos, int id)
	{
		// A new touch discards the previous inertia and history, and restarts path length and the
		// per-frame delta from this point.
		inertias.Clear();
		inertia = Vector2.zero;
		dragLen = 0;
		startPos = pos;
		prewDrag = pos;
		scrollPos = prewDrag;
		if (OnTouchDownEvent != null)
		{
			OnTouchDownEvent(pos, id);
		}
		
		if (!touchInfos.ContainsKey(id))
		{
			touchInfos.Add(id, new TouchInfo());
		}
		// Per-finger records are reused across touches and hold GUI coordinates.
		touchInfos[id].StartPos = MouseToGUIPosition(pos);
		touchInfos[id].CurrentPos = MouseToGUIPosition(pos);
	}
	
	private void OnDrag(Vector2 pos, int id)
	{
		onUpTime = Time.time;
		dragLen += Vector2.Distance(pos, prewDrag);
		prewDrag = pos;
		if (OnDragEvent != null)
		{
			OnDragEvent(pos, id);
		}
		
		touchInfos[id].CurrentPos = MouseToGUIPosition(pos);
	}
	
	private int GetTouchByFinger(Touch[] array, int fingerId)
	{
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i].fingerId == fingerId)
			{
				return i;
			}
		}
		return -1;
	}
	
	private IEnumerator DelayAction(float delay, Action action)
	{
		yield return new WaitForSeconds(delay);
		action ();
	}
	
	public static Vector2 MouseToGUIPosition(Vector2 pos)
	{
		// Flips y: on a 720-pixel-tall screen, a touch at y=100 becomes GUI y=620.
		return new Vector2(pos.x, Screen.height - pos.y);
	}
}
