namespace EVVIVIO.Master.Common.SerializationTypes;

/// <summary>
/// One named, typed parameter sent to a work item, with its value kept as a string.
/// </summary>
public class ComplexTaskParameters
{
    public string Name { get; set; } = null!;

    public string? Value { get; set; }

    public string? DataType { get; set; }
}
