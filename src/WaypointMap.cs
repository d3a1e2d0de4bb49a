/*
 * Loads a directed waypoint graph for a named map from an XML text resource. LoadWayPoints first
 * creates a Node from each child of the root element. A second pass then links each node to the
 * nodes whose ids appear in its children's text. WayPoints stays null if the resource is missing.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UniLinq;
using System.Globalization;

public class Node
{
    public Node(int id, float x, float y, bool is_respawn_point)
    {
        this.Edges = new List<Node>();
        this.Id = id;
        this.Position = new Vector2(x, y);
        this.IsRespawnPoint = is_respawn_point;
    }

    public int Id { get; private set; }

    public Vector2 Position { get; private set; }

    public bool IsRespawnPoint { get; private set; }

    public List<Node> Edges { get; private set; }

    public bool isGround { get; set; }
    public bool isPoi { get; set; }
}

public class WaypointMap
{
    public WaypointMap(string name, int id)
    {
        this.Key = name;
        this.Id = id;
    }

    public string Key { get; private set; }
    public int Id { get; private set; }
    public List<Node> WayPoints { get; private set; }

    private string path;

    public void LoadWayPoints()
    {
        XmlDocument doc = new XmlDocument();
        // With no resolver, external references in the XML are not fetched.
        doc.XmlResolver = null;
		
        TextAsset ta = Resources.Load<TextAsset>("Waypoints/" + Key as string);
        if (ta == null)
        {
            return;
        }
		doc.LoadXml (ta.text);

        WayPoints = new List<Node>();

        foreach (XmlNode node in doc["root"])
        {
            // The id, x, y and respawn attributes are required, and coordinates are parsed with
            // the invariant culture. The ground and poi attributes are optional and default to
            // false.
            var nd = new Node(int.Parse(node.Attributes["id"].Value),
								float.Parse(node.Attributes["x"].Value, CultureInfo.InvariantCulture),
								float.Parse(node.Attributes["y"].Value, CultureInfo.InvariantCulture),
               bool.Parse(node.Attributes["respawn"].Value));

            if (node.Attributes["ground"] != null)
            {
                nd.isGround = bool.Parse(node.Attributes["ground"].Value);
            }
            if (node.Attributes["poi"] != null)
            {
                nd.isPoi = bool.Parse(node.Attributes["poi"].Value);
            }

            WayPoints.Add(nd);
        }

        // Linking needs a second pass because an edge may name a node defined later in the file.
        // An edge id with no matching node adds null to the list.
        foreach (XmlNode node in doc["root"])
        {
            Node nd = WayPoints.FirstOrDefault(n => n.Id == int.Parse(node.Attributes["id"].Value));

            foreach (XmlNode edge in node.ChildNodes)
            {
                int edgeId = int.Parse(edge.InnerText);
                Node nde = WayPoints.FirstOrDefault(n => n.Id == edgeId);
                nd.Edges.Add(nde);
            }
        }
    }
}
