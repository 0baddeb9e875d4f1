namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;

/// <summary>
/// A stored host as it is shown and edited.
/// </summary>
public class HostModelEdit
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public Guid Key { get; set; }

    public string? Description { get; set; }

    public int AgentsLimit { get; set; }

    public long? AccessGroupId { get; set; }
}
