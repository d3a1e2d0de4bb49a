/// <summary>
/// The engine joint component a ragdoll bone uses.
/// </summary>
public enum JointTypeEnum
{
    CharacterJoint,
    ConfigurableJoint
}
