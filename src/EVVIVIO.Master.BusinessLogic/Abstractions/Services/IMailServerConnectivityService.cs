using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IMailServerConnectivityService
{
    /// <summary>
    /// Checks every protocol of the account. The value is empty on success, otherwise the
    /// localization key of the error.
    /// </summary>
    Task<Dictionary<MailProtocols, string>> CheckConnectivityAsync(MailAccountSettings mailAccount);
}
