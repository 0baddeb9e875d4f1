namespace Master.ApiModels;

/// <summary>
/// An RPA parameter named by key, read for an agent (its own value when it has one) or globally.
/// </summary>
public class DataGetByKeyApiModel
{
    public string Key { get; set; } = null!;

    public long? AgentId { get; set; }
}
