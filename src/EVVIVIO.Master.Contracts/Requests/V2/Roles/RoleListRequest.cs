namespace EVVIVIO.Master.Contracts.Requests.V2.Roles;

/// <summary>
/// Filter of the role list: a search term.
/// </summary>
public class RoleListRequest
{
    public string? SearchTerm { get; set; }
}
