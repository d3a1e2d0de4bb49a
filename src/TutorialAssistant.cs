/*
 * Singleton on-screen helper that shows a character picture beside a speech bubble holding a
 * localised tutorial phrase, on the left or right of the screen. Draw picks the side, phrase id
 * and text placement, restarts the fade and records the current scene. OnGUI then fades the
 * assistant in and lays it out on each GUI pass, and DrawText places the bubble and its pointer
 * arrow. Setting NeedDraw to false starts a fade-out, and loading another level hides the
 * assistant at once.
 */
using UnityEngine;

class TutorialAssistant : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; TutorialMain calls Draw through it, so this component must already be awake.
    /// </summary>
    public static TutorialAssistant instance;
    Rect prevRect;

    bool needDraw;
    public bool NeedDraw
    {
        get { return needDraw; }
        set
        {
            if (needDraw != value)
            {
                // Showing restarts the fade at 0; hiding starts it at 1 so OnGUI can count it
                // down.
                alphaProgress = value ? 0 : 1;
                needDraw = value;
            }
        }
    }

    public enum PositionEnum
    {
        Left,
        Right,
    }
    
    PositionEnum position;
    
    public enum PositionTextEnum
    {
        Top,
        Center
    }

    PositionTextEnum text_pos;

    string text;
    string sceneName;
    
    float alphaProgress;
    float bottomSpace;

    Texture2D CloudArrowTexture
    {
        get
        {
            return Loader.GetTexture(text_pos == PositionTextEnum.Center ? (position == PositionEnum.Left ? "arr" : "arr_") : (position == PositionEnum.Left ? "arr_d" : "arr_d_"));
        }
    }
    
    void Awake()
    {
        instance = this;
    }
    
    public void Draw(PositionEnum pos, int id, float bottom)
    {
        // The other overload resets bottomSpace to 0, so the offset has to be set after it.
        Draw(pos, id, PositionTextEnum.Center);
        bottomSpace = bottom;
    }

    public void Draw(PositionEnum position, int id, PositionTextEnum textpos = PositionTextEnum.Center)
    {
        alphaProgress = 0;
        bottomSpace = 0;
        this.position = position;
        this.text_pos = textpos;
        NeedDraw = true;
        sceneName = Application.loadedLevelName;
        // The phrase key is built from the id, e.g. id 250 gives tutorial_phrase_250.
        text = L._("tutorial_phrase_" + id);
    }

    void OnGUI()
    {
        GUI.depth = -10;
        // While a message is open this branch is skipped and the one below lowers alphaProgress,
        // so the assistant fades in again once the message closes.
        if (NeedDraw && !GUIManager.Instance.message.IsOpened)
        {
            GUIPlus.CheckFonts();
            if (sceneName != Application.loadedLevelName)
            {
                // A level change hides the assistant with no fade-out, because alphaProgress is
                // zeroed after the NeedDraw setter has set it to 1.
                NeedDraw = false;
                alphaProgress = 0;
                return;
            }
            if (alphaProgress < 1)
            {
                GUI.color = Color.white * alphaProgress;
                // alphaProgress grows by Time.deltaTime on each OnGUI call and tints everything
                // drawn after it.
                alphaProgress = Mathf.Clamp01(alphaProgress + Time.deltaTime);
            }
            GUILayout.BeginArea(GUIPlus.ScreenRect);
            GUILayout.BeginHorizontal();
            if (position == PositionEnum.Left)
            {
                GUILayout.BeginVertical(GUILayout.Width(Screen.height * 0.3f));
                GUILayout.FlexibleSpace();

                var rect = GUILayoutUtility.GetRect(Screen.height * 0.3f, Screen.height * 0.6f);
                
                GUI.DrawTexture(rect,Loader.GetTexture("Assistant"));

                GUILayout.Space(bottomSpace);

                GUILayout.EndVertical();

                GUILayout.BeginVertical();

                DrawText();

                GUILayout.EndVertical();

                GUILayout.FlexibleSpace();
            }

            else if (position == PositionEnum.Right)
            {
                GUILayout.FlexibleSpace();

                

                GUILayout.BeginVertical();

                DrawText();

                GUILayout.EndVertical();

                GUILayout.BeginVertical(GUILayout.Width(Screen.height * 0.3f));

                GUILayout.FlexibleSpace();

               
                
                var rect = GUILayoutUtility.GetRect(Screen.height * 0.3f, Screen.height * 0.6f);

                // Moving x to the right edge and negating the width mirrors the picture
                // horizontally, e.g. x 100 and width 200 become x 300 and width -200.
                rect.x += rect.width;
                rect.width *= -1;
                
                GUI.DrawTexture(rect, Loader.GetTexture("Assistant"));

                GUILayout.Space(bottomSpace);

                GUILayout.EndVertical();
            }
            
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }
        else if (alphaProgress > 0)
        {
            // Only counts the fade down; nothing is drawn in this branch.
            GUI.color = Color.white * alphaProgress;
            alphaProgress = Mathf.Clamp01(alphaProgress - Time.deltaTime);
        }

        GUI.color = Color.white;
    }

    void DrawText()
    {
        var textStyle = new GUIStyle("center")
        {
            wordWrap = true
        };

        textStyle.normal.textColor = Color.black;
        textStyle.padding = GUIPlus.GetOffset(Screen.height * 0.02f);
        textStyle.normal.background = Loader.GetTexture("assistant_text_bg");
        textStyle.border = new RectOffset(3, 3, 3, 3);

        var rect = GUILayoutUtility.GetRect(Screen.height * 0.6f, Screen.height * 0.3f);
        rect.height = textStyle.CalcHeight(new GUIContent(text), rect.width);
        if (text_pos == PositionTextEnum.Center)
        {
            // Centred placement, e.g. screen height 1000, text height 100, no bottom space: y =
            // 520 - 50 = 470, so the bubble's middle sits at 52% of the screen.
            rect.y = Screen.height * 0.52f - rect.height / 2 - bottomSpace;
        }
        else
        {
            // Top placement puts the bubble's lower edge at 44% of screen height, raised by
            // bottomSpace.
            rect.y = Screen.height * 0.44f - rect.height - bottomSpace;
        }


        var cloudRect = new Rect();
        if (text_pos == PositionTextEnum.Center)
        {
            cloudRect = new Rect(0, 0, Screen.height * 0.05f, Screen.height * 0.05f);

            if (position == PositionEnum.Left)
            {
                // A square arrow, 5% of screen height, sits just outside the bubble's side nearest
                // the assistant and overlaps it by 5% of its own width.
                cloudRect.x = rect.x - cloudRect.width + cloudRect.width * 0.05f;
            }
            else
            {
                cloudRect.x = rect.xMax - cloudRect.width * 0.05f;
            }

            cloudRect.y = rect.center.y - cloudRect.height * 0.5f;
        }
        else
        {
            cloudRect = new Rect(0, 0, Screen.height * 0.1f, Screen.height * 0.05f);
            if (position == PositionEnum.Left)
            {
                // In top placement a 2:1 arrow hangs below the bubble, overlapping it by 10% of
                // its height, inset half its width from the left or one and a half widths from the
                // right.
                cloudRect.x = rect.x + cloudRect.width*0.5f;
            }
            else
            {
                cloudRect.x = rect.xMax - cloudRect.width * 1.5f;
            }

            cloudRect.y = rect.yMax - cloudRect.height * 0.1f;
        }

        GUI.Label(rect, text, textStyle);
       
        
        GUI.DrawTexture(cloudRect,CloudArrowTexture);
    }
}
