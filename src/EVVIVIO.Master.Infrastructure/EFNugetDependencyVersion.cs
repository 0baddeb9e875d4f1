namespace EVVIVIO.Master.Infrastructure;

/// <summary>
/// The fields of a NuGet package version row that the versions list filters by (the filter field ids).
/// </summary>
public class EFNugetDependencyVersion
{
    public DateTime CreatedOn { get; set; }
}
