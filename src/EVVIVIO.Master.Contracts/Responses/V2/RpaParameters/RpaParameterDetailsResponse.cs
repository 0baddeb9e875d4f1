using EVVIVIO.Master.Contracts.Models;

namespace EVVIVIO.Master.Contracts.Responses.V2.RpaParameters;

/// <summary>
/// A parameter with its values per agent; secret values are masked.
/// </summary>
public class RpaParameterDetailsResponse
{
    public long Id { get; set; }

    public string Key { get; set; } = null!;

    public string? Description { get; set; }

    public string Type { get; set; } = null!;

    public string? Value { get; set; }

    public long? AccessGroupId { get; set; }

    public List<AgentRpaParameterApiModel> AgentParameterList { get; set; } = [];
}
