/*
 * A work item parameter that adds a long DataId to the members of WorkItemParameter.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters;

public class WorkItemDataParameter : WorkItemParameter
{
    public long DataId { get; set; }
}
