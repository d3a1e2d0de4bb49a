/*
 * Provides a single animated modal dialog. A Message holds a draw callback for its body, optional
 * buttons, an optional fixed size, and the screen point it grows from. MessageBox keeps one
 * current message; each Add method sets its mode flags (isWindow, noCancel, rateUsStyle) and opens
 * it. Update must run every frame to move progress between 0 and 1, and Hide only starts the
 * closing animation. Draw uses GUI and GUILayout, so it must be called from OnGUI. It scales and
 * fades the dialog by progress around the grow point.
 */
using UnityEngine;
using System;

public class Message
{
    public class Button
    {
        public bool isGreen;
        /// <summary>
        /// This runs when the button is clicked. MessageBox then hides the dialog unless the action
        /// replaced the current message.
        /// </summary>
        public System.Action Action;
        public GUIContent Content;

        public Button(string text, System.Action action, bool isGreen = false)
            : this(new GUIContent(text), action, isGreen)
        {
        }

        public Button(GUIContent content, System.Action action, bool isgreen = false)
        {
            Content = content;
            Action = action;
            isGreen = isgreen;
        }
    }

    public System.Action drawAction;
    public Vector2 GrowPosition;
    public Button[] Buttons;
    public Vector2 size;

    public Message()
    {
        // Captured once at construction, so the open animation grows from wherever the cursor or
        // touch was when the message was created.
        GrowPosition = GetCursorPos();
    }

    public Message(string text)
        : this()
    {
        // The text is captured by the lambda and drawn with word wrap between two gaps, each 4% of
        // screen height.
        drawAction = () =>
            {
                GUILayout.Space(Screen.height * 0.04f);
                GUILayout.Label(text, new GUIStyle("normalized") { wordWrap = true });
                GUILayout.Space(Screen.height * 0.04f);
            };
    }

    public Message(string text, Vector2 size, params Button[] buttons) : this(text)
    {
        this.Buttons = buttons;
        this.size = size;
    }

    public Message(string text, params Button[] buttons)
        : this(text)
    {
        this.Buttons = buttons;
    }

    public Message(System.Action draw, params Button[] buttons)
        : this()
    {
        drawAction = draw;
        this.Buttons = buttons;
    }

    public Message(System.Action draw, Vector2 size)
        : this()
    {
        drawAction = draw;
        this.size = size;
    }

    Vector2 GetCursorPos()
    {
        // Mouse y is flipped because Input uses a bottom-left origin while GUI uses top-left. A
        // zero mouse position falls through to the first touch, then to the screen centre.
        if (Input.mousePosition != Vector3.zero)
        {
            return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        }
        if (Input.touchCount > 0)
        {
            return Input.touches[0].position;
        }
        return GUIPlus.ScreenCenter;
    }
}

public class MessageBox
{
    Message mes;
    float progress;
    bool inProgress;
    bool noCancel;
    bool isWindow;
    GUIStyle rateUsStyle;
    Rect buttonRect;
    public bool IsOpened
    {
        get;
        private set;
    }

    public void AddMessage(string text)
    {
        rateUsStyle = null;
        isWindow = false;
        AddMessage(new Message(text));
    }

    /// <summary>
    /// isWindow is left as the previous call set it, so the wrappers set it before calling this.
    /// Cancel is re-enabled and any custom style is cleared.
    /// </summary>
    public void AddMessage(Message message)
    {
        rateUsStyle = null;
        this.noCancel = false;
        IsOpened = true;
        inProgress = true;
        mes = message;
    }

    public void AddShopMessage(string text, Texture2D image, string okText, System.Action okAction)
    {
        rateUsStyle = null;
        isWindow = false;
        System.Action action = () =>
            {
                GUILayout.Label(text, "normalized");
                Rect r = GUILayoutUtility.GetRect(new GUIContent(), "center", GUILayout.Height(GUIPlus.FontSizeBig * 2));
                GUI.DrawTexture(r, image, ScaleMode.ScaleToFit);
                GUILayout.Space(GUIPlus.FontSizeNormal * 0.5f);
            };
        var message = new Message(action, new Message.Button(okText, okAction, true));
        AddMessage(message);
    }
    public void AddMessage(string text, System.Action action)
    {
        rateUsStyle = null;
        isWindow = false;
        AddMessage(new Message(text, new Message.Button("ok".L(), action)));
    }

    public void AddTextWindow(System.Action draw, Vector2 size)
    {
        rateUsStyle = null;
        isWindow = true;
        AddMessage(new Message(draw, size));
    }

    /// <summary>
    /// The Cancel button is not drawn for this message, so only its own buttons or a Hide from code
    /// can close it.
    /// </summary>
    public void AddMessageNoCancel(Message message)
    {
        isWindow = false;
        IsOpened = true;
        inProgress = true;
        mes = message;
        this.noCancel = true;
        rateUsStyle = null;
    }

    /// <summary>
    /// The given style replaces the message_box frame and selects a larger default area. With no
    /// buttons, no OK button is drawn either.
    /// </summary>
    public void AddMessageStyle(Message message, GUIStyle style)
    {
        isWindow = false;
        IsOpened = true;
        inProgress = true;
        mes = message;
        this.noCancel = true;
        rateUsStyle = style;
    }

    /// <summary>
    /// Shows the callback as a window with no buttons, no frame and the full screen as its area.
    /// </summary>
    public void AddBundleWindow(Action act)
    {
        isWindow = true;
        AddMessage(new Message(act));
    }

    public void Update()
    {
        // Progress moves 5 units per second, so opening or closing takes 0.2 s. At 60 fps that is
        // about 0.083 per frame, or about 12 frames. IsOpened turns false only when a close has
        // fully faded out.
        progress = Mathf.Clamp01(progress + (inProgress ? 1 : -1) * Time.deltaTime * 5);
        if (progress == 0 && !inProgress)
            IsOpened = false;
    }

    public void Hide(bool instant = false)
    {
        inProgress = false;
        // An instant hide skips the fade-out. A normal hide leaves IsOpened true until Update
        // reaches 0.
        if (instant)
            IsOpened = false;
    }

    public void Draw()
    {
        // Nearly invisible frames are skipped. This also means nothing is drawn on the first
        // frames of opening, until progress passes 0.05.
        if (!IsOpened || progress <= 0.05f)
            return;            
        GUI.color = Color.white * progress;
        GUIStyle boxStyle = new GUIStyle();
        boxStyle.padding = GUIPlus.GetOffset(Screen.height * 0.02f);
        GUIStyle labelStyle = new GUIStyle("message_box");
        labelStyle.padding = GUIPlus.GetOffset(Screen.height * 0.04f);
        GUILayoutOption[] buttonOptions = new GUILayoutOption[] { GUILayout.Height(Screen.height * 0.08f), GUILayout.Width(Screen.height * 0.25f) };
        // The matrix is saved because ScaleAroundPivot changes GUI.matrix; it is restored at the
        // end so later GUI code is not scaled.
        Matrix4x4 m = GUI.matrix;
        GUIUtility.ScaleAroundPivot(Vector2.one * progress, mes.GrowPosition);
        if (isWindow)
        {
            // Window mode draws only the callback. It has no frame or buttons and fills the screen
            // unless the message sets a size.
            Rect rect = GUIPlus.GetCenterRect(Screen.width, Screen.height);
            if (mes.size != Vector2.zero)
            {
                rect = GUIPlus.GetCenterRect(mes.size.x, mes.size.y);
            }
            GUILayout.BeginArea(rect);
            mes.drawAction();
            GUILayout.EndArea();
        }
        else
        {
            Rect rect;
            // The default box is 0.7 by 0.5 screen heights, or 0.95 by 0.65 with a custom style. A
            // non-zero message size overrides both.
            if (rateUsStyle == null)
            {
                rect = GUIPlus.GetCenterRect(Screen.height * 0.7f, Screen.height * 0.5f);
            }
            else
            {
                rect = GUIPlus.GetCenterRect(Screen.height * 0.95f, Screen.height * 0.65f);
                
            }
            if (mes.size != Vector2.zero)
            {
                rect = GUIPlus.GetCenterRect(mes.size.x, mes.size.y);
            }
            GUILayout.BeginArea(rect, string.Empty, boxStyle);
            GUILayout.FlexibleSpace();

            GUILayout.BeginVertical(string.Empty, rateUsStyle == null ? labelStyle : rateUsStyle, GUILayout.MinHeight(Screen.height * 0.3f));

            mes.drawAction();
            GUILayout.BeginHorizontal();
            // With no buttons, a plain message gets a centred OK button that just hides it.
            if (mes.Buttons == null || mes.Buttons.Length == 0)
            {
                if (rateUsStyle == null)
                {
                    GUI.enabled = true;
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    if (GUISound.Button("ok".L(), buttonOptions))
                    {
                        Hide();
                    }
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
            }
            else
            {
                if (!noCancel)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    if (GUISound.Button("cancel".L(), buttonOptions))
                    {
                        Hide();
                    }
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
                // The message's own buttons are disabled while a web request is in flight.
                // GUI.enabled is reset to true afterwards so later controls are not left disabled.
                GUI.enabled = !WebClient.Instance.RequestInProgress;
                foreach (var button in mes.Buttons)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    GUIStyle s = new GUIStyle("green_button");
                    s.padding = new RectOffset();
                    // The green style's padding is reset, keeping only a top offset of a fifth of
                    // its font size.
                    s.padding.top = s.fontSize / 5;
                    if (GUISound.Button(button.Content, button.isGreen ? s : "button", buttonOptions))
                    {
                        // The action runs before Hide, so it can replace the message; Hide only
                        // starts a close when the message was not replaced.
                        Message current = mes;
                        button.Action();
                        if (mes == current)
                            Hide();
                    }
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
                GUI.enabled = true;
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();

            GUILayout.EndArea();
        }
        GUI.matrix = m;
        GUI.color = Color.white;
    }
}
