using System.ComponentModel.DataAnnotations;

namespace EVVIVIO.Master.Contracts.Requests.V2.UserGroups;

/// <summary>
/// A user group to create with the ids of its administrators.
/// </summary>
public class UserGroupCreateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool UsePrivateItems { get; set; }

    public List<Guid> UserGroupAdmins { get; set; } = [];
}
