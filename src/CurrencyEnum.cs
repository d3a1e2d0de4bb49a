/// <summary>
/// Currency ids as the server sends them (the "currency" and "content_id" attributes).
/// </summary>
public enum CurrencyEnum
{
    Soft = 1,
    Hard = 2
}
