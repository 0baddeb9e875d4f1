using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.UserGroups;

/// <summary>
/// The new values of a user group; the administrators listed replace the stored ones.
/// </summary>
public class UserGroupUpdateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool UsePrivateItems { get; set; }

    public List<Guid> UserGroupAdmins { get; set; } = [];
}
