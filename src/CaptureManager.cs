/*
 * Runs the capture-point game mode on each client. Awake builds a CaptureMode, hands it to
 * NpcManager, and spawns a score panel on the camera plus a flag and an arrow for every point.
 * Each frame of a started match with a local avatar, CaptureUpdate moves each point's progress
 * according to which teams stand on it, and the master client changes ownership when progress is
 * full. Owned points add time to the ally or foe counters, which PanelUpdate displays, while
 * ArrowsUpdate aims arrows from the avatar toward flags outside the screen. "Ally" and "foe" are
 * judged against the local player's team.
 */
using System;
using System.Linq;
using UnityEngine;

public class CaptureManager : MonoBehaviour
{
    private WaypointMap map;
    private CaptureInfoPanel panel;

    #region Propertys
    private CaptureMode captureMode;
    public static CaptureManager Instance { get; set; }
    #endregion

    void Awake()
    {
        // The instance is exposed statically, and OnDestroy clears it again so the static
        // reference does not outlive this object.
        Instance = this;
        // The mode is created and initialised before NpcManager receives it and before its Points
        // are walked below.
        captureMode = new CaptureMode();
        captureMode.Init();
        NpcManager.Instance.NpcMode = captureMode;

        GameObject o = Instantiate(Resources.Load("missions/capture/plane_prefab")) as GameObject;
        panel = o.GetComponent<CaptureInfoPanel>();
        o.transform.parent = Camera.main.transform;
        o.transform.position = Vector3.up * 100;

        foreach (CaptureMode.Point point in captureMode.Points)
        {
            InitPoint(point);
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Instantiates the flag under this manager and stores it and a new arrow on the point. It then
    /// resets the visuals to neutral: both team marks are hidden, and the progress shader is set to
    /// zero with a fully transparent color.
    /// </summary>
    public void InitPoint(CaptureMode.Point point)
    {
        GameObject o = Instantiate(Resources.Load("missions/capture/point_prefab")) as GameObject;
        o.transform.parent = transform;
        o.transform.position = point.Position;
        point.Flag = o.GetComponent<CaptureFlag>();

        point.Arrow = Instantiate(Resources.Load("PlaneButtons/arrow_prefab")) as GameObject;
        point.Arrow.transform.parent = transform;
        point.Arrow.renderer.material.color = Color.white;

        point.Flag.markRed.SetActive(false);
        point.Flag.markBlue.SetActive(false);

        point.Flag.progress.material.SetColor("_team_color", new Color(1, 1, 1, 0));
        point.Flag.progress.material.SetFloat("_progress", 0);
    }

    void Update()
    {
        // Nothing runs until the room exists and has started, or while the local player has no
        // avatar, because the arrow code reads the avatar's position.
        if(Client.Instance.CurrentRoom == null || Client.Instance.CurrentRoom.GameStatus != GameRoom.GameStatusEnum.Started)
            return;

        if(Client.Instance.LocalPlayer.AttachedAvatar == null)
            return;

        CaptureUpdate();
        ArrowsUpdate();
        PanelUpdate();
        GUIPlus.CheckFontSize();
    }

    private void ArrowsUpdate()
    {
        // Arrows are 10% of screen height, and their offset from the avatar is clamped to 30% of
        // it. For example, on a 1080 px screen a flag 900 px away gets an arrow 324 px from the
        // avatar, pointing toward the flag.
        float size = Screen.height * 0.1f;
        foreach (CaptureMode.Point point in captureMode.Points)
        {
            Vector2 possition = Camera.main.WorldToScreenPoint(point.Flag.transform.position);
            Vector2 plane = Camera.main.WorldToScreenPoint(Client.Instance.LocalPlayer.AttachedAvatar.transform.position + Vector3.up);
            Vector2 direction = Vector2.ClampMagnitude(possition - plane, Screen.height * 0.3f);

            Vector2 pos = plane + direction;

            // An arrow is shown only while its flag's screen position lies outside the screen
            // rectangle.
            bool visible = GUIPlus.ScreenRect.Contains(possition);
            Helper.UpdateEnabled(point.Arrow.renderer, !visible);

            Rect rect = new Rect(pos.x, pos.y, size, size);
            Helper.ScreenToWorld(point.Arrow.transform, rect, -0.99f);
            point.Arrow.transform.up = direction.normalized;


            if (point.Side == CaptureMode.SideEnum.None)
                point.Arrow.renderer.material.color = Color.white;
            else if (point.Side == CaptureMode.SideEnum.Ally)
                point.Arrow.renderer.material.color = Color.blue;
            else
                point.Arrow.renderer.material.color = Color.red;
        }
    }

    private void PanelUpdate()
    {
        // With the interface hidden, the panel is only moved away, and its text and icons are not
        // updated.
        if(GUIManager.Instance.HideInterface)
        {
            panel.transform.localPosition = new Vector3(0, 100, 0);
            return;
        }

        // Scale and offset follow the orthographic size, so the panel keeps the same proportion of
        // the screen when the camera zooms.
        panel.transform.localScale = Vector3.one * Camera.main.orthographicSize * 0.2f;
        panel.transform.localPosition = new Vector3(0, -Camera.main.orthographicSize * 0.92f, 5);

        // The counters are floats holding accumulated seconds, and the cast truncates them, so
        // 12.9 shows as 12.
        panel.BlueText.text = ((int)captureMode.AllyCounter).ToString();
        panel.RedText.text = ((int)captureMode.FoesCounter).ToString();

        // Icons are first reset to white. Foe-owned points then fill from the right end and
        // ally-owned ones from the left, so 5 icons with 2 allies and 1 foe read blue, blue,
        // white, white, red.
        foreach (Renderer render in panel.Icons)
            render.material.color = Color.white;

        int allies = captureMode.Points.Count(o => o.Side == CaptureMode.SideEnum.Ally);
        int foes = captureMode.Points.Count(o => o.Side == CaptureMode.SideEnum.Foe);

        for (int i = 0; i < foes; i++)
            panel.Icons[panel.Icons.Length - i - 1].material.color = new Color(1, 0.1f, 0.1f, 1);

        for (int i = 0; i < allies; i++)
            panel.Icons[i].material.color = new Color(0, 0.3f, 1, 1);
    }

    private void CaptureUpdate()
    {
        foreach (CaptureMode.Point point in captureMode.Points)
        {
            bool ally_in_point = false;
            bool enemy_in_point = false;

            foreach (var player in Client.Instance.GamePlayers)
            {
                if(!player.Alive)
                    continue;

                // Only alive players within 1 world unit of the flag, measured in 2D, count as
                // standing on the point.
                if(Vector2.Distance(point.Flag.transform.position, player.Position) > 1)
                    continue;

                ally_in_point = ally_in_point || player.PlayerTeam == Client.Instance.Player.PlayerTeam;
                enemy_in_point = enemy_in_point || player.PlayerTeam != Client.Instance.Player.PlayerTeam;
            }
            
            // A single team on a point it does not own raises progress by 0.3 per second, so a
            // capture from zero takes about 3.3 seconds.
            if (ally_in_point && !enemy_in_point)
                if (point.Side == CaptureMode.SideEnum.Foe || point.Side == CaptureMode.SideEnum.None)
                    point.Progress = Mathf.Clamp(point.Progress + Time.deltaTime * 0.3f, 0, 1);

            if (enemy_in_point && !ally_in_point)
                if (point.Side == CaptureMode.SideEnum.Ally || point.Side == CaptureMode.SideEnum.None)
                    point.Progress = Mathf.Clamp(point.Progress + Time.deltaTime * 0.3f, 0, 1);

            // Progress decays when the point is empty or only its owner stands on it, and it stays
            // frozen while both teams contest it. For example, allies alone on an ally point make
            // both halves true, so progress falls.
            if((!enemy_in_point || point.Side == CaptureMode.SideEnum.Foe) && (!ally_in_point|| point.Side == CaptureMode.SideEnum.Ally))
                point.Progress = Mathf.Clamp(point.Progress - Time.deltaTime * 0.3f, 0, 1);

            // Only the master client changes ownership, and only once progress reaches exactly 1,
            // which the clamps above make reachable. The point then goes to whichever team is
            // standing on it.
            if (Client.Instance.LocalPlayer.IsMasterClient && point.Progress == 1)
            {
                if (point.Side == CaptureMode.SideEnum.Ally || point.Side == CaptureMode.SideEnum.None)
                    if (enemy_in_point)
                        point.SetSide(CaptureMode.SideEnum.Foe);

                if (point.Side == CaptureMode.SideEnum.Foe || point.Side == CaptureMode.SideEnum.None)
                    if (ally_in_point)
                        point.SetSide(CaptureMode.SideEnum.Ally);
            }

            // The shader receives the remaining fraction, so full progress sends 0.
            point.Flag.progress.material.SetFloat("_progress", 1 - point.Progress);

            if (point.Side == CaptureMode.SideEnum.Foe)
            {
                point.Flag.progress.material.SetColor("_team_color", Color.blue);
                // Each owned point adds its frame time to its owner's counter, so holding two
                // points scores two seconds per second.
                captureMode.FoesCounter += Time.deltaTime;
            }

            if (point.Side == CaptureMode.SideEnum.Ally)
            {
                point.Flag.progress.material.SetColor("_team_color", Color.red);
                captureMode.AllyCounter += Time.deltaTime;
            }

            // On an unowned point, the color shows which single team is capturing it, and a
            // contested point keeps its previous color.
            if (point.Side == CaptureMode.SideEnum.None)
            {
                if(ally_in_point && !enemy_in_point)
                    point.Flag.progress.material.SetColor("_team_color", Color.blue);
                if(enemy_in_point && !ally_in_point)
                    point.Flag.progress.material.SetColor("_team_color", Color.red);
            }

            // At zero progress the color is cleared to transparent, overriding any color set
            // above.
            if (point.Progress == 0)
                point.Flag.progress.material.SetColor("_team_color", new Color(1, 1, 1, 0));
        }
    }

}
