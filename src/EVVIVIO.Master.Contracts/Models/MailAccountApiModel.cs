using EVVIVIO.Master.Workflows.Contracts.Models.Enums;

namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// The fields of a mail account sent to create or update it.
/// </summary>
public class MailAccountApiModel
{
    public string Name { get; set; }

    public string Description { get; set; }

    public bool IsDefault { get; set; }

    public string Email { get; set; }

    public string Login { get; set; }

    public string Password { get; set; }

    public bool EnableSsl { get; set; }

    public MailAuthenticationTypes AuthenticationType { get; set; }

    public ExtendedSettingsApiModel ExtendedSettings { get; set; }

    public List<MailProtocolApiModel> Protocols { get; set; } = [];

    public long? AccessGroupId { get; set; }
}
