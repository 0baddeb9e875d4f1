using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;

namespace EVVIVIO.Master.Contracts.Responses.V2.MailAccounts;

/// <summary>
/// A mail account; passwords are never returned and an OAuth client secret comes back empty.
/// </summary>
public class MailAccountDetailsResponse
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsDefault { get; set; }

    public string? Email { get; set; }

    public string? Login { get; set; }

    public bool EnableSsl { get; set; }

    public MailAuthenticationTypes AuthenticationType { get; set; }

    public ExtendedSettingsApiModel? ExtendedSettings { get; set; }

    public List<MailProtocolDetailsResponse> Protocols { get; set; } = [];

    public long? AccessGroupId { get; set; }
}
