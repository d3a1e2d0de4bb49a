/*
 * Every frame, also in the editor, places two objects on either side of a text mesh. It first
 * divides the world bounds by lossy scale to get the text's width in local units.
 */
using UnityEngine;

namespace CustomBehaviour {
    [ExecuteInEditMode]
    public class AutoPlaceProgress : MonoBehaviour {
        public GameObject Left;
        public GameObject Right;
        public TextMesh Text;

        void Start() {

        }

        // Update is called once per frame
        void Update() {
            var bound = Text.renderer.bounds.size;
            bound.x /= Text.transform.lossyScale.x;
            bound.y /= Text.transform.lossyScale.y;
            bound.z /= Text.transform.lossyScale.z;
            // For width 6 and Left scale 1, Left sits at 3 − 0.5 + 0.4 = 2.9; Right with scale 1
            // sits at −3 − 0.5 − 0.4 = −3.9.
            Left.transform.localPosition = new Vector3(bound.x / 2 - Left.transform.localScale.x / 2 + 0.4f, 0.2f, 0);
            Right.transform.localPosition = new Vector3(-bound.x / 2 - Right.transform.localScale.x / 2 - 0.4f, 0.2f, 0);
        }
    }
}
