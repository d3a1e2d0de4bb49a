/*
 * On Start it collects waypoint-tagged objects, then writes waypoints.xml with an empty head root,
 * overwriting any existing file, and loads that file into the document. NewNode and NewEdge add
 * node and edge elements to that document's root in memory.
 */
using UnityEngine;
using System.Xml;

public class Xml : MonoBehaviour {

	public GameObject[] waypoints;

	XmlDocument document;

	void Start ()
	{
		waypoints = GameObject.FindGameObjectsWithTag("waypoint");

		XmlTextWriter writer = new XmlTextWriter("waypoints.xml", System.Text.Encoding.UTF8);
		writer.WriteStartDocument();
		writer.WriteStartElement("head");
		writer.WriteEndElement();
		writer.Close();

		document = new XmlDocument();
		document.Load ("waypoints.xml");

		document.Save ("waypoints.xml");
				
	}
		/// <summary>
		/// Writes the id, x and y attributes, then one edge element for each of the first count
		/// links. count must not exceed the number of links on the object's Edges component.
		/// </summary>
		void NewNode (GameObject go, string name, int count)
		{
				XmlNode _go = document.CreateElement ("node");
				document.DocumentElement.AppendChild (_go);

				XmlAttribute attribute = document.CreateAttribute ("id");
				attribute.Value = name;
				_go.Attributes.Append (attribute);

				attribute = document.CreateAttribute ("x");
				// float.ToString uses the current culture, so the decimal separator follows the
				// device locale.
				attribute.Value = go.transform.position.x.ToString ();
				_go.Attributes.Append (attribute);
				
				attribute = document.CreateAttribute ("y");
				attribute.Value = go.transform.position.y.ToString ();
				_go.Attributes.Append (attribute);
				int count2 = 0;
				for (count2 = 0; count2 < count; count2++) {
						NewEdge (_go, go.GetComponent<Edges> ().edges [count2].name, count2);
				}
	
		}
		
		/// <summary>
		/// The edge id is stored as the element's text.
		/// </summary>
		void NewEdge (XmlNode element, string id, int count)
		{
				XmlNode _go = document.CreateElement ("edge");
				_go.InnerText = id;
				element.AppendChild (_go);
		}
}
