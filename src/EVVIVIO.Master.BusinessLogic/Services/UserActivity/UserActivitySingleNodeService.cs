using System.Collections.Concurrent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using Master.Common;

namespace EVVIVIO.Master.BusinessLogic.Services.UserActivity;

/// <summary>
/// Last action time of each user on a single node, kept in process memory.
/// </summary>
public class UserActivitySingleNodeService : IUserActivityService
{
    private readonly ConcurrentDictionary<string, DateTime> _lastActions = new();
    private readonly IDateTimeProvider _dateTimeProvider;

    public UserActivitySingleNodeService(IDateTimeProvider dateTimeProvider)
    {
        _dateTimeProvider = dateTimeProvider;
    }

    public Task UpdateUserLastActionAsync(string userId)
    {
        _lastActions[userId] = _dateTimeProvider.Now;
        return Task.CompletedTask;
    }

    /// <summary>
    /// DateTime.MinValue when no action of the user was recorded.
    /// </summary>
    public Task<DateTime> GetLastActivityAsync(string userId) =>
        Task.FromResult(_lastActions.TryGetValue(userId, out var last) ? last : DateTime.MinValue);
}
