/*
 * Workflow list page: on initialization it dispatches a fetch of the workflows and refreshes the
 * QuickGrid whenever the fetch result action arrives. The create button dispatches a create action
 * with a generated name, and the matching result action navigates to the edit page for the
 * returned id.
 */
using AutoMapper;
using Fluxor.Blazor.Web.Components;
using Master.Store.WorkflowGridUseCase;
using static Master.Store.WorkflowGridUseCase.WorkflowGridActions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Fluxor;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace Master.Pages.Workflows.Pages;

public partial class Index : FluxorComponent
{
    [Inject] private IState<WorkflowGridState> State { get; set; } = default!;
    [Inject] private IDispatcher Dispatcher { get; set; } = default!;
    [Inject] private IMapper Mapper { get; set; } = default!;

    private QuickGrid<WorkflowListItem> Datagrid { get; set; } = null!;

    private void OnCreateClicked()
    {
        // The name is "Workflow " plus a random number from 0 to 9999, e.g. "Workflow 4821", so
        // two workflows can get the same name; the second argument is left empty.
        Dispatcher.Dispatch(new CreateWorkflowAction($"Workflow {Random.Shared.Next(10000)}", ""));
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        Dispatcher.Dispatch(new FetchWorkflows());

        SubscribeToAction<CreateWorkflowResultAction>(action =>
        {
            NavigationManager.NavigateTo(CreateEditNavigationUrl(action.Id));
        });

        SubscribeToAction<FetchWorkflowsResult>(async _ =>
        {
            // The grid reference is set only after rendering, so a fetch result that arrives
            // earlier is skipped here instead of throwing.
            if (Datagrid is not null)
                await Datagrid.RefreshDataAsync();
        });
    }

    private string CreateEditNavigationUrl(long id)
    {
        return $"/WorkflowSchemas/Edit/{id}";
    }
}
