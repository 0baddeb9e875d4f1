/*
 * Carries one task row for a task list, with its access group name and an optional queue id.
 */
namespace Master.Models.ApiModels.Tasks;

public class GetTasksListResponse
{
    public int Id { get; init; }

    public string Name { get; init; }

    public string Description { get; init; }

    public string AccessGroupName { get; init; }

    public int? TaskQueueId { get; init; }
}
