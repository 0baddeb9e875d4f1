/*
 * Names the access group whose tasks are listed.
 */
namespace Master.ApiModels;

public class TaskGetListByGroupApiData
{
    public string AccessGroupName { get; set; } = null!;
}
