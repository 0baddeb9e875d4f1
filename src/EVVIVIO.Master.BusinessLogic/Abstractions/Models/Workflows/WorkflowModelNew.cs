/*
 * A WorkflowModel record with no members of its own, kept as a separate type for new workflows.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;

public record WorkflowModelNew : WorkflowModel;
