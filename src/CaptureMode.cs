/*
 * Keeps team scores and three capture points for a capture mode. Init reads the map chosen by the
 * room and builds the points from its first three distinct POI waypoints. On the master client,
 * Service broadcasts each tick the scores as "ally;foe" under key 1 and the point sides as a
 * semicolon list under key 2. UpdateSettings turns that data, which is written from the master's
 * team's point of view, into this client's view by swapping sides when the local team differs.
 */
using System.Collections.Generic;
using System.Text;
using UniLinq;

public class CaptureMode : IMode
{
    public float FoesCounter { get; set; }

    public float AllyCounter { get; set; }

    public List<Point> Points { get; set; }

    public bool IsPlayerTeamWin
    {
        get
        {
            // A tie does not count as a win.
            return this.AllyCounter > this.FoesCounter;
        }
    }

    private WaypointMap map;
    public void Init()
    {
        this.FoesCounter = this.AllyCounter = 0;
        // The map is chosen by the room property "C2", with 0 as the default. Building three
        // points needs at least three distinct POI waypoints.
        this.map = NpcManager.Instance.WaypointMaps.FirstOrDefault(m => m.Id == Client.Instance.CurrentRoom.GetCustomProperty("C2", 0));
        var nodes = this.map.WayPoints.Where(o => o.isPoi).ToList();
        this.Points = new List<Point>();
        this.Points.Add(new Point(nodes.FirstOrDefault()));
        this.Points.Add(new Point(nodes.FirstOrDefault(n => n.Id != this.Points[0].IdNode)));
        this.Points.Add(new Point(nodes.FirstOrDefault(n => n.Id != this.Points[0].IdNode && n.Id != this.Points[1].IdNode)));
    }

    public void Service()
    {
        if (Client.Instance.LocalPlayer.IsMasterClient)
        {
            this.SyncSettings();
        }
    }

    public void SyncSettings()
    {
        StringBuilder sidesData = new StringBuilder();
        // Sides are written as their enum numbers (None 0, Ally 1, Foe 2). For example, Ally,
        // None, Foe gives "1;0;2;", and the trailing separator is removed to give "1;0;2".
        this.Points.ForEach((Point p) => sidesData.AppendFormat("{0};", (int)p.Side));
        // Counters are cut down to whole numbers, so 12.7 is sent as 12.
        string teamsData = string.Format("{0};{1}", (int)this.AllyCounter, (int)this.FoesCounter);
        var pointsData = sidesData.ToString().Remove(sidesData.Length - 1);
        ExitGames.Client.Photon.Hashtable data = new ExitGames.Client.Photon.Hashtable();
        data[(byte)1] = teamsData;
        data[(byte)2] = pointsData;
        PhotonProxy.Instance.SyncNPC(data);
    }

    public void UpdateSettings(ExitGames.Client.Photon.Hashtable props)
    {
        var teamData = (string)props[(byte)1];
        var pointsData = (string)props[(byte)2];

        // The received data is relative to the master client's team, so that team is used as the
        // reference.
        BasePlayer.TeamEnum leaderTeam = Client.Instance.GamePlayers.FirstOrDefault(p => p.IsMasterClient).PlayerTeam;

        var tmp = teamData.Split(";".ToArray());
        float score1 = (int)float.Parse(tmp[0]);
        float score2 = (int)float.Parse(tmp[1]);
        // For example, "30;15" read by a player on the other team gives AllyCounter 15 and
        // FoesCounter 30.
        if (Client.Instance.LocalPlayer.PlayerTeam == leaderTeam)
        {
            this.AllyCounter = score1;
            this.FoesCounter = score2;
        }
        else
        {
            this.AllyCounter = score2;
            this.FoesCounter = score1;
        }
        tmp = pointsData.Split(";".ToArray());
        // Entries are read in the same order the points were written. None stays None, and Ally
        // and Foe are swapped for clients not on the master's team.
        for (int i = 0; i < this.Points.Count; i++)
        {
            SideEnum side = (SideEnum)int.Parse(tmp[i]);
            SideEnum point = SideEnum.None;
            switch (side)
            {
                case SideEnum.Ally:
                    point = Client.Instance.LocalPlayer.PlayerTeam == leaderTeam ? SideEnum.Ally : SideEnum.Foe;
                    break;
                case SideEnum.Foe:
                    point = Client.Instance.LocalPlayer.PlayerTeam != leaderTeam ? SideEnum.Ally : SideEnum.Foe;
                    break;
            }
            // SetSide runs only on a change, so the capture sound plays once per change. SetSide
            // acts only on Ally or Foe.
            if (this.Points[i].Side != point)
            {
                this.Points[i].SetSide(point);
            }
        }
    }

    public enum SideEnum
    {
        None,
        Ally,
        Foe
    }

    public class Point
    {
        public SideEnum Side { get; private set; }

        public float Progress { get; set; }

        public int IdNode { get; private set; }

        public CaptureFlag Flag { get; set; }

        public UnityEngine.GameObject Arrow { get; set; }

        public UnityEngine.Vector3 Position { get; private set; }

        /// <summary>
        /// The sound clip is shared by all points and loaded by the first point that is built.
        /// </summary>
        public static UnityEngine.AudioClip soundEffect;

        public Point(Node node)
        {
            this.IdNode = node.Id;
            this.Position = node.Position;

            if (soundEffect == null)
            {
                soundEffect = UnityEngine.Resources.Load("Sounds/mission/capture_flag") as UnityEngine.AudioClip;
            }
        }

        public void SetSide(SideEnum side)
        {
            // Flag must be assigned before this runs. Each side resets Progress, shows only its
            // own mark, tints the flag cloth and plays the capture sound.
            if (side == SideEnum.Foe)
            {
                this.Side = SideEnum.Foe;
                this.Progress = 0;
                this.Flag.markRed.SetActive(true);
                this.Flag.markBlue.SetActive(false);
                this.Flag.markGray.SetActive(false);
                this.Flag.dress.material.SetColor("_color_team", UnityEngine.Color.red);
                EffectManager.PlaySound(this.Flag.gameObject, soundEffect, 1f);
            }
            if (side == SideEnum.Ally)
            {
                this.Side = SideEnum.Ally;
                this.Progress = 0;
                this.Flag.markBlue.SetActive(true);
                this.Flag.markRed.SetActive(false);
                this.Flag.markGray.SetActive(false);
                this.Flag.dress.material.SetColor("_color_team", new UnityEngine.Color(0, 0.33f, 1, 0));
                EffectManager.PlaySound(this.Flag.gameObject, soundEffect, 1f);
            }
        }
    }
}
