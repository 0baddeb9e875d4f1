using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A user as the user and administration history lists filter it.
/// </summary>
public class MasterUserInfo
{
    public string Name { get; set; }

    public List<string> Roles { get; set; }

    public List<string> UserGroups { get; set; }

    public UserStatus Status { get; set; }

    public string Email { get; set; }

    public string EmployeeFullName { get; set; }

    public string Comment { get; set; }
}
