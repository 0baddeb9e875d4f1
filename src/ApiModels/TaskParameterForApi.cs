namespace Master.ApiModels;

/// <summary>
/// One named parameter given to a task started through the V1 API, with its value as a string.
/// </summary>
public class TaskParameterForApi
{
    public string Name { get; set; } = null!;

    public string? Value { get; set; }

    public string? DataType { get; set; }
}
