namespace EVVIVIO.Master.Infrastructure.Http;

/// <summary>
/// What to do with an X-Forwarded-For chain that passed an untrusted proxy.
/// </summary>
public enum XForwardedForMitigationMode
{
    Disabled,
    RemoveHeader,
    RejectRequest
}
