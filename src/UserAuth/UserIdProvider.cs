using System.Security.Claims;
using Microsoft.AspNetCore.SignalR;

namespace Master.UserAuth;

/// <summary>
/// Provides a way to get a unique identifier for a user. The unique identifier is used by SignalR to identify
/// a user when sending messages to clients.
/// </summary>
public class UserIdProvider : IUserIdProvider
{
    /// <summary>
    /// Gets the user identifier for the specified connection.
    /// </summary>
    /// <param name="connection">The connection for which to get the user identifier.</param>
    public string GetUserId(HubConnectionContext connection)
    {
        // Returns null when the connection has no user, and such a connection gets no user
        // identifier for targeted messages.
        return connection.User?.Identity.Name;
    }
}
