/*
 * A WorkflowModel record plus the Id of the existing workflow being changed.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;

public record WorkflowModelEdit : WorkflowModel
{
    public long Id { get; set; }
}
