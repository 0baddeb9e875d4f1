namespace EVVIVIO.Master.Contracts.Responses.V2.Hosts;

/// <summary>
/// A host with its key (the host service signs in with it).
/// </summary>
public class HostDetailsResponse
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public Guid Key { get; set; }

    public string? Description { get; set; }

    public int AgentsLimit { get; set; }

    public long? AccessGroupId { get; set; }
}
