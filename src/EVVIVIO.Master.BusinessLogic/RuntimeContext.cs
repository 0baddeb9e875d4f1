namespace EVVIVIO.Master.BusinessLogic;

/// <summary>
/// The running server's context; Program resolves it once before the server starts.
/// </summary>
public class RuntimeContext
{
}
