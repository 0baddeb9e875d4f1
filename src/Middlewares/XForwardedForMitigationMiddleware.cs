/*
 * Checks the X-Forwarded-For chain against configured trusted proxies before the request goes
 * further. Every hop after the first entry, plus the TCP peer itself, must be a known proxy IP or
 * lie inside a known IPv4 CIDR network. When an untrusted hop is found, the middleware logs a
 * warning and writes an audit record. Depending on MitigationMode, it then either ends the request
 * with 403 or strips the header so later code sees only the connection IP.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Infrastructure.Http;

namespace Master.Middlewares;

public class XForwardedForMitigationMiddleware {
    private RequestDelegate _next;
    /// <summary>
    /// Read once from options at construction, so settings changes are not picked up by this
    /// instance.
    /// </summary>
    private readonly ForwardedForHeaderSettings _settings;

    public XForwardedForMitigationMiddleware(RequestDelegate next, IOptions<ForwardedForHeaderSettings> settingsOptions) {
        _next = next;
        _settings = settingsOptions.Value;
    }

    public async Task InvokeAsync(HttpContext context, ILogger<XForwardedForMitigationMiddleware> logger, IAuditService auditService) {
        // Disabled mode, or a request without the header, goes straight to the next middleware.
        if (_settings.MitigationMode != XForwardedForMitigationMode.Disabled
            && context.Request.Headers.TryGetValue("X-Forwarded-For", out var xForwardedForHeaderValues)) {
            var untrustedProxy = FindUntrustedProxy(context, xForwardedForHeaderValues.ToString());
            if (untrustedProxy != null) {
                var remoteIp = context.Connection.RemoteIpAddress?.ToString() ?? string.Empty;
                // Reject mode stops the pipeline with 403; any other enabled mode continues below.
                if (_settings.MitigationMode == XForwardedForMitigationMode.RejectRequest) {
                    logger.LogWarning("X-Forwarded-For chain contains untrusted proxy {UntrustedProxy}. Header value: {HeaderValue}. Request rejected.", untrustedProxy, xForwardedForHeaderValues.ToString());
                    await auditService.AddAuditRecordAnywayAsync(new AuditRecord(remoteIp, LoggableAction.Login, "LogIn", $"X-Forwarded-For chain contains untrusted proxy {untrustedProxy}. Header: {xForwardedForHeaderValues}. Request rejected.", remoteIp));
                    context.Response.StatusCode = StatusCodes.Status403Forbidden;
                    return;
                }

                logger.LogWarning("X-Forwarded-For chain contains untrusted proxy {UntrustedProxy}. Header value: {HeaderValue}. Header removed, using TCP connection IP.", untrustedProxy, xForwardedForHeaderValues.ToString());
                await auditService.AddAuditRecordAnywayAsync(new AuditRecord(remoteIp, LoggableAction.Login, "LogIn", $"X-Forwarded-For chain contains untrusted proxy {untrustedProxy}. Header: {xForwardedForHeaderValues}. Header removed, using TCP connection IP.", remoteIp));
                // After removal, later middleware sees the request as if no forwarding header had
                // been sent.
                context.Request.Headers.Remove("X-Forwarded-For");
            }
        }

        await _next(context);
    }

    /// <summary>
    /// Returns the first untrusted hop as text, or null if the whole chain is trusted.
    /// </summary>
    private string FindUntrustedProxy(HttpContext context, string headerValue) {
        var ips = headerValue.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        for (var i = 1; i < ips.Length; i++) {
            if (!IPAddress.TryParse(ips[i], out var ip) || !IsTrustedProxy(ip)) {
                return ips[i];
            }
        }

        var remoteIp = context.Connection.RemoteIpAddress;
        if (remoteIp != null && !IsTrustedProxy(remoteIp)) {
            return remoteIp.ToString();
        }

        return null;
    }

    private bool IsTrustedProxy(IPAddress remoteIp) {
        if (remoteIp.IsIPv4MappedToIPv6) {
            remoteIp = remoteIp.MapToIPv4();
        }

        foreach (var item in _settings.KnownProxies) {
            if (IPAddress.TryParse(item, out var testIp) && testIp.Equals(remoteIp)) {
                return true;
            }
        }

        foreach (var item in _settings.KnownNetworks) {
            var networkParts = item.Split('/');
            // Malformed network entries are skipped rather than failing the request.
            if (networkParts.Length != 2 || !IPAddress.TryParse(networkParts[0], out var networkIp) || !int.TryParse(networkParts[1], out var prefix)) {
                continue;
            }

            if (IsInCidrRange(remoteIp, networkIp, prefix)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only IPv4 pairs are compared, so an IPv6 address never matches a network entry.
    /// </summary>
    private static bool IsInCidrRange(IPAddress address, IPAddress network, int prefix) {
        var addressBytes = address.GetAddressBytes();
        var networkBytes = network.GetAddressBytes();

        if (addressBytes.Length != networkBytes.Length || addressBytes.Length != 4) {
            return false;
        }

        // The zero prefix is special-cased because C# masks an int shift count to five bits, and 1
        // << 32 would give 1 instead of 0. Example: prefix 24 gives 1 << 8 = 256, minus 1 is 255,
        // and inverting that gives 0xFFFFFF00.
        var mask = (uint)(prefix == 0 ? 0 : ~((1 << 32 - prefix) - 1));
        var ipInt = ((uint)addressBytes[0] << 24) | ((uint)addressBytes[1] << 16) | ((uint)addressBytes[2] << 8) | addressBytes[3];
        var networkInt = ((uint)networkBytes[0] << 24) | ((uint)networkBytes[1] << 16) | ((uint)networkBytes[2] << 8) | networkBytes[3];

        return (ipInt & mask) == (networkInt & mask);
    }
}
