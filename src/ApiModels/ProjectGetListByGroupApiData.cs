/*
 * Asks for an access group's projects, optionally by privacy.
 */
namespace Master.ApiModels;

public class ProjectGetListByGroupApiData
{
    public string AccessGroupName { get; set; } = null!;

    public bool? IsPrivate { get; set; }
}
