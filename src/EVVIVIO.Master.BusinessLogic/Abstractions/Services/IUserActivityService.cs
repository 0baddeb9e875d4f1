/*
 * Records a user's latest action and reads back the time of that action by user id.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IUserActivityService
{
    Task UpdateUserLastActionAsync(string userId);

    Task<DateTime> GetLastActivityAsync(string userId);
}
