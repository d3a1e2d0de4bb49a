/*
 * Draws this camera's view volume as a black gizmo at the transform's position and rotation with
 * unit scale, then restores the previous gizmo matrix.
 */
using UnityEngine;

public class CameraDrawGizmo : MonoBehaviour {
    public virtual void OnDrawGizmos() {
        float aspect = (float)Screen.width / (float)Screen.height;
        Gizmos.color = Color.black;
        Matrix4x4 temp = Gizmos.matrix;
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        if (camera.orthographic) {
            float spread = camera.farClipPlane - camera.nearClipPlane;
            float center = (camera.farClipPlane + camera.nearClipPlane) * 0.5f;
            // The box is centred halfway between the clip planes, so near 1 and far 11 give centre
            // 6 and depth 10. Its width uses the screen's aspect, not the camera's.
            Gizmos.DrawWireCube(new Vector3(0, 0, center), new Vector3(camera.orthographicSize * 2 * aspect, camera.orthographicSize * 2, spread));
        } else {
            Gizmos.DrawFrustum(Vector3.zero, camera.fieldOfView, camera.farClipPlane, camera.nearClipPlane, camera.aspect);
        }
        Gizmos.matrix = temp;
    }
}
