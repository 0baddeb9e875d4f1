using System.ComponentModel.DataAnnotations;
using EVVIVIO.Master.Contracts.Models.Enums;

namespace EVVIVIO.Master.Contracts.Requests.V2.Users;

/// <summary>
/// An external sign-in to add to a user: its kind and the user's id at the provider.
/// </summary>
public class AddExternalAuthenticationRequest
{
    public AuthenticationType AuthenticationType { get; set; }

    [Required]
    public string ExternalProviderUserId { get; set; } = null!;
}
