namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// A user group linked to an access group, with the role it holds there.
/// </summary>
public class UserGroupDetailsModel
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public string RoleName { get; set; } = null!;
}
