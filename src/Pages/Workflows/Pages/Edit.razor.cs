/*
 * Page for creating or editing a workflow schema: with no id in the route it is in create mode,
 * with an id it edits that schema. On initialization it subscribes to save-result and modal-dialog
 * actions and requests activity definitions. After each render it checks that an edited schema
 * exists and that the user may read it, redirecting to the 404 or Forbidden page otherwise. On
 * first render it can also dispatch a run of the workflow, when the StartExecution query flag is
 * set and the checks passed, and it sets the document title through JavaScript. Save outcomes
 * become localized messages shown in a modal dialog.
 */
using System.Collections.Generic;
using Fluxor.Blazor.Web.Components;
using Master.Pages.Common.ModalDialog.Parametrs;
using Master.Pages.Common.ModalDialog.Services;
using Master.Pages.Layout;
using Master.Pages.Workflows.Components.ActivityPicker;
using Master.Pages.Workflows.Components.Canvas;
using Master.Pages.Workflows.Components.DiagramForm;
using Master.Pages.Workflows.Components.DragAndDropZone;
using Master.Pages.Workflows.Components.Modal;
using Master.Pages.Workflows.Components.SubscriptionHub;
using Master.Shared;
using Master.Store.Enums;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowFormUseCase;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Services.Contracts;
using Fluxor;

namespace Master.Pages.Workflows.Pages;

[Microsoft.AspNetCore.Components.Route("/WorkflowSchemas/Edit/{WorkflowSchemaId:long?}")]
[Layout(typeof(WorkflowsLayout))]
public sealed partial class Edit : FluxorComponent
{
    /// <summary>
    /// Holds the id whose read access was last checked, so the access check runs once per id rather
    /// than on every render, while the existence check still runs each time.
    /// </summary>
    private long? _accessCheckedForId;

    [Parameter]
    public long? WorkflowSchemaId { get; set; }

    /// <summary>
    /// Bound from the query string, e.g. ?StartExecution=true on /WorkflowSchemas/Edit/5.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery]
    public bool StartExecution { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IWorkflowSchemaService WorkflowSchemaService { get; set; } = default!;

    [Inject] IDispatcher Dispatcher { get; set; } = default!;

    [Inject] IStringLocalizer<SharedResource> Localizer { get; set; } = default!;

    [Inject] private IModalDialogService ModalDialogService { get; set; } = default!;

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject] private IWorkflowListService WorkflowListService { get; set; } = default!;

    [Inject] private IState<WorkflowFormState> FormState { get; set; } = default!;

    [Inject] private IMasterUser MasterUser { get; set; } = default!;

    /// <summary>
    /// Yields the CSS class "h-25" when the form state marks the status line as expanded, otherwise
    /// an empty class.
    /// </summary>
    private string IsExpanded => FormState.Value.ExpandedStatusLine ? "h-25" : "";

    /// <summary>
    /// Icon paths keyed by the full type name of each activity class; the one non-activity key
    /// comes from nameof and is therefore the string "Undefined".
    /// </summary>
    private readonly Dictionary<string, string> _iconSourceMap = new()
    {
        //non-activity
        [nameof(IActivity.Status.Undefined)] = "/Images/Workflows/Blocks/play.svg",
        //activity
        [typeof(StartActivity).FullName!] = "/Images/Workflows/Blocks/play.svg",
        [typeof(WaitActivity).FullName!] = "/Images/Workflows/Blocks/wait.svg",
        [typeof(ConditionActivity).FullName!] = "/Images/Workflows/ActivityPicker/Condition.svg",
        [typeof(RunWorkActivity).FullName!] = "/Images/Workflows/Blocks/work_item.svg",
        [typeof(CheckDateActivity).FullName!] = "/Images/Workflows/Blocks/date_in_calendar.svg",
        [typeof(CounterActivity).FullName!] = "/Images/Workflows/Blocks/counter.svg",
        [typeof(SetCounterActivity).FullName!] = "/Images/Workflows/Blocks/set_counter.svg",
        [typeof(HttpRequestActivity).FullName!] = "/Images/Workflows/Blocks/globe.svg",
        [typeof(ParallelExecutionActivity).FullName!] = "/Images/Workflows/Blocks/branching.svg",
        [typeof(ParseDictionaryActivity).FullName!] = "/Images/Workflows/Blocks/get_from_dictionary.svg",
        [typeof(QueueDistributorActivity).FullName!] = "/Images/Workflows/Blocks/queue_distribute.svg",
        [typeof(ConfirmationActivity).FullName!] = "/Images/Workflows/Blocks/confirmation.svg",
        [typeof(EmailMonitoringActivity).FullName!] = "/Images/Workflows/Blocks/mail_envelope.svg",
        [typeof(SendEmailActivity).FullName!] = "/Images/Workflows/Blocks/send_message.svg",
        [typeof(GetKafkaMessageActivity).FullName!] = "/Images/Workflows/Blocks/kafka.svg",
        [typeof(GetRabbitMQMessageActivity).FullName!] = "/Images/Workflows/Blocks/rabbit_mq.svg",
        [typeof(GetQueueElementActivity).FullName!] = "/Images/Workflows/Blocks/get_from_queue.svg",
        [typeof(GetTgMessagesActivity).FullName!] = "/Images/Workflows/Blocks/paper_plane.svg",
        [typeof(PushQueueElementActivity).FullName!] = "/Images/Workflows/Blocks/push_to_queue.svg",
        [typeof(QueueTriggerActivity).FullName!] = "/Images/Workflows/Blocks/queue_trigger.svg"
    };

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Create and update results share one handler; the Task it returns is discarded, which is
        // harmless because the handler finishes synchronously.
        SubscribeToAction(
            delegate(WorkflowCanvasActions.CreateWorkflowResultAction result)
            {
                HandleSaveWorkflowAction(result.Id, result.result);
            });

        SubscribeToAction(
            delegate(WorkflowCanvasActions.UpdateWorkflowResultAction result)
            {
                HandleSaveWorkflowAction(result.Id, result.result);
            });

        SubscribeToAction(
            delegate(WorkflowCanvasActions.ShowModalDialogAction result)
            {
                HandleShowModalDialogAction(result.Message);
            });

        Dispatcher.Dispatch(new Store.ActivityDefinitionsUseCase.ActivityDefinitionsCacheActions.
            FetchActivityDefinitionsAction());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Stays true in create mode and when this id's access was already checked on an earlier
        // render.
        var canStartExecution = true;
        if (WorkflowSchemaId.HasValue) // if mode on edit
        {
            // Блок проверки существует ли схема
            bool exists = await WorkflowSchemaService.CheckIfExistsAsync(WorkflowSchemaId.Value);
            if (!exists)
            {
                canStartExecution = false;
                NavigationManager.NavigateTo("/Error/404");
            }
            // Блок проверки прав на чтение
            else if (_accessCheckedForId != WorkflowSchemaId)
            {
                // The id is recorded before the await, so a render that starts while the check is
                // still pending skips it instead of starting a second one.
                _accessCheckedForId = WorkflowSchemaId;
                var hasReadAccess = await HasReadAccessToWorkflowAsync(WorkflowSchemaId.Value);
                if (!hasReadAccess)
                {
                    canStartExecution = false;
                    NavigationManager.NavigateTo("/Error/Forbidden");
                }
            }
        }

        // Starting execution is limited to the first render, so re-renders never dispatch a second
        // run. Example: /WorkflowSchemas/Edit/5?StartExecution=true, for a schema that exists and
        // is readable, dispatches RunWorkflowByIdAction(5).
        if (firstRender && StartExecution && canStartExecution)
        {
            Dispatcher.Dispatch(new WorkflowFormActions.RunWorkflowByIdAction(WorkflowSchemaId));
        }

        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("setDocumentTitle", Localizer["WorkflowEdit"].Value);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Read access needs both the global UseWorkflows permission and access under that same
    /// permission to the schema's access group. A NotAuthorizedException from loading the schema's
    /// base info counts as no access rather than an error.
    /// </summary>
    private async Task<bool> HasReadAccessToWorkflowAsync(long workflowSchemaId)
    {
        var hasWritePermission = await MasterUser.HasPermissionAsync(PermissionEnum.UseWorkflows);
        if (!hasWritePermission)
            return false;

        try
        {
            var schema = await WorkflowSchemaService.GetBaseInfoByIdAsync(workflowSchemaId);
            return await MasterUser.CheckAccessGroupAsync(schema.AccessGroupId, PermissionEnum.UseWorkflows);
        }
        catch (NotAuthorizedException)
        {
            return false;
        }
    }

    /// <summary>
    /// Only Success navigates, to the edit URL of the saved id, so a newly created schema reopens
    /// in edit mode; the other results keep the page as it is. A result value not listed here
    /// leaves the message empty, and the dialog is still shown.
    /// </summary>
    private Task HandleSaveWorkflowAction(long? workflowId, SaveWorkflowResultAction result)
    {
        var message = string.Empty;
        switch (result)
        {
            case SaveWorkflowResultAction.Success:
                message = Localizer["SaveWorkflowSuccessMessage"];
                NavigationManager.NavigateTo($"/WorkflowSchemas/Edit/{workflowId}");
                break;
            case SaveWorkflowResultAction.NotRightsForUpdateOrCreate:
                message = Localizer["SaveWorkflowNoRightsMessage"];
                break;
            case SaveWorkflowResultAction.WorkflowInProgress:
                message = Localizer["RunningWorkflowEditErrorMessage"];
                break;
            case SaveWorkflowResultAction.WorkflowBuildingException:
                message = Localizer["WorkflowBuildingExceptionErrorMessage"];
                break;
        }

        ModalDialogService.Show(new ModalDialogParameters()
        {
            Title = Localizer["Logs_Message"],
            Message = message,
        });
        return Task.CompletedTask;
    }

    private void HandleShowModalDialogAction(string message)
    {
        ModalDialogService.Show(new ModalDialogParameters()
        {
            Title = Localizer["Logs_Message"],
            Message = message,
        });
    }
}
