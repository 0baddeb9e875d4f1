namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;

/// <summary>
/// A user to create, with the names of its roles and the ids of its user groups.
/// </summary>
public class MasterUserModel
{
    public string UserName { get; set; } = null!;

    public string? Email { get; set; }

    public string Password { get; set; } = null!;

    public List<string> UserRoles { get; set; } = [];

    public List<long> UserGroups { get; set; } = [];
}
