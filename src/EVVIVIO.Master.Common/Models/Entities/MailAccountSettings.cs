using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class MailAccountSettings : IEntity, IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public bool IsDefault { get; set; }
    public string? Email { get; set; }
    public string? Login { get; set; }
    public string? Password { get; set; }
    public bool EnableSsl { get; set; }
    public MailAuthenticationTypes AuthenticationType { get; set; }
    public ExtendedSettings? ExtendedSettings { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public ICollection<MailAccountSettingsProtocol> Protocols { get; set; } = new List<MailAccountSettingsProtocol>();

    /// <summary>
    /// The account's own settings for one protocol; null when it has none.
    /// </summary>
    public MailAccountSettingsProtocol? this[MailProtocols protocol] => Protocols.FirstOrDefault(p => p.Protocol == protocol);

    /// <summary>
    /// The account's user name as shown in audit records.
    /// </summary>
    public string? Username => Login;
}
