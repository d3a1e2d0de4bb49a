/*
 * Builds and runs a shop button from the shared button prefab. InitButton attaches the component,
 * places an optional content icon, and wires the text, currency icon and value badge before
 * releasing the button. Push does nothing while Disabled returns true. Otherwise it sets pushed,
 * fires actionEvent, reports PushReleaseAction(true) and clicks; Release clears pushed and reports
 * false. Each LateUpdate positions the button, shows or hides the value badge, lays out the price
 * text next to the currency icon, and tints the background by pushed or disabled state.
 */
using UnityEngine;

public class ShopButtonPlane : ButtonPlane
{
    /// <summary>
    /// Push and LateUpdate both call this delegate without a null check, so it must be set before
    /// the button is pushed or shown.
    /// </summary>
    public GetBool Disabled;

    private Transform contentTransform;

    public static ShopButtonPlane InitButton(Texture2D contentIcon)
    {
        var obj = Instantiate(Resources.Load("PlaneButtons/button_prefab")) as GameObject;

        ShopButtonPlane result = obj.AddComponent<ShopButtonPlane>();

        obj.name = contentIcon.name;

        result.normalTexture = Loader.GetTexture("PlayerInterface/shop_bg");
        result.activeTexture = Loader.GetTexture("PlayerInterface/shop_bg_");

        var bg = obj.transform.FindChild("bg").gameObject;
        result.background = bg.AddComponent<MeshRenderer>();
        // Plain Diffuse material. LateUpdate swaps its mainTexture between normalTexture and
        // activeTexture and tints it through color.
        result.background.sharedMaterial = new Material(Shader.Find("Diffuse"));

        if (contentIcon != null)
        {
            // The content icon sits on its own "content" child above the background. LateUpdate
            // moves this child when the enabled state changes.
            var content = obj.transform.FindChild("content").gameObject;
            result.contentTransform = content.transform;
            var contentBg = content.AddComponent<MeshRenderer>();
            contentBg.sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
            contentBg.sharedMaterial.mainTexture = contentIcon;
        }

        result.textMesh = obj.transform.FindChild("text").GetComponent<TextMesh>();
        result.currencyRend = obj.transform.FindChild("currency").gameObject.AddComponent<MeshRenderer>();
        result.currencyRend.sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));

        result.valueText = obj.transform.FindChild("value").GetComponent<TextMesh>();
        result.valueText.text = string.Empty;
        result.valueBG = result.valueText.transform.GetChild(0).renderer;

        result.Text = string.Empty;
        result.Continuously = false;
        result.Release();

        return result;
    }

    private void Awake()
    {

    }
    public override void Push(int id)
    {
        if (Disabled())
        {
            return;
        }

        pushed = true;
        if (actionEvent != null)
        {
            actionEvent();
        }
        if (PushReleaseAction != null)
        {
            PushReleaseAction(true);
        }
        GUISound.PlayClick();
    }

    /// <summary>
    /// The default id of -1 lets Release be called with no argument, as InitButton does. Listeners
    /// receive false so they can undo their pushed state.
    /// </summary>
    public override void Release(int id = -1)
    {
        pushed = false;
        if (PushReleaseAction != null)
        {
            PushReleaseAction(false);
        }
    }

    protected override void LateUpdate()
    {
        if (NeedShow())
        {
            ScreenToWorld(Position(), transform);
            
            if (valueBG != null)
            {
                // Value is called twice per frame. The badge and its text are shown only when the
                // result is not the empty string.
                if (Value != null && Value() != string.Empty)
                {
                    SwitchRenderer(valueText.renderer, true);
                    SwitchRenderer(valueBG, true);
                    valueText.text = Value();
                }
                else
                {
                    SwitchRenderer(valueBG, false);
                    SwitchRenderer(valueText.renderer, false);
                }
            }

            if (textMesh != null)
            {
                // When disabled, the price and currency are hidden and the icon drops to the
                // centre (y 0). When enabled, the icon rises to y 0.15 to leave room for the price
                // underneath.
                if (Disabled())
                {
                    currencyRend.enabled = false;
                    textMesh.renderer.enabled = false;
                    contentTransform.localPosition = new Vector3(0, 0, -0.01f);
                }
                else
                {
                    textMesh.renderer.enabled = true;
                    contentTransform.localPosition = new Vector3(0, 0.15f, -0.01f);

                    if (currencyImage != null)
                    {
                        currencyRend.enabled = true;
                        if (currencyRend.sharedMaterial.mainTexture != currencyImage)
                        {
                            currencyRend.sharedMaterial.mainTexture = currencyImage;
                        }

                        // worldConst scales world-space bounds by the camera zoom:
                        // orthographicSize 4 gives 1 and 8 gives 0.5. The text shifts left by 40%
                        // of the currency width. The currency sits to its right at 0.6 × (text
                        // width + half the text height). Example: at size 4 with text bounds 1 ×
                        // 0.2, the currency x is 0.66 and its y is -0.31.
                        var worldConst = 4f / Camera.main.orthographicSize;
                        var currencyW = currencyRend.renderer.bounds.size.x * worldConst;

                        Vector2 textBounds = textMesh.renderer.bounds.size;

                        textMesh.transform.localPosition = new Vector3(-currencyW * 0.4f, -0.33f, -0.01f);
                        currencyRend.transform.localPosition = new Vector3((textBounds.x + textBounds.y * 0.5f) * worldConst * 0.6f, -0.33f + textBounds.y * 0.1f * worldConst, -0.01f);
                    }
                    else
                    {
                        currencyRend.enabled = false;
                        textMesh.transform.localPosition = new Vector3(0, -0.33f, -0.01f);
                    }
                }
            }
            // Tint priority: light green while pushed, then semi-transparent grey on the normal
            // texture when disabled, and green on the active texture otherwise.
            if (pushed)
            {
                background.sharedMaterial.color = new Color(0.5f, 1, 0.5f, 1f);
            }
            else if (Disabled())
            {
                background.sharedMaterial.mainTexture = normalTexture;
                background.sharedMaterial.color = new Color(0.5f, 0.5f, 0.5f, 0.8f);
            }
            else
            {
                background.sharedMaterial.mainTexture = activeTexture;
                background.sharedMaterial.color = new Color(0.2f, 0.8f, 0.2f, 1f);
            }
        }
        else
        {
            // A hidden button is parked 1000 units above the origin instead of being disabled.
            transform.position = Vector3.up * 1000;
        }
    }
}
