namespace EVVIVIO.Master.Contracts.Responses.V2.Works;

/// <summary>
/// The stored RPA parameter a work parameter refers to; its value is not given out.
/// </summary>
public class WorkRpaParameterModel
{
    public long Id { get; set; }

    public string Key { get; set; } = null!;

    public string? Description { get; set; }

    public string Type { get; set; } = null!;
}
