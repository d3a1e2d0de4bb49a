/// <summary>
/// "key".L() is the same as L._("key").
/// </summary>
public static class StringExtention
{
    public static string L(this string key, params object[] args)
    {
        return global::L._(key, args);
    }
}
