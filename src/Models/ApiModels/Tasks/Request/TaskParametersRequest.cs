/*
 * Wraps the array of task parameters sent in a request body.
 */
using Master.ApiModels;

namespace Master.Models.ApiModels.Tasks.Request;

public class TaskParametersRequest
{
    public TaskParameterForApi[] Parameters { get; init; }
}
