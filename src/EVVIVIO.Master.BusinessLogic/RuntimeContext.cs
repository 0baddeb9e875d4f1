namespace EVVIVIO.Master.BusinessLogic;

/// <summary>
/// The running server's context; Program resolves it once before the server starts.
/// </summary>
public class RuntimeContext
{
    /// <summary>
    /// The server's offset from UTC in whole hours, the offset a request without a client offset gets.
    /// </summary>
    public static int TimeZoneOffset => TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).Hours;
}
