namespace EVVIVIO.Master.Infrastructure;

/// <summary>
/// The fields of a project row that the projects list filters by (the filter field ids).
/// </summary>
public class EFProject
{
    public string Name { get; set; }

    public string ActiveVersionNum { get; set; }

    public long? AccessGroupId { get; set; }
}
