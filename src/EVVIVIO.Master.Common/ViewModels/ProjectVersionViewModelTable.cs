namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A version of an RPA project as the project pages show it.
/// </summary>
public class ProjectVersionViewModelTable
{
    public long Id { get; set; }

    public string Version { get; set; }

    public string EntryPoint { get; set; }

    public string CreatedBy { get; set; }

    public DateTime CreatedOn { get; set; }
}
