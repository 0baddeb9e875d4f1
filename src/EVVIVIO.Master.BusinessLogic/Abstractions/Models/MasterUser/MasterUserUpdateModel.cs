namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;

/// <summary>
/// The new values of a stored user; roles by name, user groups by id.
/// </summary>
public class MasterUserUpdateModel
{
    public string UserName { get; set; } = null!;

    public string? Email { get; set; }

    public List<string> UserRoles { get; set; } = [];

    public List<long> UserGroups { get; set; } = [];
}
