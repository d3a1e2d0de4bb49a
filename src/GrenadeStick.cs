/*
 * Turns the button into a thumb stick for aiming and throwing grenades. Push records the touch id
 * and marks the grenade as in hand. While pressed, LateUpdate drags the content knob with the
 * touch, clamped to half the button height, and feeds the normalized direction to
 * Soul.ShootingVector. Release for the same touch throws the grenade if the stick was pulled past
 * half its radius, and otherwise just puts the grenade away.
 */
using UnityEngine;

public class GrenadeStick : ButtonPlane
{
    protected Renderer content;

    /// <summary>
    /// Id of the touch that started the press. Only a Release with this id ends it.
    /// </summary>
    private int pushId;

    /// <summary>
    /// No currency renderer is created, because the overridden LateUpdate never lays one out. Both
    /// textures are the same image, so pressing does not change the background.
    /// </summary>
    public static GrenadeStick InitButton()
    {
        GameObject buttonGameObject = Instantiate(Resources.Load("PlaneButtons/button_prefab")) as GameObject;
        GrenadeStick button = buttonGameObject.AddComponent<GrenadeStick>();
        buttonGameObject.name = "grenade_throw";

        button.normalTexture = Loader.GetTexture("PlayerInterface/stick_fon");
        button.activeTexture = Loader.GetTexture("PlayerInterface/stick_fon");

        GameObject backGameObject = buttonGameObject.transform.FindChild("bg").gameObject;
        button.background = backGameObject.AddComponent<MeshRenderer>();
        button.background.sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));

        GameObject contentGameObject = buttonGameObject.transform.FindChild("content").gameObject;
        button.content = contentGameObject.AddComponent<MeshRenderer>();
        button.content.sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
        button.content.sharedMaterial.mainTexture = Loader.GetTexture("PlayerInterface/stick_grenade");
        button.content.transform.localScale = Vector3.one;

        button.textMesh = buttonGameObject.transform.FindChild("text").GetComponent<TextMesh>();

        button.valueText = buttonGameObject.transform.FindChild("value").GetComponent<TextMesh>();
        button.valueText.text = string.Empty;
        button.valueText.transform.localScale = Vector3.one * 0.7f;
        button.valueBG = button.valueText.transform.GetChild(0).renderer;

        button.Text = string.Empty;
        button.Continuously = false;

        button.Release();
        return button;
    }

    public override void Push(int id)
    {
        // Unlike the base Push, there is no Disabled check, click sound, blink stop or
        // actionEvent.
        pushId = id;
        pushed = true;
        background.sharedMaterial.mainTexture = activeTexture;

        Soul.Instance.IsGrenageInHand = true;
    }

    public override void Release(int id = -1)
    {
        // Release with -1, as InitButton uses it, only resets the texture. A different touch id
        // leaves the press active.
        if (id == -1)
        {
            background.sharedMaterial.mainTexture = normalTexture;
        }

        if (pushed && id == pushId)
        {
            background.sharedMaterial.mainTexture = normalTexture;

            if (TouchHelper.Instance != null && Position != null)
            {
                Vector2 direction = TouchHelper.Instance.GetTouchInfo(pushId).Direction;
                float radius = Position().height * 0.5f;
                direction.y *= -1;
                // Clamps the drag to the knob radius and normalises it. For example, a radius of
                // 50 and a drag of (30, -40) become (0.6, 0.8) with magnitude 1, which throws. A
                // drag of (10, 0) gives 0.2, and no throw happens.
                direction = Vector2.ClampMagnitude(direction, radius) / radius;

                if (direction.magnitude > 0.5f)
                {
                    Soul.Instance.GrenadeThrow(direction);
                }
            }
            pushed = false;
            Soul.Instance.IsGrenageInHand = false;
        }
    }

    protected override void LateUpdate()
    {
        // NeedShow, Position, Value and, while pressed, TouchHelper are used without null checks,
        // so all must be set.
        if (NeedShow())
        {
            Rect r = Position();
            ScreenToWorld(r, transform);

            if (pushed)
            {
                Vector2 direction = TouchHelper.Instance.GetTouchInfo(pushId).Direction;
                // Clamps the drag in pixels so the knob stays within half the button height of its
                // centre, and draws it at z -2.
                direction = Vector2.ClampMagnitude(direction, r.height * 0.5f);
                direction.y *= -1;

                r.x += direction.x;
                r.y += direction.y;

                Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(r.center.x, r.center.y));
                pos = new Vector3(pos.x, pos.y, -2);
                if (pos != content.transform.position)
                    content.transform.position = pos;
                Soul.Instance.ShootingVector = direction.normalized;
            }
            else
            {
                content.transform.localPosition = new Vector3(0, 0, -2);
            }

            valueText.text = Value();
        }
        else
        {
            transform.position = Vector3.up * 1000f;
        }
    }
}
