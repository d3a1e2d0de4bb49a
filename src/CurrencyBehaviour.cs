/*
 * Draws two currency panels in the top bar and makes each a tappable button that opens a bundle
 * tab in the shop. Awake creates the buttons, and Start registers them with the button list of the
 * current scene. LateUpdate recomputes the panel widths, text positions and button rectangles
 * every frame from the screen size, TimerScale and TopSizeScale.
 */
using UnityEngine;

public class CurrencyBehaviour : MonoBehaviour
{

    public float TimerScale { get; set; }
    public float TopSizeScale { get; set; }


    public Renderer softRenderer;
    public Renderer hardRenderer;

    public TextMesh softText;
    public TextMesh hardText;


    private SimpleButton softPlus;
    private SimpleButton hardPlus;

    public void Awake()
    {
        softPlus = SimpleButton.InitButton();
        softPlus.needShow = () =>
        {
            return true;
        };
        softPlus.AnyWindow = true;
        softPlus.actionEvent = () =>
        {
            Shop.Instance.SelectItemTab(Shop.ItemPageEnum.SoftBundles);
        };
        ((Component)this.softPlus).transform.parent = this.transform;
        // While the button is held, the panel material's "_hover" is 0.3; on release it goes back
        // to 0.
        softPlus.PushReleaseAction = (isPush) =>
        {
            softRenderer.material.SetFloat("_hover", isPush ? 0.3f : 0f);
        };



        hardPlus = SimpleButton.InitButton();
        hardPlus.needShow = () =>
        {
            return true;
        };
        hardPlus.AnyWindow = true;
        hardPlus.actionEvent = () =>
        {
            Shop.Instance.SelectItemTab(Shop.ItemPageEnum.HardBundles);
        };
        ((Component)this.hardPlus).transform.parent = this.transform;
        hardPlus.PushReleaseAction = (isPush) =>
        {
            hardRenderer.material.SetFloat("_hover", isPush ? 0.3f : 0f);
        };
    }

    void Start()
    {
        // The buttons are registered only in scenes "map" and "char"; in any other scene they join
        // no button list.
        if (Application.loadedLevelName == "map")
        {
            InputControls.buttons.Add(softPlus);
            InputControls.buttons.Add(hardPlus);
        }
        if (Application.loadedLevelName == "char")
        {
            CharScene.Instance.buttons.Add(softPlus);
            CharScene.Instance.buttons.Add(hardPlus);
        }
    }

    public void LateUpdate()
    {

        // Room for a timer is reserved only on wide screens, sized as TimerScale times screen
        // height.
        var checkTimer = GUIManager.Instance.IsWideScreen ? (int)((float)Screen.height * TimerScale) : 0;

        // Panels start after 37.5% of the width plus the timer plus three panel heights, and share
        // the remaining width equally. At 1920×1080 with TopSizeScale 0.1 and no timer, that is
        // 720 + 324 = 1044 px. widthScaleScreen is then 0.456, and each panel gets 0.228.
        float leftWidthPx = Screen.width * 0.375f + checkTimer + TopSizeScale * (float)Screen.height * 3;
        float widthScaleScreen = 1 - leftWidthPx / Screen.width;

        float panelHeightScreenPx = Screen.height * TopSizeScale;


        float softWidthPercent = 0.5f;
        float hardWidthPercent = 0.5f;

        float softWidthScaleScreen = widthScaleScreen * softWidthPercent;
        float hardWidthScaleScreen = widthScaleScreen * hardWidthPercent;

        softRenderer.material.SetFloat("_offsetx", 0);
        softRenderer.material.SetFloat("_shirina", softWidthScaleScreen);
        // The second panel's shader offset equals the first panel's width, which places the two
        // side by side.
        hardRenderer.material.SetFloat("_offsetx", softWidthScaleScreen);
        hardRenderer.material.SetFloat("_shirina", hardWidthScaleScreen);

        softText.text = WebClient.Instance.CharacterData.Currency[CurrencyEnum.Hard].ToString();
        hardText.text = WebClient.Instance.CharacterData.Currency[CurrencyEnum.Soft].ToString();

        float yPos = Screen.height - Screen.height * TopSizeScale * 0.55f;

        Helper.ScreenToLocal(this.softText.transform, new Rect(leftWidthPx + Screen.width * hardWidthScaleScreen * 0.5f - panelHeightScreenPx * 0.25f, yPos, Screen.height * TopSizeScale, Screen.height * TopSizeScale), 3f);
        // These Position delegates capture this frame's local values and are replaced on every
        // frame.
        this.softPlus.Position = () =>
        {
            return new Rect(leftWidthPx + Screen.width * hardWidthScaleScreen, Screen.height - panelHeightScreenPx, Screen.width * softWidthScaleScreen, panelHeightScreenPx);
        };

        Helper.ScreenToLocal(this.hardText.transform, new Rect(leftWidthPx + Screen.width * hardWidthScaleScreen + Screen.width * softWidthScaleScreen * 0.5f - panelHeightScreenPx * 0.25f, yPos, Screen.height * TopSizeScale, Screen.height * TopSizeScale), 3f);
        this.hardPlus.Position = () =>
        {
            return new Rect(leftWidthPx, Screen.height - panelHeightScreenPx, Screen.width * hardWidthScaleScreen, panelHeightScreenPx);
        };
    }
}
