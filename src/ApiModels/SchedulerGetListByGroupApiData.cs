/*
 * Names the access group whose schedulers are listed.
 */
namespace Master.ApiModels;

public class SchedulerGetListByGroupApiData
{
    public string AccessGroupName { get; set; } = null!;
}
