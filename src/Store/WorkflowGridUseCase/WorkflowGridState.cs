/*
 * Grid feature state; the parameterless constructor starts it loading with an empty workflow list.
 */
using Fluxor;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace Master.Store.WorkflowGridUseCase;
[FeatureState]
public record WorkflowGridState(bool IsLoading, IReadOnlyList<WorkflowListItem> Workflows)
{
    public WorkflowGridState() : this(true, [])
    {
    }
}
