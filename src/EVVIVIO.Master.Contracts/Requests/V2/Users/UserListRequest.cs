namespace EVVIVIO.Master.Contracts.Requests.V2.Users;

/// <summary>
/// Filter of the user list: a search term.
/// </summary>
public class UserListRequest
{
    public string? SearchTerm { get; set; }
}
