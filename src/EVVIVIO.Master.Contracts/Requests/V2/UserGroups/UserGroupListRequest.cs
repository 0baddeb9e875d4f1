namespace EVVIVIO.Master.Contracts.Requests.V2.UserGroups;

/// <summary>
/// Filter of the user group list: a search term.
/// </summary>
public class UserGroupListRequest
{
    public string? SearchTerm { get; set; }
}
