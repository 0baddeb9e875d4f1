namespace EVVIVIO.Master.Contracts.Responses.V2.UserGroups;

/// <summary>
/// A user group of the list.
/// </summary>
public class UserGroupListResponseItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public bool IsActiveDirectoryGroup { get; set; }
}
