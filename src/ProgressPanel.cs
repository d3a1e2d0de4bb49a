/*
 * Inspector references for a progress display's icon, bar and text; no behavior.
 */
using UnityEngine;

public class ProgressPanel : MonoBehaviour {

    public Renderer Icon;
    public Renderer Bar;
    public TextMesh Text;
}
