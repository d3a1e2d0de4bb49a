/*
 * Builds and runs an in-game button for one usable-item slot. InitButton instantiates the prefab,
 * wires up its child renderers and text, and picks the first usable item of the slot type. Push
 * spends an owned item, or buys one first, then turns on its effect and reports the use to the
 * server. LateUpdate shows either the owned count with the item icon or the price with a currency
 * icon, and marks the active and purchasing states.
 */
using System.Linq;
using UnityEngine;

public class GearsButtonPlane : ButtonPlane
{
    public UsableItem.TypeEnum SlotType { get; set; }

    private UsableItem item;

    public new static GearsButtonPlane InitButton(UsableItem.TypeEnum slot)
    {
        // The prefab is expected to have children named "bg", "text", "currency" and "value", each
        // looked up by name below.
        GameObject buttonObj = (Instantiate(Resources.Load("PlaneButtons/button_prefab")) as GameObject);
        GearsButtonPlane buttonPlane = buttonObj.AddComponent<GearsButtonPlane>();

        buttonObj.name = slot.ToString();
        buttonPlane.SlotType = slot;

        buttonPlane.normalTexture = Loader.GetTexture("PlayerInterface/gun_bg");
        buttonPlane.activeTexture = Loader.GetTexture("PlayerInterface/gun_bg_");
        GameObject bg = buttonObj.transform.FindChild("bg").gameObject;
        buttonPlane.background = bg.AddComponent<MeshRenderer>();
        buttonPlane.background.sharedMaterial = new Material(Resources.Load("shaders/gui/ingame_item_cell") as Shader);
        buttonPlane.defaultTexture = Loader.GetTexture("UsableItems/" + slot.ToString().ToLower());
        buttonPlane.background.sharedMaterial.mainTexture = buttonPlane.defaultTexture;
        buttonPlane.background.sharedMaterial.SetFloat("_wesize", 1.2f);

        buttonPlane.textMesh = buttonObj.transform.FindChild("text").GetComponent<TextMesh>();

        buttonPlane.currencyRend = buttonObj.transform.FindChild("currency").gameObject.AddComponent<MeshRenderer>();
        buttonPlane.currencyRend.sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));

        buttonPlane.valueText = buttonObj.transform.FindChild("value").GetComponent<TextMesh>();
        // The value label and its background start hidden, and nothing in this class shows them
        // again.
        buttonPlane.valueText.text = string.Empty;
        buttonPlane.valueBG = buttonPlane.valueText.transform.GetChild(0).renderer;
        buttonPlane.valueBG.enabled = false;

        buttonPlane.Text = string.Empty;
        buttonPlane.Continuously = false;
        // Release(-1) runs once before any touch, so the button starts in its released state.
        buttonPlane.Release(-1);

        // Takes the first usable item whose type matches the slot; every key, icon, price and id
        // used below comes from it.
        buttonPlane.item = StuffManager.Instance.Usable.Select(o => o.Value).FirstOrDefault(o => o.Type == slot);

        // currencyImage is applied to the currency material only after SetupPrice has run with the
        // item.
        buttonPlane.SetupPrice(buttonPlane.item);

        buttonPlane.currencyRend.sharedMaterial.mainTexture = buttonPlane.currencyImage;

        return buttonPlane;
    }

    public override void Push(int id)
    {
        pushed = true;

        GUISound.PlayClick();

        // An owned item is used only if its effect is not already running. The local count drops
        // by one at once, the status is enabled with 60f, and the server is told the item id and
        // room name. A press while the effect runs does nothing.
        if (WebClient.Instance.CharacterData.PurchasedUsable.ContainsKey(item.Key) && WebClient.Instance.CharacterData.PurchasedUsable[item.Key] > 0)
        {
            if (!Client.Instance.LocalPlayer.IsHaveGearsEffect(item.Type))
            {
                WebClient.Instance.CharacterData.PurchasedUsable[item.Key]--;
                Client.Instance.LocalPlayer.EnableStatus(item.Type, 60f);
                WebClient.UseItem(item.Id, Client.Instance.CurrentRoom.Name, OnItemUseResult);
            }
        }
        else if (!Client.Instance.LocalPlayer.IsHaveGearsEffect(item.Type) && !WebClient.Instance.purchaseInProgress)
        {
            // Otherwise a purchase starts, unless the effect is running or another purchase is
            // pending; when it succeeds, the bought item is spent the same way.
            Shop.Instance.BuyInventoryItem(item, (result) =>
            {
                if (result)
                {
                    WebClient.Instance.CharacterData.PurchasedUsable[item.Key]--;

                    Client.Instance.LocalPlayer.EnableStatus(item.Type, 60f);
                    WebClient.UseItem(item.Id, Client.Instance.CurrentRoom.Name, OnItemUseResult);
                }
            });
        }
    }

    protected override void LateUpdate()
    {
        if (needShow())
        {
            ScreenToWorld(Position(), this.transform);

            // Default text position; the price branch below shifts it sideways.
            textMesh.transform.localPosition = new Vector3(0, -0.78f, -0.01f);

            // The item icon and count show while the player owns at least one or the effect is
            // running; otherwise the slot's default image and the price show.
            if ((WebClient.Instance.CharacterData.PurchasedUsable.ContainsKey(item.Key) && WebClient.Instance.CharacterData.PurchasedUsable[item.Key] > 0)
                || Client.Instance.LocalPlayer.IsHaveGearsEffect(item.Type))
            {
                // Textures are assigned only when they differ, so the material is not rewritten
                // every frame.
                if (background.sharedMaterial.mainTexture != item.Icon)
                {
                    background.sharedMaterial.mainTexture = item.Icon;
                }

                if (WebClient.Instance.CharacterData.PurchasedUsable.ContainsKey(item.Key))
                {
                    Text = WebClient.Instance.CharacterData.PurchasedUsable[item.Key].ToString();
                }

                currencyRend.enabled = false;

             
                    textMesh.transform.localPosition = new Vector3(0, -0.78f, -0.01f);
           
            }
            else
            {
                if (background.sharedMaterial.mainTexture != defaultTexture)
                {
                    background.sharedMaterial.mainTexture = defaultTexture;
                }

                Text = item.ActualPrice.ToString();

                currencyRend.enabled = true;

                // World-space bounds are scaled by 4 / orthographicSize, which gives 0.8 for size
                // 5. The price text moves left by 0.4 of the icon width, and the icon sits right
                // of it at 0.6 of the text width, raised slightly.
                float modifier = 4f / Camera.main.orthographicSize;
                float currXsize = currencyRend.renderer.bounds.size.x * modifier;
                Vector2 currTextSize = textMesh.renderer.bounds.size;

                textMesh.transform.localPosition = new Vector3(-currXsize * 0.4f, -0.78f, -0.01f);
                currencyRend.transform.localPosition = new Vector3(currTextSize.x * modifier * 0.6f, -0.78f + currTextSize.y * 0.1f * modifier, -0.01f);
            }

            // A running effect shows activeTexture. Otherwise normalTexture is restored only while
            // the button is not pushed, so the pushed look is kept while it is held.
            if (Client.Instance.LocalPlayer.IsHaveGearsEffect(item.Type))
            {
                if (background.sharedMaterial.GetTexture("_bg_tex") != activeTexture)
                {
                    background.sharedMaterial.SetTexture("_bg_tex", activeTexture);
                }
            }
            else if (!pushed)
            {
                if (background.sharedMaterial.GetTexture("_bg_tex") != normalTexture)
                {
                    background.sharedMaterial.SetTexture("_bg_tex", normalTexture);
                }
            }

            // Tints the button gray while any purchase is in progress, which also blocks new
            // purchases in Push.
            if (WebClient.Instance.purchaseInProgress)
            {
                background.sharedMaterial.SetColor("_bg_col", Color.gray);
            }
            else
            {
                background.sharedMaterial.SetColor("_bg_col", Color.white);
            }
        }
        else
        {
            // A hidden button is moved 100 units down rather than disabled.
            this.transform.position = -Vector3.up * 100;
        }
    }

    private void OnItemUseResult(bool succes)
    {
        // When the server reports a failed use, the client disconnects; the count and status
        // already changed in Push are not restored here.
        if (!succes)
        {
            Client.Instance.Disconnect();
        }
    }
}
