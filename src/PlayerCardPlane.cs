/*
 * A player entry in the in-game list: a prefab with name and KDA text meshes plus a material whose
 * icon, background texture and colour are set per player. InitPlayerCard creates the prefab, adds
 * this component, fills in the text and icon, and places the card from its list index. Awake puts
 * the card under the shared list parent and creates a companion streak object. Setting StreakCount
 * restarts the streak animation, and each UpdateStreak call shrinks and fades it, using up one
 * count each time the animation finishes. On destroy the streak object is removed and the
 * DestroyCard callback is invoked.
 */
using System;
using UnityEngine;

public class PlayerCardPlane : MonoBehaviour
{
    private Texture2D icon;
    private TextMesh nickTextMesh;
    private TextMesh kdaTextMesh;

    /// <summary>
    /// Found once by its path, then shared by every card.
    /// </summary>
    private static Transform parent;

    public Vector2 Position { get; set; }
    public Action<PlayerCardPlane> DestroyCard { get; set; }
    /// <summary>
    /// Reads and writes straight through to the text mesh. Awake must have set that mesh up first,
    /// which AddComponent in InitPlayerCard does on an active object.
    /// </summary>
    public string PlayerName { get { return nickTextMesh.text; } private set { nickTextMesh.text = value; } }
    public string KdaText { get { return kdaTextMesh.text; } set { kdaTextMesh.text = value; } }
    public string CurrentTextureName { get { return icon.name; } }    
    public BasePlayer.TeamEnum Team { get; set; }

    #region Streak

    private int streakCount;
    private float streakProgress = 1f;
    private GameObject streakGO;

    private float currentScale;
    private float offsetX;
    private float offsetY;

    public int StreakCount
    {
        get { return streakCount; }
        // The setter resets the animation on every assignment, including the decrement in
        // UpdateStreak.
        set { streakCount = value; ResetValues(); }
    }

    void Awake()
    {
        nickTextMesh = transform.Find("text_name").GetComponent<TextMesh>();
        kdaTextMesh = transform.Find("text_kda").GetComponent<TextMesh>();

        if (parent == null)
            parent = GameObject.Find("Interface/ListPlayers").transform;

        transform.parent = parent;

        // The streak object is a sibling of the card, not a child, so UpdateStreak positions it
        // from Position by hand.
        streakGO = Instantiate(Resources.Load("ingame_gui_elements/plus_one_prefab")) as GameObject;
        streakGO.transform.parent = transform.parent;
        streakGO.name = "streak";
    }

    public void OnDestroy()
    {
        Destroy(streakGO);
        // InitPlayerCard assigns this callback.
        DestroyCard(this);
    }

    #endregion

    #region Init

    public static PlayerCardPlane InitPlayerCard(string nickname, string iconName, int pos, Action<PlayerCardPlane> destroy, string kda = "0/0/0")
    {
        var go = Instantiate(Resources.Load("ingame_gui_elements/PlayerCard")) as GameObject;
        var script = go.AddComponent<PlayerCardPlane>();
        go.name = nickname + "_card";

        script.PlayerName = nickname;
        script.KdaText = kda;
        script.icon = Loader.GetTexture("ArmorIcons/" + iconName);
        script.SetTextureIcon(script.icon);
        // Starts 40% of screen width to the left, and each index goes down 7.2% of screen height.
        // On a 1080 px screen, index 2 gives y = 1080 − 216 − 155.52 = 708.48.
        script.Position = new Vector2(Screen.width * -0.4f, Screen.height - Screen.height * 0.2f - Screen.height * 0.12f * 0.6f * pos);
        script.DestroyCard = destroy;

        return script;
    }

    public void PlayerNameEnabled(bool status)
    {
        if (nickTextMesh != null)
            Helper.UpdateEnabled(nickTextMesh.renderer, status);
    }
    public void SetTextureIcon(Texture2D icon)
    {
        this.icon = icon;
        renderer.material.SetTexture("_MainTex", icon);
    }

    public void SetTextureFon(Texture2D fon)
    {
        renderer.material.SetTexture("_bg_tex", fon);
    }

    public void SetColorFon(Color color)
    {
        renderer.material.SetColor("_color", color);
    }

    /// <summary>
    /// Team games: the local player's text is green. The background is half-transparent blue for
    /// the local player's team and red otherwise. Team stores Blue for allies and Red for enemies,
    /// not the real team. Other games: the local text is light blue and the background is
    /// translucent black. Other players' text colours are left unchanged.
    /// </summary>
    public void UpdateTeamColor(BasePlayer.TeamEnum team, bool isLocal)
    {
        if (Client.Instance.CurrentGameType == GameTypeEnum.Team)
        {
            if (isLocal)
            {
                nickTextMesh.color = Color.green;
                kdaTextMesh.color = nickTextMesh.color;
            }

            if (team == Client.Instance.LocalPlayer.PlayerTeam)
            {
                Team = BasePlayer.TeamEnum.Blue;
                SetColorFon(new Color(0f, 0f, 1f, 0.5f));
            }
            else
            {
                Team = BasePlayer.TeamEnum.Red;
                SetColorFon(new Color(1f, 0f, 0f, 0.5f));
            }
        }
        else
        {
            if (isLocal)
            {
                nickTextMesh.color = new Color32(38, 161, 255, 255);
                kdaTextMesh.color = nickTextMesh.color;
            }

            SetColorFon(new Color(0f, 0f, 0f, 0.5f));
        }
    }

    #endregion

    #region Update

    /// <summary>
    /// Start of the streak animation: size 6% of screen height, offset half the screen height right
    /// and one size up, and progress 0, which means fully opaque.
    /// </summary>
    private void ResetValues()
    {
        var scale = Screen.height * 0.06f;
        var offsetX = Screen.height * 0.5f;

        streakProgress = 0f;
        currentScale = scale;
        this.offsetX = offsetX;
        this.offsetY = scale;
    }

    /// <summary>
    /// Eases toward a size of 2% of height and an offset of (46%, 4%) at three times deltaTime,
    /// while alpha fades as 1 − progress. On a 1080 px screen the size goes from 64.8 to 21.6.
    /// </summary>
    public void UpdateStreak()
    {
        var scale = Screen.height * 0.02f;
        var offsetX = Screen.height * 0.46f;
        var offsetY = Screen.height * 0.04f;

        if (StreakCount > 0)
        {
            var deltaTime = Time.deltaTime * 3f;

            currentScale = GUIPlus.Lerp(currentScale, scale, deltaTime);
            this.offsetX = Mathf.Lerp(this.offsetX, offsetX, deltaTime);
            this.offsetY = Mathf.Lerp(this.offsetY, offsetY, deltaTime);

            streakProgress = Mathf.Clamp01(GUIPlus.Lerp(streakProgress, 1f, deltaTime/2f));

            streakGO.renderer.material.color = new Color(1f, 1f, 1f, 1f - streakProgress);

            var rect = new Rect(Position.x + this.offsetX, Position.y - this.offsetY, currentScale, currentScale);
            Helper.ScreenToLocal(streakGO.transform, rect, -0.99f);

            // A pass ends only when currentScale equals the target exactly. The decrement goes
            // through the setter, which calls ResetValues again, so any remaining count replays
            // from full size.
            if (currentScale == scale)
            {
                ResetValues();
                StreakCount--;
            }
        }
        else if (streakProgress != 1f)
        {
            streakProgress = 1f;
            streakGO.renderer.material.color = new Color(1f, 1f, 1f, 1f - streakProgress);
        }
    }

    #endregion
}
