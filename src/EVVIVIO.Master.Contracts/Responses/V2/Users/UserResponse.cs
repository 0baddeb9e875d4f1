namespace EVVIVIO.Master.Contracts.Responses.V2.Users;

/// <summary>
/// The signed-in user: login, email, the access groups it may use and whether it uses private items.
/// </summary>
public class UserResponse
{
    public string? UserName { get; set; }

    public string Email { get; set; } = "";

    public List<AccessGroupResponseItem> AccessGroups { get; set; } = [];

    public bool IsPrivate { get; set; }
}
