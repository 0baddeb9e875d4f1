namespace EVVIVIO.Master.Common.Models.Entities;

/// <summary>
/// One use of a robot licence: by a work item run on an agent, or by a user; open while
/// <see cref="UtilizeEndTime"/> is null.
/// </summary>
public class LicenseUtilization
{
    public long Id { get; set; }
    public long RobotLicenseId { get; set; }
    public RobotLicense RobotLicense { get; set; } = null!;
    public long? WorkDefinitionId { get; set; }
    public WorkDefinition? WorkDefinition { get; set; }
    public string? UserId { get; set; }
    /// <summary>
    /// The agent or user that took the licence, by name.
    /// </summary>
    public string? LicenseRequester { get; set; }
    public DateTime UtilizeStartTime { get; set; }
    public DateTime? UtilizeEndTime { get; set; }
}
