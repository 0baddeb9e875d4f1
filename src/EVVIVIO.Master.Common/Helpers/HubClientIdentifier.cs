using System.Globalization;
using System.Security.Claims;
using Microsoft.AspNetCore.SignalR;

namespace EVVIVIO.Master.Common.Helpers;

/// <summary>
/// Who is calling a hub: the id of the agent or host the caller's bearer token was issued to
/// (its NameIdentifier claim, else the SignalR user identifier when that is a number), and the
/// connection it calls over.
/// </summary>
public class HubClientIdentifier
{
    public HubClientIdentifier(HubCallerContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        ConnectionId = context.ConnectionId;
        Id = ParseId(context.User?.FindFirst(ClaimTypes.NameIdentifier)?.Value)
             ?? ParseId(context.UserIdentifier);
    }

    /// <summary>
    /// Null when the caller's identity carries no id.
    /// </summary>
    public long? Id { get; }

    public string ConnectionId { get; }

    /// <summary>
    /// The id, so that names built from the identifier (lock names) are per client.
    /// </summary>
    public override string ToString() => Id?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

    private static long? ParseId(string? value) =>
        long.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var id) ? id : null;
}
