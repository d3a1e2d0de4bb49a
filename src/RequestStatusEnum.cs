/// <summary>
/// The status attribute of the web server's &lt;result&gt; reply: 0 is OK, other values are the
/// server's per-request error codes. The negative values are the client's own (no reply at all).
/// </summary>
public enum RequestStatusEnum
{
    Ok = 0,
    status_ok = Ok,
    /// <summary>
    /// Register: the device already has an account, so logging in again picks it up.
    /// </summary>
    status_error = 1,

    ErrorInRequest = -1,
    BadRequest = -2
}
