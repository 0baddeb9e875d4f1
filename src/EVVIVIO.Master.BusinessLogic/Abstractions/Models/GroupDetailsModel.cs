using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// An access group with the user groups (and their roles) and agent groups linked to it.
/// </summary>
public class GroupDetailsModel
{
    public AccessGroup AccessGroup { get; set; } = null!;

    public List<UserGroupDetailsModel> UserGroups { get; set; } = [];

    public List<AgentGroup> AgentGroups { get; set; } = [];
}
