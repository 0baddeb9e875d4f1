/*
 * AutoMapper converter that turns a WorkItem into the task-queue status response, casting its ids
 * to int.
 */
using AutoMapper;
using Master.Models.ApiModels.Tasks.Response;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Api.Mappings;

public class TaskQueueItemStatusResponseConverter : ITypeConverter<WorkItem, GetTaskQueueItemStatusResponse>
{
    public GetTaskQueueItemStatusResponse Convert(WorkItem source, GetTaskQueueItemStatusResponse destination,
        ResolutionContext context)
    {
        // Builds a new object and ignores destination; ExecutionEndTime becomes Processed, and the
        // status goes through WorkItemStatuses.Convert.
        return new GetTaskQueueItemStatusResponse
        {
            Id = (int)source.Id,
            TaskQueueId = (int)source.WorkQueueId,
            TaskId = (int)source.WorkDefinitionId,
            Created = source.CreationTime,
            Processed = source.ExecutionEndTime,
            Status = WorkItemStatuses.Convert(source.WorkStatus)
        };
    }
}
