/*
 * Spawns collectible objects at ground waypoints on a shared schedule and removes them when any
 * alive player touches one. Each frame of a started match, SpawnCheck derives a step from the
 * room's elapsed time. When that step drops, it seeds a random generator with the room hash plus
 * the step, so clients sharing the hash pick the same waypoint. RaycastAll handles pickups and
 * reports a mission event only for the local player, and ArrowsUpdate aims arrows from the avatar
 * toward remaining objects that are off screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CollectManager : MonoBehaviour
{
    private class Point
    {
        public CollectObject Object { get; set; }
        public GameObject Arrow { get; set; }
    }

    private WaypointMap pointMap;
    private int roomHash;
    private List<Point> points;

    private AudioClip takeClip;
    private AudioClip spawnClip;
    private int prewStep = int.MaxValue;

    void Awake()
    {
        takeClip = Resources.Load("Sounds/mission/pickup") as AudioClip;
        spawnClip = Resources.Load("Sounds/mission/spawn") as AudioClip;

        // The step in progress at load is recorded, so no object spawns for it.
        prewStep = (int)(Client.Instance.CurrentRoom.ElapsedTime / Constants.CollectInterval);
        points = new List<Point>();
        // The waypoint map is the one whose Id equals the room's "C2" property, and SpawnCheck
        // relies on it being found.
        pointMap = NpcManager.Instance.WaypointMaps.FirstOrDefault(m => m.Id == Client.Instance.CurrentRoom.GetCustomProperty<int>("C2"));
        roomHash = Client.Instance.CurrentRoom.GetCustomProperty<int>("Hash");
    }

    public void AddNewPoint(Vector2 position)
    {
        var point = new Point();

        GameObject o = Instantiate(Resources.Load("missions/collect/point_prefab")) as GameObject;
        point.Object = o.GetComponent<CollectObject>();
        point.Arrow = Instantiate(Resources.Load("PlaneButtons/arrow_prefab")) as GameObject;
        point.Object.transform.parent = transform;
        point.Arrow.transform.parent = transform;

        point.Object.transform.position = new Vector3(position.x, position.y, 0);

        // The spawn sound plays on the new object itself.
        EffectManager.PlaySoundNormal(point.Object.gameObject, spawnClip, 1);

        points.Add(point);
    }

    void Start()
    {
    }

    void Update()
    {
        if(Client.Instance.LocalPlayer.AttachedAvatar == null)
            return;

        if(Client.Instance.CurrentRoom == null)
            return;

        if(Client.Instance.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started)
            return;

        SpawnCheck();
        RaycastAll();
        ArrowsUpdate();
    }

    private void RaycastAll()
    {
        // Iterating over a copy allows points to be removed inside the loop, and the return after
        // a pickup limits collection to one per frame.
        foreach (Point point in points.ToArray())
        {
            foreach (var player in Client.Instance.Players)
            {
                if(!player.Alive)
                    continue;

                if (Vector2.Distance(player.Position, point.Object.transform.position) < 0.5f)
                {
                    if(player.IsLocal)
                        MissionManager.Instance.MissionEvent(MissionEnum.Collect);
                    points.Remove(point);
                    Destroy(point.Arrow);
                    // The arrow is destroyed at once, but the object lingers 3 seconds so the
                    // shrink and take effect from Collect can play.
                    Destroy(point.Object.gameObject, 3);
                    point.Object.Collect();

                    EffectManager.PlaySoundNormal(point.Object.gameObject, takeClip, 1);
                    return;
                }
            }
        }
    }

    private void SpawnCheck()
    {
        int step = (int)(Client.Instance.CurrentRoom.ElapsedTime / Constants.CollectInterval);
        // A spawn happens only when the integer step falls below the last recorded one. For
        // example, with an interval of 10, elapsed time moving from 40 to 39.9 turns step 4 into
        // 3.
        if (step < prewStep)
        {
            prewStep = step;
            // With hash 500 and step 3 the seed is 503, and the same seed yields the same waypoint
            // choice.
            System.Random rand = new System.Random(roomHash + step);
            // At least one ground waypoint is required, because with none rand.Next(0) gives 0 and
            // indexing the empty list throws.
            var waypoints = pointMap.WayPoints.Where(o => o.isGround).ToList();
            Node pos = waypoints[rand.Next(waypoints.Count)];
 
            AddNewPoint(pos.Position);
        }
    }

    private void ArrowsUpdate()
    {
        // Arrow placement matches the capture mode: 10% of screen height in size, offset clamped
        // to 30%, and hidden while the object is on screen.
        float size = Screen.height * 0.1f;
        foreach (Point point in points)
        {
            Vector2 possition = Camera.main.WorldToScreenPoint(point.Object.transform.position);
            Vector2 plane = Camera.main.WorldToScreenPoint(Client.Instance.LocalPlayer.AttachedAvatar.transform.position + Vector3.up);
            Vector2 direction = Vector2.ClampMagnitude(possition - plane, Screen.height * 0.3f);

            Vector2 pos = plane + direction;

            bool visible = GUIPlus.ScreenRect.Contains(possition);
            Helper.UpdateEnabled(point.Arrow.renderer, !visible);

            Rect rect = new Rect(pos.x, pos.y, size, size);
            Helper.ScreenToWorld(point.Arrow.transform, rect, -0.99f);
            point.Arrow.transform.up = direction.normalized;
        }
    }
}
