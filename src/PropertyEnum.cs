/// <summary>
/// Player property keys; a key's name is the property's string key (PropertyEnum.Gun is "Gun").
/// </summary>
public enum PropertyEnum
{
    Gun
}
