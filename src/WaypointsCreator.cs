/*
 * Provides an in-game editor for drawing a graph of waypoints over a chosen map prefab. OnGUI
 * picks the map, loads, saves and clears points through the NewWaypoint component, and edits the
 * flags and links of the selected point. Update handles camera panning and zoom and turns mouse
 * clicks into creating, selecting, linking, dragging and deleting points. All three methods share
 * the Waypoints list, SelectPoint, the count used for naming, and Name, the selected map's name
 * that is passed to load and save. Links are stored on both points' Edges components.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;

/*
 * Waypoints
 * 
 * Just helper script for editing/saving/loading waypoints.
 * Add this script to "Main Camera" object.
 * 
 * Step 1: select map from buttons
 * Step 2: create points, spam left mouse button to create new connected point
 * Step 3: try load points to see if save worked
 * 
 * Left mouse button - start creation point
 * Left mouse button + L_CTRL - create connection between points
 * Left mouse button hold - set selected point to mouse positon
 * Right mouse button on empty space - stop creation or selection
 * Right mouse button - remove clicked point
 */
public class WaypointsCreator : MonoBehaviour
{
	/// <summary>
	/// Prefab for a new point. Awake tags it "waypoint", and the raycasts use that tag to tell
	/// points from other colliders.
	/// </summary>
	public GameObject waypoint;
	public GameObject polygon;
	public GameObject[] Maps;
	/// <summary>
	/// The live point objects. Load replaces this list, and deletions and cleanup remove from it.
	/// </summary>
	List<GameObject> Waypoints;
	GameObject SelectPoint, Parent;
	Vector3 prevPos;
	/// <summary>
	/// Number used to name the next point. It is reset on map change and clear, and set to the
	/// loaded count after a load.
	/// </summary>
	int count;
	GameObject currentMap;
	Vector3 prev_pos;
	string Name;
	/// <summary>
	/// Component on the parent object that reads and writes point files by map name.
	/// </summary>
	NewWaypoint NewWaypoint;
	GameObject prev;


	void Awake()
	{
		Waypoints = new List<GameObject>();
		waypoint.tag = "waypoint";
		// Every created point is parented under this object.
		Parent = new GameObject("Waypoints");
		NewWaypoint = Parent.AddComponent<NewWaypoint>();
		NewWaypoint.Name = Name;
		Parent.transform.position = Vector3.zero;
	}

	void OnGUI()
	{
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));

		GUILayout.BeginHorizontal();
		GUILayout.Space(5);
		GUILayout.BeginVertical(string.Empty, "box");
		GUILayout.Space(5);

		foreach (GameObject item in Maps)
		{
			if (GUILayout.Button(item.name))
			{
				// Switching maps destroys the previous map instance and every existing point.
				if (currentMap != null) Destroy(currentMap);
				
				currentMap = Instantiate(Resources.Load("Levels/_prefabs/" + item.name, typeof(GameObject))) as GameObject;
				// The map sits at z = 10, while points are created at z = 0.
				currentMap.transform.position = new Vector3(0, 0, 10f);
				Name = item.name;

				if (Waypoints.Count > 0){
					foreach (GameObject wp in Waypoints){
						Destroy(wp);
					}
					Waypoints.Clear();
				}
				count = 0;
			}
		}


		GUILayout.Space(Screen.height * 0.03f);
		if (GUILayout.Button ("Load waypoints"))
		{
						if (Waypoints.Count > 0){
								foreach (GameObject wp in Waypoints){
										Destroy(wp);
								}
						}
						count = 0;
						Waypoints = NewWaypoint.LoadWaypoints(waypoint, Name);
						count = Waypoints.Count;

						// The loop runs over a copy so the list can be changed inside it. Points
						// with no links are dropped, and repeated links are thinned one at a time:
						// [A, A, A] becomes [A, A], then [A], then stays [A].
						foreach (GameObject wp in Waypoints.ToList()) {
							Edges edge = wp.GetComponent<Edges>();
							if (edge.edges.Count == 0) {
								Waypoints.Remove(wp);
								Destroy(wp);
							} else {
								foreach (GameObject element in edge.edges.ToList()) {
									GameObject ed = element;
									if (edge.edges.Count(e => e == ed) > 1)
										edge.edges.Remove(ed);
								}
							}
						}
		}
		if (GUILayout.Button("Save waypoints to XML")){
			// The same cleanup runs before saving, so unlinked points are never written.
			foreach (GameObject wp in Waypoints.ToList()) {
				Edges edge = wp.GetComponent<Edges>();
				if (edge.edges.Count == 0) {
					Waypoints.Remove(wp);
					Destroy(wp);
				} else {
					foreach (GameObject element in edge.edges.ToList()) {
						GameObject ed = element;
						if (edge.edges.Count(e => e == ed) > 1)
							edge.edges.Remove(ed);
					}
				}
			}
						NewWaypoint.SaveWaypoints(Waypoints, Name);
		}
		if (GUILayout.Button("Clear all"))
		{
						if (Waypoints.Count > 0){
								foreach (GameObject wp in Waypoints){
										Destroy(wp);
								}
								Waypoints.Clear();
						}
						count = 0;
		}

		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();

		if (SelectPoint != null)
		{
			Edges point = SelectPoint.GetComponent<Edges>();
			GUILayout.BeginVertical(string.Empty, "box", GUILayout.Width(Screen.width * 0.15f));
			GUILayout.Space(5);
			GUILayout.Label("Select: " + SelectPoint.name);

			point.isReaspawn = GUILayout.Toggle(point.isReaspawn, "Respawn Point");
			point.isGround = GUILayout.Toggle(point.isGround, "Ground Point");
			point.isPOI = GUILayout.Toggle(point.isPOI , "Point of Interest");

						// Clicked links are gathered and removed after the loop so the list is not
						// changed while it is being enumerated. Removal only touches the selected
						// point's list.
						List<GameObject> toRemove = new List<GameObject>();
			if (point.edges.Count > 0)
			{

				foreach (GameObject item in point.edges)
				{
					if (item != null)
					{
						if (GUILayout.Button("waypoint " + item.name))
						{
							toRemove.Add(item);
						}

						Vector3 position = Camera.main.WorldToScreenPoint(item.transform.position);
						// The y value is flipped because GUI coordinates start at the top left,
						// while screen points start at the bottom left.
						Rect pName = new Rect(position.x, Screen.height - position.y, 30, 25);
						GUI.Box(pName, item.name);
					}
				}
						}
						foreach (var element in toRemove)
								point.edges.Remove(element);

			GUILayout.EndVertical();
		}
		GUILayout.Space(5);
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}

	void Update()
	{
		// All input is ignored while the mouse is over the left or right 20% of the screen.
		if (Input.mousePosition.x < Screen.width * 0.2f|| Input.mousePosition.x > Screen.width * 0.8f) return;

		Vector3 pos = new Vector3(transform.position.x, transform.position.y, transform.position.z);

		// Panning moves at 15 units per second. R and F below zoom the orthographic size at 10 per
		// second, clamped to 1 to 30.
		if (Input.GetKey(KeyCode.A) || Input.GetKey (KeyCode.LeftArrow))
			pos.x -= Time.deltaTime * 15;

		if (Input.GetKey(KeyCode.D) || Input.GetKey (KeyCode.RightArrow))
			pos.x += Time.deltaTime * 15;

		if (Input.GetKey(KeyCode.W) || Input.GetKey (KeyCode.UpArrow))
			pos.y += Time.deltaTime * 15;

		if (Input.GetKey(KeyCode.S) || Input.GetKey (KeyCode.DownArrow))
			pos.y -= Time.deltaTime * 15;

		if (Input.GetKey(KeyCode.R))
		{
			Camera.main.orthographicSize -= Time.deltaTime * 10;
			Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize, 1, 30);
		}

		if (Input.GetKey(KeyCode.F))
		{
			Camera.main.orthographicSize += Time.deltaTime * 10;
			Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize, 1, 30);
		}

		transform.position = pos;

		if (Input.GetMouseButtonDown(0))
		{
			// Clicks in the top-right area, where the selection panel is drawn, are ignored while
			// a point is selected.
			if(SelectPoint != null && Input.mousePosition.x > Screen.width - Screen.width * 0.15f && Input.mousePosition.y > Screen.height - Screen.height * 0.2f) return;

			RaycastHit hit;
			// A hit on a point selects it, or, with LeftControl held, links it both ways to the
			// current selection. A miss creates a new point, and a hit on anything else does
			// nothing.
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition).origin, Camera.main.ScreenPointToRay(Input.mousePosition).direction, out hit, 20))
			{
				if (hit.transform.tag == "waypoint")
				{
					if (Input.GetKey(KeyCode.LeftControl)){
						if (SelectPoint != null){
							SelectPoint.transform.gameObject.GetComponent<Edges>().edges.Add(hit.transform.gameObject);
							hit.transform.gameObject.GetComponent<Edges>().edges.Add(SelectPoint);
						}
					}
					else SelectPoint = hit.transform.gameObject;
				}
			} else
			{
				Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				// Every point is flattened onto the z = 0 plane.
				position.z = 0;

				GameObject go = Instantiate(waypoint, position, waypoint.transform.rotation) as GameObject;
				go.AddComponent<Edges>();
				// The larger collider radius makes a point easier to click.
				go.GetComponent<SphereCollider>().radius = 2.0f;
				go.name = count.ToString();
				go.transform.parent = Parent.transform;
				count ++;
				Waypoints.Add(go);

				// A new point is linked to the current selection and becomes the selection, so
				// repeated clicks draw a connected path. With no selection, the new point stays
				// unlinked and unselected.
				if (SelectPoint != null){
					SelectPoint.GetComponent<Edges>().edges.Add(go);
					go.GetComponent<Edges>().edges.Add(SelectPoint);
					SelectPoint = go;
				}
			}
		}
		if (Input.GetMouseButton(0) && SelectPoint != null)
		{
			// The lerp factor is deltaTime * 20, so at 60 fps the point moves about a third of the
			// remaining distance each frame.
			Vector3 pointPosition = Vector3.Lerp(SelectPoint.transform.position, Camera.main.ScreenToWorldPoint(Input.mousePosition), Time.deltaTime * 20);
			pointPosition.z = 0;
			SelectPoint.transform.position = pointPosition;
		}

		// Right-clicking a point removes it from every link list before destroying it, and
		// right-clicking empty space clears the selection.
		if (Input.GetMouseButtonDown(1)){
			RaycastHit hit;
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition).origin, Camera.main.ScreenPointToRay(Input.mousePosition).direction, out hit, 20))
			{
				if (hit.transform.tag == "waypoint")
				{
					foreach (GameObject item in Waypoints)
					{
						if (item != null) item.GetComponent<Edges>().edges.RemoveAll(e => e == hit.transform.gameObject);
					}
					Waypoints.Remove(hit.transform.gameObject);
					Destroy(hit.transform.gameObject);
				}
			} else
			{
				SelectPoint = null;
			}
		}
	}

	void OnDrawGizmos()
	{
		if (SelectPoint != null)
		{
			// A respawn point is drawn cyan and other points green, with magenta lines to each
			// linked point.
			Gizmos.color = SelectPoint.GetComponent<Edges>().isReaspawn ? Color.cyan : Color.green;
			Gizmos.DrawSphere(SelectPoint.transform.position, 0.2f);
			Gizmos.color = Color.magenta;
			foreach(GameObject item in SelectPoint.GetComponent<Edges>().edges)
			{
								if(item != null)
				Gizmos.DrawLine(SelectPoint.transform.position, item.transform.position);
			}
		}
	}
}
