namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// The fields of an RPA parameter as the V2 API takes them; Type is a DataType name.
/// </summary>
public class RpaParameterApiModel
{
    public string Key { get; set; } = null!;

    public string? Description { get; set; }

    public string Type { get; set; } = null!;

    public string? Value { get; set; }

    public string? Login { get; set; }

    public string? Password { get; set; }

    public long? AccessGroupId { get; set; }

    public List<AgentRpaParameterApiModel> AgentParameterList { get; set; } = [];
}
