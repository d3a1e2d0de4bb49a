/*
 * Moves one piece of the shell toward a bone of an avatar. When attached, Update copies the bone's
 * position and rotation every frame. While approaching, it steps at 10 units per second with a
 * random wobble, is kept within 10 units of the bone, and becomes attached when the bone is closer
 * than one step. Without an avatar, base items ease back to their default position plus their
 * starting offset. Non-base items gain a BoxCollider and Rigidbody while detached and lose them
 * when attached.
 */
using UnityEngine;

public class IronShellParts : MonoBehaviour
{
    Vector3 defaultPosition;
    Transform targetBone;

    public AvatarBase avatar;
    public string path;
    public bool baseItem;

    public bool Attached { get; private set; }
    Vector3 randVec;
    /// <summary>
    /// Sets the rest point that base items ease toward while no avatar holds them.
    /// </summary>
    public void MoveDefaulPos(Vector3 newDefaultPosition) { defaultPosition = newDefaultPosition; }
    Vector3 savePos;
    public void SavePos() { savePos = transform.position; }
    public void LoadPos() { transform.position = savePos; }
    /// <summary>
    /// path is resolved with Transform.Find under the avatar. If it finds nothing, targetBone is
    /// null and Update treats the part as detached.
    /// </summary>
    public void AttachAvatar (AvatarBase target)
    {
        Attached = false;
        avatar = target;
        targetBone = target.transform.Find(path);
        if (!baseItem)
        {
            SetRagdoll(false);
        }
    }
    public void DetachAvatar ()
    {
        avatar = null;
        targetBone = null;
        Attached = false;
        if (!baseItem)
        {
            SetRagdoll(true);
        }
    }

    Quaternion awakeRotationDelta;
    Vector3 awakePositionDelta;
    /// <summary>
    /// Captures the starting rotation and local position, which base items use as offsets while
    /// resting.
    /// </summary>
    void Start()
    {
        awakeRotationDelta = transform.rotation;
        awakePositionDelta = transform.localPosition;
    }

    bool isRagdoll = false;
    void Update ()
    {
        if (targetBone == null || avatar == null)
        {
            Attached = false;
            if (baseItem)
            {
                // The factor Time.deltaTime * 10 is about 0.17 at 60 fps, so each frame covers
                // roughly a sixth of the remaining gap.
                transform.position = Vector3.Lerp(transform.position, defaultPosition + awakePositionDelta, Time.deltaTime * 10);
                transform.localRotation = Quaternion.Lerp(transform.localRotation, awakeRotationDelta, Time.deltaTime * 10);
                transform.localScale = Vector3.one;
            }
            return;
        }

        if (Attached)
        {
            transform.rotation = targetBone.rotation;
            transform.position = targetBone.position;
            // The scale is mirrored by the sign of ShootingVector.x; when x is exactly 0, the
            // scale already set is kept.
            if (avatar.ShootingVector.x < 0)
            {
                transform.localScale = -targetBone.localScale;
            }
            if (avatar.ShootingVector.x > 0)
            {
                transform.localScale = targetBone.localScale;
            }
        }
        else
        {
            // The step length is Time.deltaTime * 10, for example about 0.17 units at 60 fps.
            var delta_pos = (targetBone.position - transform.position).normalized * Time.deltaTime * 10;
            var distance = Vector3.Distance( targetBone.position, transform.position );
            // A part 25 units away is moved to exactly 10 units from the bone along the same line.
            if (distance > 10)
            {
                transform.position = targetBone.position - (targetBone.position - transform.position).normalized * 10;
            }
            // Attach is decided on the distance measured before the clamp, once it is shorter than
            // this frame's step.
            if (distance < delta_pos.magnitude)
            {
                Attached = true;
            }
            // randVec drifts as a random walk: a small random nudge is added and the result
            // renormalised, adding up to 2 units per second of wobble.
            randVec = (randVec + UnityEngine.Random.insideUnitSphere * 0.2f).normalized;
            delta_pos += randVec * Time.deltaTime * 2;
            transform.localScale = targetBone.localScale;
            transform.rotation = Quaternion.Lerp(transform.rotation, targetBone.rotation, Time.deltaTime * 3f);
            transform.position += delta_pos;
            if (avatar.ShootingVector.x < 0)
            {
                transform.localScale = -targetBone.localScale;
            }
            if (avatar.ShootingVector.x > 0)
            {
                transform.localScale = targetBone.localScale;
            }
        }
    }

    /// <summary>
    /// isRagdoll stops a repeated call from adding a second collider or rigidbody. Freezing Z keeps
    /// the physics body on the play plane.
    /// </summary>
    void SetRagdoll(bool enable)
    {
        if (isRagdoll == enable)
        {
            return;
        }
        isRagdoll = enable;
        if (enable)
        {
            gameObject.AddComponent<BoxCollider>();
            gameObject.AddComponent<Rigidbody>();
            rigidbody.constraints = RigidbodyConstraints.FreezePositionZ;
        }
        else
        {
            Destroy(collider);
            Destroy(rigidbody);
        }
    }
}
