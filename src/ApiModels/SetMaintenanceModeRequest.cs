namespace Master.ApiModels;

/// <summary>
/// Start of the maintenance mode; both values are required (nullable so that a missing one is told apart).
/// </summary>
public class SetMaintenanceModeRequest
{
    public bool? SoftStop { get; set; }

    /// <summary>
    /// Seconds before the maintenance starts, at least 10.
    /// </summary>
    public int? Delay { get; set; }
}
