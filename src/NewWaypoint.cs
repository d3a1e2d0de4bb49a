/*
 * Saves a graph of waypoint GameObjects to an XML file under Assets/Resources/Waypoints and
 * rebuilds it from that file. Saving renumbers the waypoints, writes an empty root element,
 * reloads it, and appends one node element per waypoint. Each node holds its position and flags,
 * plus one edge child for each neighbour's name. Loading reverses this in two passes: it first
 * instantiates every node from the prefab under this object, then links edges by name, since an
 * edge may point to a node that appears later in the file. The document field is shared with
 * NewNode and NewEdge, so they only work after SaveWaypoints has set it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System;
using System.Text;
using System.Linq;
using System.Globalization;

public class NewWaypoint : MonoBehaviour {

	// файл для сохранения или загрузки данных
	[HideInInspector] public string Name; 
	XmlDocument document;	

    public void SaveWaypoints(List<GameObject> waypoints, string name)
    {
        Name = name;
        // The first three characters of name are dropped to form the file name, e.g. "abcMap"
        // gives "Map.xml"; a name shorter than three characters makes Remove throw.
        string filepath = "Assets/Resources/Waypoints/" + Name.Remove(0, 3) + ".xml";
        XmlTextWriter xml_writer = new XmlTextWriter(filepath, Encoding.UTF8);
        xml_writer.WriteStartDocument();
        xml_writer.WriteStartElement("root");
        xml_writer.WriteEndElement();
        xml_writer.Close();

        document = new XmlDocument();
        document.Load(filepath);

        // Renaming happens before any node is written, so the edge names that NewNode reads from
        // neighbours already match the new ids. Nulls are skipped, so [A, null, B] gets ids "0"
        // and "1".
        int i=0;
        foreach (GameObject go in waypoints)
        {
            if (go == null) continue;
            go.name = i.ToString();
            i++;
        }
        
        foreach (GameObject go in waypoints)
        {
            if (go != null)
            {
                Edges waypoint = go.GetComponent<Edges>();
                // edges.Count bounds the loop in NewNode that reads edges by index.
                NewNode(go, go.name, waypoint.edges.Count, waypoint.isReaspawn, waypoint.isGround, waypoint.isPOI);
            }
        }
        document.Save(filepath);
    }

    public List<GameObject> LoadWaypoints(GameObject prefab, string name)
    {
        Name = name;
        List<GameObject> waypoints = new List<GameObject>();
        XmlDocument xmlDoc = new XmlDocument(); // Создаём xml-документ
        xmlDoc.Load("Assets/Resources/Waypoints/"+ Name.Remove(0, 3) + ".xml"); // Загружаем xml-документ
        foreach (XmlNode xnode in xmlDoc["root"])
        {
            // Only x and y are stored, so z is always 0. The invariant culture matches the format
            // used when saving.
            Vector3 vec = new Vector3(float.Parse(xnode.Attributes["x"].Value, CultureInfo.InvariantCulture), float.Parse(xnode.Attributes["y"].Value, CultureInfo.InvariantCulture), 0);
            GameObject waypoint = Instantiate(prefab, vec, prefab.transform.rotation) as GameObject;
            waypoint.AddComponent<Edges>();
            waypoint.GetComponent<SphereCollider>().radius = 2f;
            waypoint.transform.parent = gameObject.transform;
            waypoint.name = xnode.Attributes["id"].Value;
            // The respawn attribute must be present, while ground and poi are optional. A missing
            // ground keeps whatever value the fresh Edges component has.
            waypoint.GetComponent<Edges>().isReaspawn = bool.Parse(xnode.Attributes["respawn"].Value);
            if (xnode.Attributes["ground"] != null)
            {
                waypoint.GetComponent<Edges>().isGround = bool.Parse(xnode.Attributes["ground"].Value);
            }
            if (xnode.Attributes["poi"] != null)
            {
                waypoint.GetComponent<Edges>().isPOI = bool.Parse(xnode.Attributes["poi"].Value);
            }
            else
            {
                waypoint.GetComponent<Edges>().isPOI = false;
            }
            waypoints.Add(waypoint);
        }
        foreach (XmlNode xnode in xmlDoc["root"])
        {
            // The second pass runs after every node exists. A name that is not found yields null,
            // and that null is added to edges as it is. With duplicate ids, the first match wins.
            GameObject current = (from n in waypoints where n.name == xnode.Attributes["id"].Value select n).FirstOrDefault();
            foreach (XmlNode node in xnode.ChildNodes)
            {
                current.GetComponent<Edges>().edges.Add((from w in waypoints where w.name == node.InnerText select w).FirstOrDefault());
            }

        }
        return waypoints;
    }

    void NewNode(GameObject go, string name, int count, bool is_respw, bool is_ground, bool is_poi)
    {
		// пусть будет Node
		XmlNode node = document.CreateElement("node");
		// добавим ему потомка в корень
		document.DocumentElement.AppendChild(node);
		// создаём атрибут для элемента node
		XmlAttribute xml_node_atribute_id = document.CreateAttribute("id");
		// присвоим атрибуту id значение
		xml_node_atribute_id.Value = name;
		// добавляем атрибут к узлу
		node.Attributes.Append(xml_node_atribute_id);
		XmlAttribute node_attribute = document.CreateAttribute("x");
		node_attribute.Value = go.transform.position.x.ToString(CultureInfo.InvariantCulture);
		node.Attributes.Append(node_attribute);
		XmlAttribute node_attribute1 = document.CreateAttribute("y");
		node_attribute1.Value = go.transform.position.y.ToString(CultureInfo.InvariantCulture);
		node.Attributes.Append(node_attribute1);
		XmlAttribute node_attribute2 = document.CreateAttribute("respawn");
		// bool.ToString writes "True" or "False", which bool.Parse in LoadWaypoints reads back.
		node_attribute2.Value = is_respw.ToString();
		node.Attributes.Append(node_attribute2);
		XmlAttribute node_attribute3 = document.CreateAttribute("ground");
		node_attribute3.Value = is_ground.ToString();
		node.Attributes.Append(node_attribute3);
		XmlAttribute node_attribute4 = document.CreateAttribute("poi");
		node_attribute4.Value = is_poi.ToString();
		node.Attributes.Append(node_attribute4);
		for (int i = 0; i < count; i++)
        {
            // добавляем ребёнка с именем и значением
            NewEdge(node, go.GetComponent<Edges>().edges[i].name, i);
        }
    }

    /// <summary>
    /// Appends an edge element whose text is the neighbour's id, the same value the load pass
    /// matches against node names.
    /// </summary>
    void NewEdge(XmlNode element, string id, int count)
    {
        // Название вершины под таким именем будет вершина хранится в документе
        XmlNode childnode = document.CreateElement("edge");

        // Значение хранимое в вершине

        childnode.InnerText = id;
        element.AppendChild(childnode);
    }
}
