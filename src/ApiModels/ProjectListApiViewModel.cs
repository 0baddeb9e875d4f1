/*
 * Wraps a project list that starts empty rather than null.
 */
namespace Master.ApiModels;

public class ProjectListApiViewModel
{
    public List<ProjectApiData> Projects { get; set; } = new();
}
