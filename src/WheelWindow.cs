/*
 * Runs a prize wheel screen built from a ten-segment wheel and a pointer arrow found in the scene,
 * a prize list fetched from the server, and an immediate-mode bar with one button. Init caches the
 * scene objects and requests the prizes; ItemsRecived builds itemsList, and LoadItems puts each
 * prize icon on the segment with the same index. Draw starts a spin, RunWheelCalback maps the
 * server's result to a segment and a target angle, and Update animates the wheel toward it. The
 * status field drives all of it: Init allows dragging, Start waits for the server, Spin animates,
 * Stop offers the reward, and Reward waits for the reward window.
 */
using UnityEngine;
using UniLinq;
using System;
using System.Collections.Generic;
using System.Xml;

public class WheelWindow : Window
{
    /// <summary>
    /// Steps of one spin: Init accepts drags and the spin button, Start waits for the reply, Spin
    /// animates, Stop shows the prize and the take button, Reward waits for the reward window's
    /// callback to return to Init.
    /// </summary>
    public enum StateEnum
    {
        Init = 0,
        Start = 1,
        Spin = 2,
        Stop = 3,
        Reward = 4,
    }

    /// <summary>
    /// Shared instance and scene objects set by Init; the other members use them without null
    /// checks, so Init has to run first.
    /// </summary>
    public static WheelWindow Instance { get; set; }
    public static GameObject Wheel { get; set; }
    public static GameObject Arrow { get; set; }

    /// <summary>
    /// Catalog item granted by the last spin; it is added to the character only when the reward
    /// window's callback runs.
    /// </summary>
    public ISliderItem RewardItem { get; private set; }

    public StateEnum status;

    /// <summary>
    /// Segment renderers in index order, so Renderers[i] shows itemsList[i].
    /// </summary>
    private List<Renderer> Renderers;
    private TextMesh arrowText;
    /// <summary>
    /// Eases from 0 toward 1 while in Stop and feeds the winning segment's select-progress shader
    /// value.
    /// </summary>
    private float blink;
    /// <summary>
    /// Wheel angle in degrees around z; dragging keeps it in [0, 360), but a spin starts it at
    /// 1000.
    /// </summary>
    private float currentRotation;
    /// <summary>
    /// Target angle of a spin: the winning index times the segment angle.
    /// </summary>
    private float needRotation;
    private WheelItem wheelItemReward;
    /// <summary>
    /// Prize under the arrow when the list loaded; the arrow label keeps its text until another
    /// prize comes under it.
    /// </summary>
    private WheelItem initItem;
    private List<WheelItem> itemsList;
    private int rewardIndex = -1;
    /// <summary>
    /// Segment angle is 360 divided by this, which gives 36 degrees for 10.
    /// </summary>
    private int wheelItemsCount = 10;

    /// <summary>
    /// Selected and idle colour pairs for the segment shader's background and icon.
    /// </summary>
    private static readonly Color32 SelectedBgColor = new Color32(27, 189, 255, 255);
    private static readonly Color32 SelectedIconColor = new Color32(255, 255, 255, 255);
    private static readonly Color32 IdleBgColor = new Color32(103, 163, 188, 158);
    private static readonly Color32 IdleIconColor = new Color32(47, 47, 47, 0);

    /// <summary>
    /// Time until the next free spin; it is zero or negative once WheelFreeTime has passed.
    /// </summary>
    public TimeSpan TimeLeft
    {
        get { return WebClient.Instance.CharacterData.WheelFreeTime - DateTime.UtcNow; }
    }

    public bool FreeSpinAvailable
    {
        get { return TimeLeft.TotalSeconds <= 0; }
    }

    public static void Init()
    {
        // Both scene objects stay hidden until ShowWheel makes them visible.
        Arrow = GameObject.Find("fortune_arrow");
        Helper.UpdateActive(Arrow, false);
        Wheel = GameObject.Find("fortune_wheel");
        Helper.UpdateActive(Wheel, false);

        Instance = new WheelWindow();
        Instance.itemsList = new List<WheelItem>();
        Instance.Renderers = new List<Renderer>();

        var segmentsRoot = Wheel.transform.GetChild(0);
        // Expects segments named fortune_wheel0 to fortune_wheel9 under the wheel's first child;
        // each one starts in the selected colours until a highlight pass picks one.
        for (var i = 0; i < 10; i++)
        {
            var segment = segmentsRoot.FindChild("fortune_wheel" + i);
            Instance.Renderers.Add(segment.renderer);
            segment.renderer.material.SetColor("_bg_color", SelectedBgColor);
            segment.renderer.material.SetColor("_icon_color", SelectedIconColor);
        }

        // Only z is the spin axis, so it is reset to zero while x and y keep the scene's tilt.
        var angles = Wheel.transform.rotation.eulerAngles;
        Wheel.transform.rotation = Quaternion.Euler(angles.x, angles.y, 0f);

        Instance.arrowText = Arrow.transform.GetChild(0).GetComponent<TextMesh>();
        Instance.arrowText.text = L._("wheel_default");

        // The prize request is asynchronous, so the segments have no icons until ItemsRecived
        // runs.
        WebClient.WheelGetPrizes(Instance.ItemsRecived);
    }

    private void ItemsRecived(XmlNode resultNode)
    {
        ItemsRecived(resultNode, true);
    }

    /// <summary>
    /// Each child node of the reply becomes one prize, in order, so the n-th child belongs to
    /// segment n. An icon attribute loads a custom texture from Bundles, which LoadItems uses for
    /// currency prizes. A null node skips parsing but still allows the texture pass.
    /// </summary>
    private void ItemsRecived(XmlNode resultNode, bool loadItems)
    {
        if (resultNode != null)
        {
            itemsList = new List<WheelItem>();
            foreach (XmlNode node in resultNode)
            {
                var wheelItem = new WheelItem();
                wheelItem.Item = StuffManager.Instance.ParseItem(node);
                wheelItem.Amount = Helper.GetAttrInt(node, "amount", 0);

                var icon = Helper.GetAttrStr(node, "icon", string.Empty);
                if (icon != string.Empty)
                {
                    wheelItem.CustomIcon = Loader.GetTexture("Bundles/" + icon);
                }

                itemsList.Add(wheelItem);
            }

            // Records the prize already under the arrow, so the label keeps its default text until
            // the wheel moves to a different prize.
            initItem = itemsList[GetIndex(currentRotation)];
        }

        // RunWheelCalback passes false, which leaves the segment textures untouched during a spin.
        if (loadItems)
        {
            LoadItems();
        }
    }

    public override void CloseWindow()
    {
        base.CloseWindow();
        // Resetting to Init means the next opening starts idle.
        status = StateEnum.Init;
        Helper.UpdateActive(Wheel, false);
        Helper.UpdateActive(Arrow, false);
    }

    public void ShowWheel()
    {
        Helper.UpdateActive(Wheel, true);
        Helper.UpdateActive(Arrow, true);
        arrowText.text = L._("wheel_default");
        // Clears the index of any earlier winner.
        rewardIndex = -1;
    }

    private void LoadItems()
    {
        // Currency prizes use the custom icon from the prize list, and other prizes use the
        // catalog item's icon. Setting select progress to 1 overwrites the partial value left by
        // the Stop blink.
        var index = 0;
        foreach (var wheelItem in itemsList)
        {
            if (wheelItem.Item is CurrencyItem)
            {
                Renderers[index].material.SetTexture("_Mine_Tex", wheelItem.CustomIcon);
            }
            else
            {
                Renderers[index].material.SetTexture("_Mine_Tex", wheelItem.Item.Icon);
            }

            Renderers[index].material.SetFloat("_select_progress", 1f);
            index++;
        }
    }

    public override void Draw()
    {
        base.Draw();

        GUILayout.BeginArea(new Rect(0, GUIManager.Instance.TopPanelSize, Screen.width, Screen.height - GUIManager.Instance.TopPanelSize));
        GUILayout.BeginVertical();

        // The assistant picture is half as wide as it is tall and inset by 5% of screen height.
        // Example: on a 1000-pixel screen with a 100-pixel top panel, the margin is 50 and the
        // picture is 375 by 850.
        var margin = Screen.height*0.05f;
        var assistantHeight = Screen.height - GUIManager.Instance.TopPanelSize*2f - margin;
        GUI.DrawTexture(new Rect(margin, margin, assistantHeight/2f, assistantHeight), Loader.GetTexture("assistant"));

        GUILayout.FlexibleSpace();

        GUI.DrawTexture(new Rect(0, Screen.height - GUIManager.Instance.TopPanelSize*2f - Screen.height*0.005f, Screen.width,
            Screen.height*0.006f), Loader.GetTexture("Shop/blue_line"));

        GUILayout.BeginHorizontal("dark", GUILayout.Height(GUIManager.Instance.TopPanelSize), GUILayout.Width(Screen.width));
        GUILayout.Space(Screen.height*0.01f);

        if (!FreeSpinAvailable)
        {
            GUILayout.Label(L._("wheel_free_spin") + " " + Helper.ToStringCustom(TimeLeft), "left",
                GUILayout.Width(Screen.height*0.7f));
        }

        GUILayout.FlexibleSpace();
        GUILayout.BeginVertical();
        GUILayout.FlexibleSpace();

        var spinText = FreeSpinAvailable
            ? L._("wheel_button")
            : string.Format("{0} {1}", StuffManager.Instance.WheelRerollItem.Price, L._("hard_name"));

        // While stopped, the button is forced enabled. Taking the reward restores the icons, hides
        // the wheel and opens the reward window, whose callback returns to Init, shows the wheel
        // again, reselects this window and adds RewardItem to the character.
        if (status == StateEnum.Stop)
        {
            GUI.enabled = true;
            if (GUILayout.Button(L._("take_reward"), GUIPlus.Normalize("menu_mission"),
                GUILayout.Width(Screen.height*0.3f), GUILayout.Height(Screen.height*0.1f)))
            {
                LoadItems();
                status = StateEnum.Reward;
                Helper.UpdateActive(Arrow, false);
                Helper.UpdateActive(Wheel, false);
                arrowText.text = L._("wheel_default");

                GUIManager.Instance.OpenRewardWindow(new ISliderItem[] { wheelItemReward }, L._("you_got_items"), null, () =>
                {
                    status = StateEnum.Init;
                    Helper.UpdateActive(Wheel, true);
                    Helper.UpdateActive(Arrow, true);
                    GUIManager.Instance.window = GUIManager.WindowEnum.Wheel;
                    WebClient.Instance.CharacterData.AddBundleContentItem(RewardItem, false);
                });
            }
        }
        else
        {
            // Otherwise the button works only in Init, so it stays disabled from the request until
            // the reward is taken.
            GUI.enabled = GUIManager.Instance.GuiEnabled && status == StateEnum.Init;
            if (GUILayout.Button(spinText, GUIPlus.Normalize("menu_mission"),
                GUILayout.Width(Screen.height*0.3f), GUILayout.Height(Screen.height*0.1f)))
            {
                arrowText.text = L._("wheel_default");

                var canSpin = true;
                // For a paid spin, a balance below the price shows a shop message for the currency
                // item Shop picks for that type and price, and nothing is sent; otherwise the
                // price is deducted locally before the request.
                if (!FreeSpinAvailable)
                {
                    var rerollItem = StuffManager.Instance.WheelRerollItem;
                    if (WebClient.Instance.CharacterData.Currency[rerollItem.CurrencyType] < rerollItem.Price)
                    {
                        var itemToSelect = Shop.GetOptimalCurrencyItem(rerollItem.CurrencyType, rerollItem.Price);
                        GUIManager.Instance.message.AddShopMessage(
                            L._("not_enought_" + rerollItem.CurrencyType.ToString().ToLower()), itemToSelect.Icon,
                            L._("enter_shop"), () => Shop.Instance.SelectItemTab(itemToSelect));
                        canSpin = false;
                    }
                    else
                    {
                        WebClient.Instance.CharacterData.Currency[rerollItem.CurrencyType] -= rerollItem.Price;
                    }
                }

                if (canSpin)
                {
                    // The log label and the paid flag read FreeSpinAvailable before the free time
                    // moves a day ahead, so a free spin goes out as free; only after that does the
                    // local timer restart.
                    status = StateEnum.Start;
                    AnalyticsManager.Instance.LogEvent("casino", "spin", FreeSpinAvailable ? "free" : "buy");
                    WebClient.SendSpinWheel(!FreeSpinAvailable, RunWheelCalback);

                    if (FreeSpinAvailable)
                    {
                        WebClient.Instance.CharacterData.WheelFreeTime = DateTime.UtcNow.AddDays(1);
                    }
                }
            }
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.Space(Screen.height*0.01f);
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    public void RunWheelCalback(XmlNode result)
    {
        // With a null result nothing changes, and status stays Start.
        if (result == null)
            return;

        var itemId = Helper.GetAttrInt(result, "content_id", 0);
        var itemAmount = Helper.GetAttrInt(result, "amount", 0);
        var contentType = Helper.GetAttrStr(result, "content_type", string.Empty);

        // content_type picks how the prize is found: armor, weapon, gear and premium ids are
        // looked up in catalogs, and currency is built from the reply itself. Any other type
        // leaves RewardItem as it was.
        switch (contentType)
        {
            case "stuff armor":
                RewardItem = StuffManager.Instance.Armors.FirstOrDefault(i => i.Id == itemId);
                break;
            case "stuff weapon":
                RewardItem = StuffManager.Instance.Guns.FirstOrDefault(g => g.Id == itemId);
                break;
            case "stuff gear":
                RewardItem = StuffManager.Instance.Gears.FirstOrDefault(g => g.Id == itemId);
                break;
            case "stuff currency":
                RewardItem = StuffManager.Instance.LoadCurrencyBundle(result);
                break;
            case "stuff premium":
                RewardItem = StuffManager.Instance.Premiums.FirstOrDefault(g => g.Id == itemId);
                break;
        }

        // A currency prize matches a segment by currency kind and amount, so 500 of one currency
        // only matches a segment holding 500 of that same currency; any other prize must be the
        // very same instance as a segment's item.
        var rewardCurrency = RewardItem as CurrencyItem;
        if (rewardCurrency != null)
        {
            wheelItemReward = itemsList.FirstOrDefault(w =>
            {
                var currency = w.Item as CurrencyItem;
                return currency != null && currency.Currency == rewardCurrency.Currency && currency.Amount == itemAmount;
            });
        }
        else
        {
            wheelItemReward = itemsList.FirstOrDefault(w => ReferenceEquals(w.Item, RewardItem));
        }

        // If no segment matches, error 6 is raised and status stays Start.
        if (wheelItemReward == null)
        {
            GUIManager.Instance.ErrorMessage(6, "wheel error");
        }
        else
        {
            // Example: index 3 lands at 3 × 36 = 108 degrees, and starting at 1000 gives the wheel
            // several turns to slow down.
            wheelItemReward.Amount = itemAmount;
            rewardIndex = itemsList.IndexOf(wheelItemReward);
            needRotation = rewardIndex * (360f / wheelItemsCount);
            currentRotation = 1000f;
            status = StateEnum.Spin;
            ItemsRecived(result, false);
        }
    }

    /// <summary>
    /// Maps an angle to a segment by rounding up the number of segment angles it spans and wrapping
    /// 10 to 0. With 36-degree segments, 40 gives 1.11, which rounds up to 2; 72 gives exactly 2;
    /// 350 gives 9.72, which rounds up to 10 and wraps to 0.
    /// </summary>
    private int GetIndex(float angle)
    {
        var segmentAngle = 360f / wheelItemsCount;
        var index = Mathf.CeilToInt(angle % 360f / segmentAngle);
        if (index == 10)
        {
            index = 0;
        }
        return index;
    }

    /// <summary>
    /// Only the selected segment gets the bright colours, and every other one gets the idle pair.
    /// </summary>
    private void HighlightSegment(int selectedIndex)
    {
        for (var i = 0; i < Renderers.Count; i++)
        {
            var selected = i == selectedIndex;
            Renderers[i].material.SetColor("_bg_color", selected ? SelectedBgColor : IdleBgColor);
            Renderers[i].material.SetColor("_icon_color", selected ? SelectedIconColor : IdleIconColor);
        }
    }

    public override void Update()
    {
        // Wheel and arrow are re-placed every frame, with the arrow half a unit left of the wheel
        // and nearer the camera.
        Wheel.transform.position = new Vector3(0.3f, 0f, -4f);

        // While stopped, the winning segment's select progress eases toward 1, so that segment
        // fades in.
        if (status == StateEnum.Stop)
        {
            blink = GUIPlus.Lerp(blink, 1f, Time.deltaTime);
            Renderers[GetIndex(needRotation)].renderer.material.SetFloat("_select_progress", blink);
        }

        Arrow.transform.position = new Vector3(Wheel.transform.position.x - 0.5f, Wheel.transform.position.y, -5f);

        // Each frame the angle closes a deltaTime fraction of the gap to the target and also drops
        // 10 degrees per second, so it always ends up below the target. At 60 fps from 1000 toward
        // 108, the first frame moves about 15 degrees. On passing the target it snaps there,
        // switches to Stop and labels the arrow with the prize and any amount above 1.
        if (status == StateEnum.Spin)
        {
            currentRotation = Mathf.Lerp(currentRotation, needRotation, Time.deltaTime);
            currentRotation -= Time.deltaTime * 10f;

            if (currentRotation < needRotation)
            {
                status = StateEnum.Stop;
                currentRotation = needRotation;
                blink = 0f;
                arrowText.text = wheelItemReward.Name;
                if (wheelItemReward.Amount > 1)
                {
                    arrowText.text += " " + wheelItemReward.Amount;
                }
            }

            var spinIndex = GetIndex(currentRotation);
            Wheel.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, currentRotation));
            HighlightSegment(spinIndex);
        }

        if (status == StateEnum.Init)
        {
            // The scroll delta is scaled by screen height over the touch's distance from the
            // wheel's screen centre, divided by 4π, so touches nearer the centre turn the wheel
            // faster. The sign of each axis depends on which side of the centre the touch is on.
            Vector2 wheelScreenPos = Camera.main.WorldToScreenPoint(Wheel.transform.position);
            var distanceFactor = Screen.height / Vector2.Distance(wheelScreenPos, TouchHelper.Instance.CurrentPos);
            var speed = distanceFactor / (4f * Mathf.PI);
            var delta = TouchHelper.Instance.scroll * speed;

            if (TouchHelper.Instance.IsSliding)
            {
                if (TouchHelper.Instance.CurrentPos.y < wheelScreenPos.y)
                    currentRotation -= delta.x;
                else
                    currentRotation += delta.x;

                if (TouchHelper.Instance.CurrentPos.x < wheelScreenPos.x)
                    currentRotation -= delta.y;
                else
                    currentRotation += delta.y;
            }
            else
            {
                // Without a drag, the wheel eases toward the next segment boundary at or above its
                // angle; for example, 40 degrees eases toward 72.
                var segmentAngle = 360f / wheelItemsCount;
                float nearestSegment = Mathf.CeilToInt(currentRotation % 360f / segmentAngle);
                currentRotation = Mathf.Lerp(currentRotation, segmentAngle * nearestSegment, Time.deltaTime * 3f);
            }

            // Wraps the angle into [0, 360); for example, -10 becomes 350.
            if (currentRotation < 0f)
            {
                currentRotation = 360f + currentRotation;
            }
            currentRotation = currentRotation % 360f;

            var selectedIndex = GetIndex(currentRotation);
            Wheel.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, currentRotation));
            HighlightSegment(selectedIndex);

            // Once the pointed prize differs from initItem, initItem is cleared, and from then on
            // the label is rewritten every frame with the prize name and any amount above 1.
            var itemIndex = GetIndex(currentRotation);
            if (itemIndex >= 0 && itemIndex <= itemsList.Count - 1)
            {
                var wheelItem = itemsList[itemIndex];
                if (wheelItem != initItem)
                {
                    initItem = null;
                    arrowText.text = wheelItem.Name;
                    if (wheelItem.Amount > 1)
                    {
                        arrowText.text += " " + wheelItem.Amount;
                    }
                }
            }
        }
    }
}
