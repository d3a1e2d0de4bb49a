/*
 * Every frame, also in the editor, sizes the background from the text's size in local units: width
 * plus 2 and height times 1.3. So 4×1 text gives a 6×1.3 background.
 */
using UnityEngine;

namespace CustomBehaviour {
    [ExecuteInEditMode]
    public class AutoScaleBackground : MonoBehaviour {
        public TextMesh Text;
        public Transform Bg;

        void Start() {

        }

        // Update is called once per frame
        void Update() {
            Vector3 bound = Text.renderer.bounds.size;
            bound.x /= Text.transform.lossyScale.x;
            bound.y /= Text.transform.lossyScale.y;
            bound.z /= Text.transform.lossyScale.z;
            var scale = new Vector3(bound.x + 2, bound.y * 1.3f, 1f);
            Bg.localScale = scale;
        }
    }
}
