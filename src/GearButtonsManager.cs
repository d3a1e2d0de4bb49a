/*
 * Builds and lays out the gear panel: one row of GearButtons per gear slot, a background per row,
 * an arrow toggle and a bottom panel with currency balances. Awake creates all buttons and
 * backgrounds once. UpdatePositions recomputes every position from the screen size and the current
 * State each time it is called. Hide slides everything past the right edge, Short leaves only the
 * leading column near the edge, and Full pulls the rows in. Buttons and the bottom panel ease
 * toward their targets instead of jumping.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GearButtonsManager : MonoBehaviour
{
    public enum StateEnum
    {
        Hide,
        Short,
        Full
    }

    /// <summary>
    /// Starts in Short.
    /// </summary>
    private GearButtonsManager.StateEnum state = GearButtonsManager.StateEnum.Short;

    private GameObject botPanel;
    private TextMesh hard;
    private TextMesh soft;

    private float botPanelX;

    private float arrowFade;

    public Dictionary<GearItem.SlotEnum, List<GearButton>> Slots { get; set; }

    private Dictionary<GearItem.SlotEnum, Transform> backgrounds;

    public Rect ArrowPosition { get; set; }

    public GameObject Arrow { get; set; }

    public StateEnum State
    {
        get
        {
            return state;
        }

        set
        {
            state = value;
        }
    }

    void Awake()
    {
        Slots = new Dictionary<GearItem.SlotEnum, List<GearButton>>();
        foreach (GearItem.SlotEnum slot in GUIPlus.GetEnumValues<GearItem.SlotEnum>())
        {
            // Gives the lambda its own copy of the slot. ToList runs the query at once, creating
            // every button for that slot.
            var s = slot;
            // Buttons whose CurrencyType has the higher enum value come first in each slot's list.
            var gears = StuffManager.Instance.Gears.Where(g => g.Slot == s).Select(g => GearButton.InitGearButton(g)).OrderByDescending(g => g.Gear.CurrencyType).ToList();
            Slots[slot] = gears;
        }

        botPanel = GameObject.Find("Interface/GearButtons/botPanel");
        hard = botPanel.transform.FindChild("hard/text").GetComponent<TextMesh>();
        soft = botPanel.transform.FindChild("soft/text").GetComponent<TextMesh>();

        Arrow = transform.FindChild("ingame_arrow").gameObject;

        backgrounds = new Dictionary<GearItem.SlotEnum, Transform>();
        foreach (GearItem.SlotEnum slot in GUIPlus.GetEnumValues<GearItem.SlotEnum>())
        {
            // Creates one background per slot with no parent. UpdatePositions places each one
            // behind its row.
            GameObject go = Instantiate(Resources.Load("ingame_gui_elements/gear_bg_prefab")) as GameObject;
            backgrounds[slot] = go.transform;
        }
    }

    public void UpdatePositions()
    {
        // For an 800-pixel-high screen: buttonSize is 80, the column step dw is 88, and the first
        // row sits 224 pixels above the bottom edge.
        float buttonSize = Screen.height * 0.1f;
        float dw = buttonSize * 1.1f;
        float dh = Screen.height * 0.28f;
        float startScreenX = Screen.width;
        if (State == GearButtonsManager.StateEnum.Short)
        {
            startScreenX = Screen.width - dw * 0.5f;
        }
        if (State == GearButtonsManager.StateEnum.Full)
        {
            // With a 1280-wide screen and three slots, Full starts at 1148, Short at 1236 and Hide
            // at 1440.
            startScreenX = Screen.width - dw * (Slots.Count - 1.5f);
        }
        if (State == GearButtonsManager.StateEnum.Hide)
        {
            startScreenX = Screen.width + Screen.height * 0.2f;
        }

        int j = 0;
        foreach (KeyValuePair<GearItem.SlotEnum, List<GearButton>> pair in Slots)
        {
            int i = 0;
            // The equipped gear is sorted first, so it takes column 0 at full size while the
            // others shrink to 80%.
            foreach (GearButton button in pair.Value.OrderByDescending(g => g.IsActive))
            {
                Rect pos = new Rect(startScreenX + dw * i, Screen.height - (dh + j * dw), buttonSize, buttonSize);
                if (button.IsActive)
                {
                    pos.width = buttonSize;
                    pos.height = buttonSize;
                }
                else
                {
                    pos.width = buttonSize * 0.8f;
                    pos.height = buttonSize * 0.8f;
                }

                Color color = button.IconRenderer.material.color;
                // Icons dim to half alpha while a web request is pending or the player is dead.
                if (WebClient.Instance.RequestInProgress || !Client.Instance.Player.Alive)
                {
                    color.a = 0.5f;
                }
                else
                {
                    color.a = 1;
                }
                button.IconRenderer.material.color = color;

                // Eases toward the target column, covering about 13% of the remaining distance per
                // frame at 60 fps.
                button.ScreenLeft = Mathf.Lerp(button.ScreenLeft, pos.x, Time.deltaTime * 8);
                pos.x = button.ScreenLeft;

                Helper.ScreenToLocal(button.transform, pos, -0.99f);
                button.UpdateShowCurrency(this.State);

                // ScreenPosition is moved back by half a full button from the placement point.
                pos.x -= buttonSize / 2;
                pos.y -= buttonSize / 2;
                button.ScreenPosition = new Rect(pos);

                i++;
            }

            // The row background starts one column in and spans three columns.
            Helper.ScreenToLocal(backgrounds[pair.Key], new Rect(startScreenX + dw, Screen.height - dh - j * dw, dw * 3, buttonSize), -0.5f);

            j++;
        }

        // The arrow sits 0.8 of a column left of the first column, at 60% of the screen height.
        float arrowX = startScreenX - dw * 0.8f;
        float arrowSize = Screen.height * 0.07f;
        Rect arr = new Rect(arrowX, Screen.height - Screen.height * .4f, arrowSize, arrowSize);
        Helper.ScreenToLocal(Arrow.transform, arr, -0.99f);

        Vector3 scale = Arrow.transform.localScale;
        // Flips the sign of the x scale unless the state is Full.
        scale.x *= State == GearButtonsManager.StateEnum.Full ? 1 : -1;
        Arrow.transform.localScale = scale;

        float arrowSizeAbsolute = Screen.height * 0.1f;
        // The tap area is a square 10% of the screen height, larger than the 7% arrow drawn.
        ArrowPosition = new Rect(arr.x - arrowSizeAbsolute / 2, arr.y - arrowSizeAbsolute / 2, arrowSizeAbsolute, arrowSizeAbsolute);

        if (State == GearButtonsManager.StateEnum.Full)
        {
            // Balances are refreshed only while the panel is Full.
            soft.text = WebClient.Instance.CharacterData.Currency[CurrencyEnum.Soft].ToString();
            hard.text = WebClient.Instance.CharacterData.Currency[CurrencyEnum.Hard].ToString();
        }

        if (State != GearButtonsManager.StateEnum.Hide)
        {
            float botPanelScreenX = Screen.width;
            if (State == GearButtonsManager.StateEnum.Short)
            {
                botPanelScreenX = Screen.width;
            }
            if (State == GearButtonsManager.StateEnum.Full)
            {
                botPanelScreenX = Screen.width - dw * 2;
            }
            Rect bpPos = new Rect(botPanelScreenX, Screen.height - (dh + dw * 2.54f), Screen.height * 0.5f, Screen.height * 0.2f);

            // Eases from the last stored x toward the target.
            bpPos.x = Mathf.Lerp(botPanelX, bpPos.x, Time.deltaTime * 8);
            Helper.ScreenToLocal(botPanel.transform, bpPos, -0.99f);
            botPanelX = bpPos.x;
        }
        else
        {
            // Hide snaps the bottom panel off-screen without updating botPanelX, so the next show
            // eases in from its last visible position.
            Helper.ScreenToLocal(botPanel.transform, new Rect(Screen.width + Screen.height * 0, 0, 0, 0), -0.99f);
        }
    }
}
