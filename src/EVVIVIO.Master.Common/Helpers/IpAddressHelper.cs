using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;

namespace EVVIVIO.Master.Common.Helpers;

/// <summary>
/// The client address of a request or hub call, for audit records; empty when unknown. Behind a
/// trusted proxy the forwarded-headers middleware has already put the client address in place.
/// </summary>
public static class IpAddressHelper
{
    public static string Get(HttpRequest request)
        => Format(request?.HttpContext.Connection.RemoteIpAddress);

    public static string GetFromSignalR(HubCallerContext context)
        => Format(context?.GetHttpContext()?.Connection.RemoteIpAddress);

    private static string Format(IPAddress? address)
    {
        if (address == null)
        {
            return string.Empty;
        }

        return (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
    }
}
