namespace EVVIVIO.Master.Contracts.Responses.V2.Roles;

/// <summary>
/// A role with its permissions; built-in roles are read only.
/// </summary>
public class RoleDetailsResponse
{
    public string? Id { get; set; }

    public string? Name { get; set; }

    public string? NormalizedName { get; set; }

    public List<string> Permissions { get; set; } = [];

    public bool IsReadOnly { get; set; }
}
