/*
 * Keeps the ids of signed-in users in one Redis set, so each node reads and writes the same list.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using StackExchange.Redis;

namespace EVVIVIO.Master.BusinessLogic.Services.SignInState;

/// <summary>
/// Signed-in users of a cluster, kept in a Redis set that every node sees.
/// </summary>
public class SignInStateRedisService : ISignInStateService
{
    private const string Key = "MasterSignedInUsers";
    private readonly IConnectionMultiplexer _connection;

    public SignInStateRedisService(IConnectionMultiplexer connection)
    {
        _connection = connection;
    }

    /// <summary>
    /// Adding a member that is already in the set leaves the set unchanged, so repeated logins are
    /// harmless.
    /// </summary>
    public Task RegisterLogin(string userId) => _connection.GetDatabase().SetAddAsync(Key, userId);

    public Task RegisterLogout(string? userId) =>
        userId == null ? Task.CompletedTask : _connection.GetDatabase().SetRemoveAsync(Key, userId);

    /// <summary>
    /// Each Redis value is turned into a string; the set has no order, so the list order is not
    /// fixed.
    /// </summary>
    public async Task<List<string>> GetAllLoginUsers() =>
        (await _connection.GetDatabase().SetMembersAsync(Key)).Select(v => v.ToString()).ToList();
}
