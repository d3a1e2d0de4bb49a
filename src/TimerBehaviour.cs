/*
 * Displays text from a prefab and is driven by callbacks from its creator: NeedShow decides
 * visibility, Text supplies the string and Position gives the screen rectangle. Each LateUpdate
 * either places the object or moves it 1000 units up.
 */
using UnityEngine;

class TimerBehaviour : MonoBehaviour
{
    public GetRect Position;
    public GetBool NeedShow;

    public GetStr Text;

    public TextMesh textMesh;

	public static TimerBehaviour Init()
	{
		GameObject go = Instantiate(Resources.Load("PlaneButtons/timer")) as GameObject;
		return go.GetComponent<TimerBehaviour>();
	}

    void LateUpdate()
    {
        if (!GUIManager.Instance.HideInterface && NeedShow != null && NeedShow())
        {
            // обновление состояния
            textMesh.text = Text();

            Helper.ScreenToWorld(transform, Position(), -0.99f);
            // Guards the division below. The text's x scale becomes y divided by x, times 0.7,
            // against the parent's scale.
            if (transform.localScale.x != 0)
            {
                Vector3 textScale = new Vector3(transform.localScale.y / transform.localScale.x, 1, 1) * 0.7f;
                Helper.UpdateLocalScale(textMesh.transform, textScale);
            }
        }
        else
        {
            transform.position = Vector3.up * 1000;
        }
    }

    public delegate bool GetBool();
    public delegate Rect GetRect();
    public delegate string GetStr();
    public delegate int GetInt();
}
