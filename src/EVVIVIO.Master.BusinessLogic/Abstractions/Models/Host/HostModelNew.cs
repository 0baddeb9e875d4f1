namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;

/// <summary>
/// A host (a service that starts agents) to create.
/// </summary>
public class HostModelNew
{
    public string Name { get; set; } = null!;

    public Guid Key { get; set; }

    public string? Description { get; set; }

    public int AgentsLimit { get; set; }

    public long? AccessGroupId { get; set; }
}
