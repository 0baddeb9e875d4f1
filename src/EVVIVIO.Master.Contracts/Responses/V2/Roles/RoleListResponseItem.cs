namespace EVVIVIO.Master.Contracts.Responses.V2.Roles;

/// <summary>
/// A role of the list.
/// </summary>
public class RoleListResponseItem
{
    public string Id { get; set; } = null!;

    public string Name { get; set; } = null!;

    public string? NormalizedName { get; set; }
}
