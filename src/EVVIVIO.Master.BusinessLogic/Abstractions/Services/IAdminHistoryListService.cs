using EVVIVIO.Master.Common.UserAuth;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The history of status changes of user accounts.
/// </summary>
public interface IAdminHistoryListService
{
    Task AddHistory(MasterAppUser user, string comment, bool isEnabled);

    Task DeleteHistory(string userId);
}
