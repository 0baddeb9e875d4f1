/*
 * Keeps the ids of signed-in users in a thread-safe in-memory set for one process.
 */
using System.Collections.Concurrent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace EVVIVIO.Master.BusinessLogic.Services.SignInState;

/// <summary>
/// Signed-in users of a single node, kept in process memory.
/// </summary>
public class SignInStateDictionaryService : ISignInStateService
{
    /// <summary>
    /// The byte value is never read; the dictionary is used as a concurrent set of user ids.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _users = new();

    public Task RegisterLogin(string userId)
    {
        // Assigning by key makes a repeated login of the same user a no-op.
        _users[userId] = 0;
        return Task.CompletedTask;
    }

    public Task RegisterLogout(string? userId)
    {
        if (userId != null)
        {
            _users.TryRemove(userId, out _);
        }
        return Task.CompletedTask;
    }

    public Task<List<string>> GetAllLoginUsers() => Task.FromResult(_users.Keys.ToList());
}
