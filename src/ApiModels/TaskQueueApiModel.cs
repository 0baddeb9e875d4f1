/*
 * One task queue with its counts of new and processing items and an optional access group.
 */
namespace Master.ApiModels;

public class TaskQueueApiModel
{
    public int Id { get; set; }

    public string TaskQueueName { get; set; } = null!;

    public int NewItemsCount { get; set; }

    public int ProcessingItemsCount { get; set; }

    public long? AccessGroupId { get; set; }
}
