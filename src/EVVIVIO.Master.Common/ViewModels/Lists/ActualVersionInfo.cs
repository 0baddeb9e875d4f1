namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// The active version of a project or template and when it was created.
/// </summary>
public class ActualVersionInfo
{
    public string ActualVersion { get; set; }

    public DateTime? ActualVersionCreationDate { get; set; }
}
