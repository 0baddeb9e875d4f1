namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IRolesService
{
    /// <summary>
    /// Ids of the users that have the role.
    /// </summary>
    Task<List<Guid>> GetDependentUserIdsAsync(string roleId);

    /// <summary>
    /// Access group / user group links that grant the role: access group name and user group name.
    /// </summary>
    Task<List<KeyValuePair<string, string>>> GetDependentAccessGroupUserGroupRelationsAsync(string roleId);
}
