namespace EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

public interface IActiveUserWidgetService
{
    /// <summary>
    /// How many users are active now.
    /// </summary>
    Task<int> GetActiveUsersCount();
}
