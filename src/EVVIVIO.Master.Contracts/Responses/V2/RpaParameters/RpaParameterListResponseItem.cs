namespace EVVIVIO.Master.Contracts.Responses.V2.RpaParameters;

/// <summary>
/// A parameter of the list; a secret shows no value.
/// </summary>
public class RpaParameterListResponseItem
{
    public long Id { get; set; }

    public string Key { get; set; } = null!;

    public string? Description { get; set; }

    public string? Value { get; set; }

    public string Type { get; set; } = null!;

    public long? AccessGroupId { get; set; }
}
