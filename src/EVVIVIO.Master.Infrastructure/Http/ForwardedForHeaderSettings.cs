namespace EVVIVIO.Master.Infrastructure.Http;

/// <summary>
/// Trusted reverse proxies: addresses in KnownProxies and IPv4 ranges in "address/prefix" form in
/// KnownNetworks.
/// </summary>
public class ForwardedForHeaderSettings
{
    public XForwardedForMitigationMode MitigationMode { get; set; }

    public List<string> KnownProxies { get; set; } = new();

    public List<string> KnownNetworks { get; set; } = new();
}
