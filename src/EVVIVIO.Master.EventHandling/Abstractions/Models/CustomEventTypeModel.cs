namespace EVVIVIO.Master.EventHandling.Abstractions.Models;

/// <summary>
/// A custom (external) event type as it is edited.
/// </summary>
public class CustomEventTypeModel
{
    public long Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string? Description { get; set; }

    /// <summary>
    /// JSON schema of the data an event of this type carries.
    /// </summary>
    public string DataSchema { get; set; } = "{}";

    public bool IsActive { get; set; }

    public long? AccessGroupId { get; set; }
}
