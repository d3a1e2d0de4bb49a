/*
 * Tests one ButtonPlane at a fixed 100 px square, subscribing to touch events so that any touch
 * release calls Release(-1) on every button.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestGUI : MonoBehaviour
{

    List<ButtonPlane> buttons;
    void Start()
    {
        TouchHelper.Instance.OnTouchDownEvent += OnDown;
        TouchHelper.Instance.OnDragEvent += OnMove;
        TouchHelper.Instance.OnTouchUpEvent += OnUp;
        buttons = new List<ButtonPlane>();
        var okButton = ButtonPlane.InitButton(Loader.GetTexture("ok_icon"));
        okButton.Position = delegate()
        {
            return new Rect(100, 100, 100, 100);
        };
        okButton.currencyImage = Loader.GetTexture("money_dollar_square");
        buttons.Add(okButton);
    }

    void OnDown(Vector2 pos, int id)
    {
    }

    void OnMove(Vector2 pos, int id)
    {
    }

    void OnUp(Vector2 pos, int id)
    {
        foreach (var x in buttons)
        {
            x.Release(-1);
        }
    }

    void Update()
    {
        // Every frame, the first button's text is set to the whole seconds since start; for
        // example, 12.7 s shows as "12".
        buttons[0].Text = ((int)Time.time).ToString();
    }
}
