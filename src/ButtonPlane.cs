/*
 * Draws a tappable button as meshes in world space and refits it every frame to a screen rectangle
 * supplied by a delegate. InitButton builds one from a prefab, gives its children their own
 * renderers and materials, and leaves it released. Push and Release swap the background texture
 * and track the pressed flag, and Push also fires actionEvent. LateUpdate runs only while NeedShow
 * returns true. It syncs a highlight overlay with LightOn, repeats actionEvent for continuous
 * buttons, shows the value badge, and lays out the caption beside an optional currency icon.
 * StartBlink stores a callback that the next Push runs once.
 */
using System;
using UnityEngine;

public class ButtonPlane : MonoBehaviour
{
    public Texture2D normalTexture;
    public Texture2D activeTexture;

    public delegate string GetStr();

    public delegate bool GetBool();

    public delegate Rect GetRect();

    public delegate int GetInt();

    /// <summary>
    /// Gives the badge text each frame. An empty string or a null delegate hides both the badge
    /// text and its background.
    /// </summary>
    public GetStr Value;

    public Action actionEvent;

    /// <summary>
    /// Gives the screen rectangle in pixels that the button is fitted to each frame. LateUpdate
    /// calls it without a null check, so it must be set whenever NeedShow returns true.
    /// </summary>
    public GetRect Position;

    /// <summary>
    /// When this is null or returns false, LateUpdate parks the button far above the scene instead
    /// of laying it out.
    /// </summary>
    public GetBool NeedShow;

    public GetBool Disabled;

    public bool AnyWindow { get; set; }

    public bool AlwaysCanPush;

    /// <summary>
    /// When true, LateUpdate calls actionEvent on every frame the button stays pushed and shown, in
    /// addition to the single call made by Push.
    /// </summary>
    public bool Continuously;

    public Action<bool> PushReleaseAction { get; set; }

    public Texture2D currencyImage;

    /// <summary>
    /// Polled by LateUpdate. lightCurrentState holds the last applied value, so the material array
    /// is rebuilt only when the result changes.
    /// </summary>
    public GetBool LightOn;
    protected bool lightCurrentState;

    protected Renderer valueBG;
    protected TextMesh valueText;
    protected TextMesh textMesh;
    protected MeshRenderer currencyRend;
    public Renderer background;

    protected Texture2D defaultTexture;

    public string Text
    {
        set
        {
            textMesh.text = value;
        }
    }

    protected bool pushed;

    public static ButtonPlane InitButton(Texture2D contentIcon)
    {
        // The prefab must have children named bg, text, currency and value, and value needs a
        // child whose renderer draws the badge background.
        GameObject buttonGameObject = Instantiate(Resources.Load("PlaneButtons/button_prefab")) as GameObject;
        ButtonPlane button = buttonGameObject.AddComponent<ButtonPlane>();

        button.normalTexture = Loader.GetTexture("PlayerInterface/bg");
        button.activeTexture = Loader.GetTexture("PlayerInterface/bg_");

        GameObject backGameObject = buttonGameObject.transform.FindChild("bg").gameObject;
        button.background = backGameObject.AddComponent<MeshRenderer>();
        // Each button gets its own Material, so the texture and _wesize changes below affect only
        // this button.
        button.background.sharedMaterial = new Material(Resources.Load("shaders/gui/ingame_item_cell") as Shader);
        button.background.sharedMaterial.SetFloat("_wesize", 1.2f);

        if (contentIcon != null)
        {
            button.background.sharedMaterial.mainTexture = contentIcon;
        }
        button.textMesh = buttonGameObject.transform.FindChild("text").GetComponent<TextMesh>();

        GameObject currencyGameObject = buttonGameObject.transform.FindChild("currency").gameObject;
        button.currencyRend = currencyGameObject.AddComponent<MeshRenderer>();
        button.currencyRend.sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));

        button.valueText = buttonGameObject.transform.FindChild("value").GetComponent<TextMesh>();
        button.valueText.text = string.Empty;
        button.valueBG = button.valueText.transform.GetChild(0).renderer;

        button.Text = string.Empty;
        button.Continuously = false;
        // Applies the normal background texture and clears pushed, so a new button starts
        // unpressed.
        button.Release(-1);
        return button;
    }

    void Awake()
    {

    }

    protected System.Action blinkOnPushAction;

    /// <summary>
    /// Adds the intensive overlay and stores onPush. The next Push that isn't blocked by Disabled
    /// runs the callback once through StopBlink and then drops it.
    /// </summary>
    public void StartBlink(System.Action onPush)
    {
        AlwaysCanPush = true;
        blinkOnPushAction = onPush;
        SetLight(true);
    }

    /// <summary>
    /// Push calls this even when no blink is running. In that case it strips any light overlay,
    /// clears AlwaysCanPush and runs no callback.
    /// </summary>
    protected void StopBlink()
    {
        RemoveLight();
        AlwaysCanPush = false;
        if (blinkOnPushAction != null)
        {
            blinkOnPushAction();
        }
        blinkOnPushAction = null;
    }

    /// <summary>
    /// Keeps the button's own material in the first slot and adds one overlay from GUIManager in
    /// the second. Intensive picks the blink material, otherwise the steady light material.
    /// </summary>
    protected void SetLight(bool Intensive)
    {
        if (Intensive)
        {
            background.materials = new Material[] { background.material, GUIManager.Instance.BlinkMaterial };
        }
        else
        {
            background.materials = new Material[] { background.material, GUIManager.Instance.LightMaterial };
        }
    }

    protected void RemoveLight()
    {
        background.materials = new Material[] { background.material };
    }

    public virtual void Push(int id)
    {
        // When Disabled returns true the push has no effect at all: no blink callback, no sound,
        // no texture change. The id argument is not used here.
        if (Disabled != null && Disabled())
            return;

        StopBlink();

        GUISound.PlayClick();

        // The shader takes the pressed look through _bg_tex, while mainTexture keeps the content
        // icon set in InitButton.
        background.sharedMaterial.SetTexture("_bg_tex", activeTexture);
        pushed = true;

        if (actionEvent != null)
        {
            actionEvent();
        }
    }

    public virtual void Release(int id = -1)
    {
        background.sharedMaterial.SetTexture("_bg_tex", normalTexture);
        pushed = false;
    }

    protected virtual void LateUpdate()
    {
        if (NeedShow != null && NeedShow())
        {
            if (LightOn != null)
            {
                if (LightOn() != lightCurrentState)
                {
                    // Flips the state instead of copying it, because it was just found to differ
                    // from LightOn(). A new value of true adds the steady overlay, not the
                    // blinking one.
                    lightCurrentState = !lightCurrentState;
                    if (lightCurrentState)
                    {
                        SetLight(false);
                    }
                    else
                    {
                        RemoveLight();
                    }
                }
            }

            if (pushed && Continuously && actionEvent != null)
                actionEvent();

            ScreenToWorld(Position(), transform);

            if (valueBG != null)
            {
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
                if (currencyImage != null)
                {
                    SwitchRenderer(currencyRend, true);
                    if (currencyRend.sharedMaterial.mainTexture != currencyImage)
                    {
                        currencyRend.sharedMaterial.mainTexture = currencyImage;
                    }

                    // Scales the layout by the camera size. For example, orthographicSize 8 gives
                    // coef 0.5, so a currency icon 1 unit wide pushes the caption 0.2 units left.
                    // A caption 2 units wide puts the icon at x 0.6.
                    float coef = 4f / Camera.main.orthographicSize;
                    float widthCurr = currencyRend.renderer.bounds.size.x * coef;

                    Vector2 widthText = textMesh.renderer.bounds.size;

                    textMesh.transform.localPosition = new Vector3(-widthCurr * 0.4f, -0.7f, -0.01f);
                    currencyRend.transform.localPosition = new Vector3(widthText.x * coef * 0.6f, -0.7f + widthText.y * 0.1f * coef, -0.01f);
                }
                else
                {
                    currencyRend.enabled = false;
                    textMesh.transform.localPosition = new Vector3(0f, -0.7f, -0.01f);
                }
            }
        }
        else
        {
            // Hidden buttons are moved 1000 units up rather than disabled, so LateUpdate keeps
            // running and can bring them back.
            transform.position = Vector3.up * 1000f;
        }
    }

    protected void SwitchRenderer(Renderer rend, bool value)
    {
        // Writes enabled only when it would change.
        if (value != rend.enabled)
            rend.enabled = value;
    }

    /// <summary>
    /// Maps a pixel rectangle onto the orthographic view. For example, orthographicSize 5 means 10
    /// world units of height. On an 800-pixel-high screen, an 80×80 rectangle gets scale 1 on every
    /// axis and is centred at the rectangle's centre with z -1.
    /// </summary>
    public void ScreenToWorld(Rect pos, Transform target)
    {
        float orthoSize = Camera.main.orthographicSize * 2;

        Helper.UpdateLocalScale(target, new Vector3(orthoSize * (pos.width / Screen.height), orthoSize * pos.height / Screen.height, orthoSize * pos.height / Screen.height));

        Vector3 position = Camera.main.ScreenToWorldPoint(new Vector3(pos.center.x, pos.center.y));
        Helper.UpdateLocalPosition(target, new Vector3(position.x, position.y, -1));
    }

    /// <summary>
    /// Only Hard and Soft set an icon. Any other currency type keeps the previous currencyImage,
    /// and the price caption is set in every case.
    /// </summary>
    public void SetupPrice(UsableItem item)
    {
        if (item.CurrencyType == CurrencyEnum.Hard)
            currencyImage = Loader.GetTexture("Shop/hard_ingame");
        if (item.CurrencyType == CurrencyEnum.Soft)
            currencyImage = Loader.GetTexture("Shop/soft_ingame");

        Text = item.Price.ToString();
    }
}
