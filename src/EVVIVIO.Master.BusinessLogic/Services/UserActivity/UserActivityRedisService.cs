using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using Master.Common;
using StackExchange.Redis;

namespace EVVIVIO.Master.BusinessLogic.Services.UserActivity;

/// <summary>
/// Last action time of each user in a cluster, kept in a Redis hash (user id to UTC ticks).
/// </summary>
public class UserActivityRedisService : IUserActivityService
{
    private const string Key = "MasterUserLastActivity";
    private readonly IConnectionMultiplexer _connection;
    private readonly IDateTimeProvider _dateTimeProvider;

    public UserActivityRedisService(IConnectionMultiplexer connection, IDateTimeProvider dateTimeProvider)
    {
        _connection = connection;
        _dateTimeProvider = dateTimeProvider;
    }

    public Task UpdateUserLastActionAsync(string userId) =>
        _connection.GetDatabase().HashSetAsync(Key, userId, _dateTimeProvider.Now.Ticks);

    /// <summary>
    /// DateTime.MinValue when no action of the user was recorded.
    /// </summary>
    public async Task<DateTime> GetLastActivityAsync(string userId)
    {
        var ticks = await _connection.GetDatabase().HashGetAsync(Key, userId);
        return ticks.HasValue ? new DateTime((long)ticks, DateTimeKind.Utc) : DateTime.MinValue;
    }
}
