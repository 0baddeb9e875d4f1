using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.Contracts.Responses.V2.MailAccounts;

/// <summary>
/// Whether the server of one protocol accepted the account, with the localized error otherwise.
/// </summary>
public class MailAccountConnectivityResultItem
{
    public MailProtocols Protocol { get; set; }

    public bool IsSuccess { get; set; }

    public string ErrorMessage { get; set; } = "";
}
