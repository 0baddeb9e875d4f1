namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// Filter set of the list of robot licences.
/// </summary>
public class RobotListFilter : ListFilterBase
{
    /// <summary>
    /// Lists every licence rather than only those the page shows by default.
    /// </summary>
    public bool ShowAllLicenses { get; set; }
}
