using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace EVVIVIO.Master.EventHandling.Abstractions.Models;

/// <summary>
/// A custom event type to create.
/// </summary>
public class CustomEventTypeModelNew
{
    public string Name { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string? Description { get; set; }

    public EventCategory Category { get; set; }

    /// <summary>
    /// JSON schema of the data an event of this type carries.
    /// </summary>
    public string DataSchema { get; set; } = "{}";

    public bool IsActive { get; set; }

    public long? AccessGroupId { get; set; }
}
