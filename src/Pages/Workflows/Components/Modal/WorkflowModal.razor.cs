/*
 * Shows and edits one workflow activity in a modal dialog, backed by a Fluxor store that holds
 * activities, parameters and result outputs. A ShowModalAction hands over an editable copy of the
 * activity, which becomes Model and opens the dialog. Child parameter components report edits back
 * through callbacks that write into Model. Nothing reaches the store until Submit: it diffs Model
 * against the stored parameters, dispatches bulk parameter actions and a full activity update, and
 * recomputes outputs for RunWork and ParseDictionary activities. The exception is a RunWork task
 * pick, which adds outputs at once; those are tracked as pending so Discard can remove them.
 */
using Fluxor;
using Fluxor.Blazor.Web.Components;

using AutoMapper;
using DevExpress.Blazor;
using Master.Services.WorkflowsUI.Diagram;
using Master.Services.WorkflowsUI.Dropdowns;
using static Master.Store.ModalUseCase.ActivitySettingsModalActions;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

using Master.Pages.Workflows.Components.Blocks.Parameters;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

using System.Collections.Immutable;
using System.Linq.Expressions;

using ActivityResult = Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.MultiSourceValue.ActivityResult;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;

using static EVVIVIO.Master.Workflows.Contracts.Models.Parameters.SelectorData;
using static Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState;
using static Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState.Condition;

namespace Master.Pages.Workflows.Components.Modal;

/// <summary>
/// The render tree is built by hand in BuildRenderTree rather than from markup, so every sequence
/// number below is a fixed literal that Blazor's diffing relies on.
/// </summary>
public class WorkflowModal : FluxorComponent
{
    /// <summary>
    /// Backing field for Model; the Model setter also rebuilds the EditContext.
    /// </summary>
    private ActivityModel? _model;

    /// <summary>
    /// Stays null until the first-render import completes, so every JS call below first checks it.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// When non-null, shown as a red alert at the top of the body. Close clears it, and so does any
    /// combobox change that passes the task-change check.
    /// </summary>
    private string? _taskChangeBlockedMessage;
    /// <summary>
    /// Rebuilt only when a non-null Model is assigned; the form that uses it renders only while
    /// Model is non-null.
    /// </summary>
    private EditContext? _editContext;
    /// <summary>
    /// Outputs added to the store by task picks in the open dialog and not yet saved.
    /// </summary>
    private List<ActivityResultState>? _pendingTaskResults;

    /// <summary>
    /// The private setter is the single place where a new EditContext is tied to a new Model
    /// instance, so validation always tracks the instance being edited.
    /// </summary>
    [SupplyParameterFromForm]
    public ActivityModel? Model
    {
        get => _model;
        private set
        {
            _model = value;

            if (_model != null)
            {
                _editContext = new EditContext(_model);
            }
        }
    }
    /// <summary>
    /// The workflow canvas store. Submit, HasDownstreamConnections and the output-adjusting methods
    /// read its activity, parameter and result containers.
    /// </summary>
    [Inject]
    private IState<WorkflowSequenceState> State { get; set; }
    [Inject]
    private IDispatcher Dispatcher { get; set; }
    [Inject]
    private IJSRuntime JsRuntime { get; set; }
    [Inject]
    private IMapper Mapper { get; set; }

    /// <summary>
    /// Loads the parameter list of a task when a RunWork activity's task combobox changes.
    /// </summary>
    [Inject]
    private IWorkParameterListService WorkParameterListService { get; set; }
    
    [Inject] 
    private IStringLocalizer<Shared.SharedResource> Localizer { get; set; }
    
    /// <summary>
    /// Consulted only to look up the activity's display name when the dialog opens.
    /// </summary>
    [Inject]
    private IState<Store.ActivityDefinitionsUseCase.ActivityDefinitionsCacheState> ActivityDefinitionsCache { get; set; }

    [Inject]
    private Microsoft.AspNetCore.Mvc.ViewFeatures.IFileVersionProvider FileVersionProvider { get; set; }

    /// <summary>
    /// Preferred header text; BuildFormContent falls back to the localized type key when this is
    /// null.
    /// </summary>
    protected string? DefinedDisplayName { get; set; }

    /// <summary>
    /// Assigned in OnAfterRender. Its token goes to combobox components, and discard cancels it.
    /// </summary>
    private CancellationTokenSource CancellationTokenSource { get; set; } = null!;

    private bool ShowBackdrop { get; set; }

    /// <summary>
    /// Written into the outer div as "display:" + value, so "block;" yields "display:block;".
    /// </summary>
    private string ModalDisplay { get; set; } = "none";

    private string ModalClass { get; set; } = string.Empty;

    #region Methods

    /// <summary>
    /// Called from a store action subscription rather than a UI event, so it requests the re-render
    /// itself.
    /// </summary>
    private void Show()
    {
        ModalDisplay = "block;";
        ModalClass = "Show";
        ShowBackdrop = true;
        StateHasChanged();
    }

    /// <summary>
    /// Setting Model to null removes the EditForm from the tree. _pendingTaskResults is left alone
    /// here: Submit clears it to keep those outputs, while discard removes them first.
    /// </summary>
    private void Close()
    {
        ModalDisplay = "none";
        ModalClass = "";
        ShowBackdrop = false;
        Model = null;
        _taskChangeBlockedMessage = null;
        StateHasChanged();
    }

    #endregion

    /// <summary>
    /// The subscription is the only way the dialog opens: each ShowModalAction replaces Model and
    /// shows the modal.
    /// </summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();

        SubscribeToAction<ShowModalAction>(action =>
        {
            // Builds a new record with a new parameter list, so adding or removing entries never
            // changes the list inside the action. For comboboxes and multiple-source pickers whose
            // LookupSource is not cacheable, EntriesCache is dropped so the component loads fresh
            // entries. Condition caches are always dropped, and any other parameter passes through
            // as the same instance.
            var editableActivity = action.EditableActivity with
            {
                Parameters = action.EditableActivity.Parameters.Select(x => x switch
                {
                    Combobox<LongData> combobox => combobox with
                    {
                        EntriesCache = combobox.LookupSource.IsCacheable
                            ? combobox.EntriesCache
                            : null
                    },
                    Combobox<GuidData> combobox => combobox with
                    {
                        EntriesCache = combobox.LookupSource.IsCacheable
                            ? combobox.EntriesCache
                            : null
                    },
                    Combobox<StringData> combobox => combobox with
                    {
                        EntriesCache = combobox.LookupSource.IsCacheable
                            ? combobox.EntriesCache
                            : null
                    },
                    Combobox<ActivityResultParameterData> combobox => combobox with
                    {
                        EntriesCache = combobox.LookupSource.IsCacheable
                            ? combobox.EntriesCache
                            : null
                    },
                    Combobox<HttpRequestContentTypeData> combobox => combobox with
                    {
                        EntriesCache = combobox.LookupSource.IsCacheable
                            ? combobox.EntriesCache
                            : null
                    },
                    Combobox<HttpRequestMethodData> combobox => combobox with
                    {
                        EntriesCache = combobox.LookupSource.IsCacheable
                            ? combobox.EntriesCache
                            : null
                    },
                    Combobox<QueueItemPriorityData> combobox => combobox with
                    {
                        EntriesCache = combobox.LookupSource.IsCacheable
                            ? combobox.EntriesCache
                            : null
                    },
                    Combobox<QueueItemStatusData> combobox => combobox with
                    {
                        EntriesCache = combobox.LookupSource.IsCacheable
                            ? combobox.EntriesCache
                            : null
                    },
                    Combobox<QueueItemStatusProcessingData> combobox => combobox with
                    {
                        EntriesCache = combobox.LookupSource.IsCacheable
                            ? combobox.EntriesCache
                            : null
                    },
                    MultipleSourcesPicker multipleSourcesPicker => multipleSourcesPicker with
                    {
                        EntriesCache = multipleSourcesPicker.LookupSource.IsCacheable
                            ? multipleSourcesPicker.EntriesCache
                            : null
                    },
                    Condition condition => condition with { EntriesCache = null },
                    _ => x
                }).ToList()
            };

            // Assigning through the setter also creates a fresh EditContext for this copy.
            Model = editableActivity;

            // The display name comes from the activity definition cache, keyed by the activity's
            // unique name.
            if (ActivityDefinitionsCache.Value.AvailableActivitiesDefinitions.TryGetValue(Model.UniqueName, out var def))
            {
                DefinedDisplayName = def.ActivityInterface.DisplayName;
            }

            Show();
        });
    }
    
    /// <summary>
    /// Creates a new source after every render, so the token passed to comboboxes in a render comes
    /// from the source that is current while the tree is being built.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        CancellationTokenSource = new();
    }
    
    /// <summary>
    /// The module is imported once, because JS interop is only usable after the first render.
    /// Popovers and tooltips are re-initialised after every render so that newly rendered elements
    /// get them.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if(firstRender) {
            _module =
                await JsRuntime.InvokeAsync<IJSObjectReference>("import", "./Pages/Workflows/Components/Modal/WorkflowModal.razor.js?v=3.2.2");
        }

        if (_module != null) {
            await _module.InvokeVoidAsync("popoverInit");
            await _module.InvokeVoidAsync("tooltipsInit");
        }
    }

    /// <summary>
    /// Returns true if the given activity has any outgoing connections –
    /// i.e. some activity is wired to one of its result parameters,
    /// which would silently break when the target task is replaced.
    /// </summary>
    private bool HasDownstreamConnections(Guid activityId)
    {
        // If the activity is missing from the store, its own parameter set is empty and no
        // parameter is excluded.
        var activityState = State.Value.ActivitiesContainer.GetByKey(activityId);
        // The activity's own parameters are skipped, so a reference from the activity to itself
        // never counts as downstream.
        var currentActivityParamIds = activityState?.ParameterIds.ToHashSet() ?? [];
        var activityIdStr = activityId.ToString();

        // Checks every other parameter in the store. A picker holding an ActivityResult, a
        // Condition with a ResultParameter, and a ResultProp each compare their referenced
        // ActivityId. Only a parameter that matches none of these shapes has its Value text
        // searched for a data-id="guid" attribute, case-insensitively. A picker that references a
        // different activity therefore yields false without its text being scanned.
        return State.Value.ParametersContainer.ById
            .Where(kv => !currentActivityParamIds.Contains(kv.Key))
            .Select(kv => kv.Value)
            .Any(p =>
                p is MultipleSourcesPicker { MultiSourceValue: ActivityResult { ResultReference.ActivityId: var refActivityId } }
                    ? refActivityId == activityId
                    : p is Condition { ResultParameter.ActivityId: var condActivityId }
                        ? condActivityId == activityId
                        : p is ResultProp { ResultParameterState.ActivityId: var resultActivityId }
                            ? resultActivityId == activityId
                            : p.Value?.Contains($"data-id=\"{activityIdStr}\"", StringComparison.OrdinalIgnoreCase) ?? false);
    }

    /// <summary>
    /// Runs as the EditForm's OnValidSubmit, so it is reached only after validation passes.
    /// </summary>
    private void Submit()
    {
        if (_module != null) {
            // Submit is synchronous, so popover disposal is fired without waiting for it.
            _ = _module.InvokeVoidAsync("popoverDispose");
        }

        if (Model == null)
        {
            Close();
            return;
        }

        // Model is the edited copy; the stored activity with the same Id is the baseline for the
        // diff.
        var fetchResult = State.Value.ActivitiesContainer.ById.TryGetValue(Model?.Id
                                                                           ?? Guid.Empty, out var currentActivityState);

        // If the activity is no longer in the store, the method returns without dispatching or
        // closing, and the dialog stays open.
        if (!fetchResult || currentActivityState == null)
        {
            return;
        }

        // Parameter ids that no longer resolve in the store are dropped before diffing.
        var currentParameters = currentActivityState.ParameterIds
                                                    .Select(pId => State.Value.ParametersContainer.GetByKey(pId))
                                                    .Where(x => x is not null)!
                                                    .Cast<ActivityParameterState>();

        // The diff result is indexed below by all three ParameterOperation keys, so Calculate must
        // return an entry for each of them, even an empty one.
        var paramDiff = ParametersDiffCalculator.Calculate(currentParameters, Model.Parameters);

        // By default the outputs stay as stored. Only the two activity types below recompute them,
        // and those methods dispatch their own result add and remove actions before the parameter
        // actions.
        var resultIds = currentActivityState.ResultIds.ToList();

        if (currentActivityState.UniqueName == typeof(RunWorkActivity).FullName)
        {
            resultIds = AdjustRunWorkActivityResults(currentActivityState, paramDiff);
        }
        else if (currentActivityState.UniqueName == typeof(ParseDictionaryActivity).FullName)
        {
            resultIds = AdjustParseDictionaryActivityResults(currentActivityState, paramDiff);
        }
        
        // Each bulk action is dispatched only when its list is non-empty, in the order update,
        // create, delete.
        if (paramDiff[ParameterOperation.Update].Count != 0)
        {
            var updateParameters = new BulkUpdateParametersAction(Model.Id, paramDiff[ParameterOperation.Update]);

            Dispatcher.Dispatch(updateParameters);
        }

        if (paramDiff[ParameterOperation.Create].Count != 0)
        {
            var addParameters = new BulkAddParametersAction(Model.Id, paramDiff[ParameterOperation.Create]);

            Dispatcher.Dispatch(addParameters);
        }

        if (paramDiff[ParameterOperation.Delete].Count != 0)
        {
            // Removal needs only the ids of the deleted parameters.
            var removeParameters = new BulkRemoveParametersAction(Model.Id,
                                                                  paramDiff[ParameterOperation.Delete]
                                                                      .Select(o => o.Id));

            Dispatcher.Dispatch(removeParameters);
        }

        // ParameterIds follow Model's list order, so the order shown in the dialog becomes the
        // stored order.
        var updateActivityAction = new FullUpdateActivityAction(
            currentActivityState with
            {
                Name = Model.Name,
                Description = Model.Description,
                ParameterIds = [..Model.Parameters.Select(p => p.Id)],
                ResultIds = [..resultIds],
            },
            true);

        Dispatcher.Dispatch(updateActivityAction);

        // Cleared before Close so the outputs added by a task pick are kept as part of the saved
        // activity.
        _pendingTaskResults = null;

        Close();
    }
    
    private void AddParameter(ActivityParameterState parameter)
    {
        if (Model == null)
        {
            return;
        }

        // Assign the next key after the highest numeric key in use.
        // Named parameters (non-integer keys) are ignored.
        if (int.TryParse(parameter.Name, out _))
        {
            // Collects every name that parses as an integer. For example, names "1", "3" and "Key"
            // give a maximum of 3, so a numeric-named new parameter becomes "4"; with no numeric
            // names it becomes "1".
            var numericKeys = Model.Parameters
                .Where(x => int.TryParse(x.Name, out _))
                .Select(x => int.Parse(x.Name))
                .ToList();

            var maxKey = numericKeys.Count > 0 ? numericKeys.Max() : 0;
            // Mutates the incoming instance's Name before it is added.
            parameter.Name = (maxKey + 1).ToString();
        }

        Model.Parameters.Add(parameter);

        StateHasChanged();
    }
    
    /// <summary>
    /// List.Remove uses record value equality, so it removes the first parameter equal in every
    /// property, not necessarily the same reference.
    /// </summary>
    public void RemoveParameter(ActivityParameterState parameter)
    {
        if (Model == null)
        {
            return;
        }

        Model.Parameters.Remove(parameter);

        // Renumber all remaining numeric keys totally sequentially (1, 2, 3, …)
        // in original positional order. Named parameters (non-integer keys) are untouched.
        var nextKey = 1;
        // Example: ["1","2","Key","3"] with "2" removed becomes ["1","Key","3"] and is then
        // renamed to ["1","Key","2"]. Because `with` copies Id, component keys stay the same.
        for (var i = 0; i < Model.Parameters.Count; i++)
        {
            if (int.TryParse(Model.Parameters[i].Name, out _))
            {
                Model.Parameters[i] = Model.Parameters[i] with { Name = nextKey.ToString() };
                nextKey++;
            }
        }

        StateHasChanged();
    }
    
    /// <summary>
    /// Wired to the header's close button, so closing through it discards the edits.
    /// </summary>
    private async Task OnDiscardChangesClick()
    {
        if (_module != null) {
            await _module.InvokeVoidAsync("popoverDispose");
        }

        // Cancels the current token held by combobox components.
        await CancellationTokenSource.CancelAsync();

        // Only outputs added by task picks in this dialog are removed here, and the edited copy is
        // dropped with Model.
        RemovePendingTaskResults();
        // Must follow RemovePendingTaskResults, which needs Model.Id, and Close sets Model to
        // null.
        Close();
    }

    /// <summary>
    /// cb is the new state reported by the component. Until UpdateParameterValue runs, Model still
    /// holds the previous value under the same Id.
    /// </summary>
    private async Task UpdateComboboxValue<TValue>(Combobox<TValue> cb) where TValue : SelectorData, new()
    {
        // Guard: RunWorkActivity task cannot be changed while the activity has
        // outgoing connections – doing so would silently break those links.
        if (Model?.UniqueName == typeof(RunWorkActivity).FullName
            && cb.ComboboxValue is LongData newTask)
        {
            // Reads the previous task from Model, because cb already carries the newly picked one.
            var existingCb = Model.Parameters
                .FirstOrDefault(p => p.Id == cb.Id) as Combobox<LongData>;

            var currentTask = existingCb?.ComboboxValue?.Value;

            // Only a change away from an existing task is blocked, and only when other parameters
            // reference this activity. A first pick, where currentTask is null, or re-selecting
            // the same task always passes.
            if (currentTask.HasValue
                && currentTask.Value != newTask.Value
                && HasDownstreamConnections(Model.Id))
            {
                // surface the block reason in the modal
                _taskChangeBlockedMessage = Localizer["RunWorkActivityTaskChangeBlocked"];
                StateHasChanged();
                // Returns without writing cb into Model, so the previous task stays selected in
                // the edited copy.
                return;
            }
        }

        _taskChangeBlockedMessage = null;

        UpdateParameterValue(cb);

        if (Model?.UniqueName == typeof(RunWorkActivity).FullName)
        {
            if (cb.ComboboxValue is not LongData taskParam)
            {
                return;
            }

            var model = Model;
            // Fetches the picked task's parameters; the dialog may change while this is awaited.
            var taskParameters = await WorkParameterListService.ListByIdAsync(taskParam.Value);

            // The dialog may have closed or opened another activity during the await.
            if (!ReferenceEquals(Model, model))
            {
                return;
            }

            // Replaces the whole parameter list with the task combobox first, followed by one
            // multiple-source picker per task parameter. Any other parameter in Model is dropped,
            // and a task parameter of any other kind throws.
            Model.Parameters = [cb,
                                ..taskParameters.Items
                                                .Select(tp => tp switch
                                                {
                                                    WorkItemUserInputParameter p => new MultipleSourcesPicker(p),
                                                    WorkItemDataParameter p => new MultipleSourcesPicker(p),
                                                    _ => throw new ArgumentOutOfRangeException(nameof(tp))
                                                })];
            
            // Outputs from an earlier pick in this same dialog are removed first, so repeated
            // picks do not pile up outputs.
            RemovePendingTaskResults();
            if (State.Value.ActivitiesContainer.ById.TryGetValue(Model.Id, out var activity) && activity != null)
            {
                // Creates one output per picker, copying its name, type and value, and remembers
                // the list so discard can undo it. This only happens when the activity is still in
                // the store.
                _pendingTaskResults = Model.Parameters.OfType<MultipleSourcesPicker>()
                        .Where(p => p != null)
                        .Select(p => new ActivityResultState(p.Name, p.Type, p.Value))
                        .ToList();
                Dispatcher.Dispatch(new BulkAddResultsAction(activity, _pendingTaskResults));
            }
        }
        
        // Choosing an IMAP mail account resets the folder combobox, if the activity has one, so
        // its entries follow the new account.
        if (Model != null && cb.LookupSource is DropdownDataLookupSource.ImapMailAccounts)
        {
            var postServerFolderParam = Model.Parameters.OfType<Combobox<StringData>>()
                .FirstOrDefault(p => p.LookupSource is DropdownDataLookupSource.PostServerFolders);
            
            if(postServerFolderParam == null)
                return;
            
            RefreshDependentMailFolderParameter(cb, postServerFolderParam);
        }
    }
    
    /// <summary>
    /// Dispatches a removal only when there are pending outputs and the activity still exists. The
    /// pending list is reset to null in every case.
    /// </summary>
    private void RemovePendingTaskResults()
    {
        if (_pendingTaskResults is { Count: > 0 }
            && Model != null
            && State.Value.ActivitiesContainer.ById.TryGetValue(Model.Id, out var activity)
            && activity != null)
        {
            Dispatcher.Dispatch(new BulkRemoveResultsAction(activity, _pendingTaskResults));
        }

        _pendingTaskResults = null;
    }

    private void RefreshDependentMailFolderParameter<TValue>(
        Combobox<TValue> mailAccountParam,
        Combobox<StringData> postServerFolder) where TValue : SelectorData, new()
    {
        // The account id is taken only from a LongData value; any other value gives null.
        var mailAccountId = (mailAccountParam.ComboboxValue as LongData)?.Value;
    
        // Reset the dependent parameter to activate cascading dropdowns feature
        var resetFolderParam = postServerFolder with
        {
            LookupSource = new DropdownDataLookupSource.PostServerFolders(mailAccountId),
            EntriesCache = null,
            ComboboxValue = null,
            DisplayValue = null
        };
    
        // The folder parameter is found by Id; -1 means it is no longer in Model, and then nothing
        // is replaced.
        var folderParamIndex = Model?.Parameters.FindIndex(x => x.Id == postServerFolder.Id) ?? -1;
        
        if (folderParamIndex >= 0)
        {
            Model?.Parameters[folderParamIndex] = resetFolderParam;
        }
    
        StateHasChanged();
    }
    
    /// <summary>
    /// Replaces the parameter with the same Id; an unknown Id is ignored. No StateHasChanged call
    /// is needed, because callbacks created with this component as receiver re-render it after the
    /// handler returns.
    /// </summary>
    private void UpdateParameterValue(ActivityParameterState value)
    {
        if (Model == null)
        {
            return;
        }

        var index = Model.Parameters.FindIndex(x => x.Id == value.Id);

        if (index >= 0)
        {
            Model.Parameters[index] = value;
        }
    }

    /// <summary>
    /// Keeps outputs matched to multiple-source picker names. Example: stored outputs A and B, with
    /// pickers B and C among the created or updated parameters, give C added and A removed, so the
    /// ids become [A, B, C] minus A, which is [B, C].
    /// </summary>
    private List<Guid> AdjustRunWorkActivityResults(
        ActivityState activityState, 
        Dictionary<ParameterOperation, List<ActivityParameterState>> ops)
    {
        // Capture existing results eligible for re-assignment before making changes
        var oldResults = activityState.ResultIds
                                      .Select(rId => State.Value.ResultContainer.GetByKey(rId))
                                      .Where(x => x != null)!
                                      .Cast<ActivityResultState>()
                                      .ToList();

        // Combine only additive/update operations, filtering empty names
        var addOrUpdateParams = ops.Where(w => w.Key == ParameterOperation.Create ||
                                               w.Key == ParameterOperation.Update)
                                   .SelectMany(sm => sm.Value)
                                   .Where(w => w is MultipleSourcesPicker && !string.IsNullOrEmpty(w.Name))
                                   .ToList();

        // New results needed: parameters we are adding/updating that do not have a corresponding existing output yet
        var resultsToAdd = addOrUpdateParams
                           .Where(w => oldResults.All(a => a.Name != w.Name))
                           .Select(s => new ActivityResultState(s.Name, s.Type))
                           .ToList();

        // Dispatched before Submit's parameter actions.
        if (resultsToAdd.Count != 0)
        {
            Dispatcher.Dispatch(new BulkAddResultsAction(activityState, resultsToAdd));
        }

        // Outputs to remove: existing outputs that don’t correspond to any continuing or new parameters
        var resultsToRemove = oldResults
                              .Where(w => addOrUpdateParams
                                          .All(a => a.Name != w.Name))
                              .ToList();

        if (resultsToRemove.Count != 0)
        {
            Dispatcher.Dispatch(new BulkRemoveResultsAction(activityState, resultsToRemove));
        }

        // Final list of outputs
        var newResultIds = oldResults.Select(s => s.Id).ToList();

        newResultIds.AddRange(resultsToAdd.Select(s => s.Id));
        // Existing ids keep their order, and new ids are appended at the end.
        newResultIds = newResultIds.Except(resultsToRemove.Select(s => s.Id)).ToList();

        return newResultIds;
    }

    /// <summary>
    /// Same scheme as the RunWork version, but each output is keyed by a PlainText parameter's
    /// Value (the dictionary key text) rather than its Name, and every new output is typed String.
    /// </summary>
    private List<Guid> AdjustParseDictionaryActivityResults(
        ActivityState activityState,
        Dictionary<ParameterOperation, List<ActivityParameterState>> ops)
    {
        var oldResults = activityState.ResultIds.Select(rId => State.Value.ResultContainer.GetByKey(rId))
                                      .Where(x => x != null)!
                                      .Cast<ActivityResultState>()
                                      .ToList();

        var addOrUpdateParams = ops.Where(w => w.Key == ParameterOperation.Create ||
                                               w.Key == ParameterOperation.Update)
                                   .SelectMany(sm => sm.Value)
                                   .Where(w => w is PlainText && !string.IsNullOrEmpty(w.Value))
                                   .ToList();

        // Example: stored outputs "id" and "name", with PlainText values "name" and "email", give
        // "email" added and "id" removed.
        var resultsToAdd = addOrUpdateParams
                           .Where(w => oldResults.All(a => a.Name != w.Value))
                           .Select(s => new ActivityResultState(s.Value, ActivityDataTypes.String))
                           .ToList();
        
        if (resultsToAdd.Count != 0)
        {
            Dispatcher.Dispatch(new BulkAddResultsAction(activityState, resultsToAdd));
        }

        // An output is removed when no created or updated PlainText holds its name as Value.
        var resultsToRemove = oldResults.Where(w => addOrUpdateParams.All(a => a.Value != w.Name)).ToList();
        
        if (resultsToRemove.Count != 0)
        {
            Dispatcher.Dispatch(new BulkRemoveResultsAction(activityState, resultsToRemove));
        }

        var newResultIds = oldResults.Select(s => s.Id).ToList();

        newResultIds.AddRange(resultsToAdd.Select(s => s.Id));
        newResultIds = newResultIds.Except(resultsToRemove.Select(s => s.Id)).ToList();

        return newResultIds;
    }

    /// <summary>
    /// The outer div carries the visibility classes and style set by Show and Close.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal " + ModalClass);
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "style", "display:" + ModalDisplay);
        builder.AddAttribute(4, "autocomplete", "off");
        // Keying on the Model instance makes Blazor rebuild the subtree when a different activity
        // is opened, so child components never keep state from the previous one.
        builder.SetKey(Model);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "id", "activitySettingsModal");
        builder.AddAttribute(7, "class", "modal-dialog modal-xl modal-dialog-centered");
        builder.AddAttribute(8, "data-bs-target", "#activitySettingsModal");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "modal-content");

        // With no Model, only the empty dialog shell is rendered.
        if (Model != null)
        {
            builder.OpenComponent<EditForm>(11);
            builder.AddComponentParameter(12, "EditContext", _editContext);
            // Validation runs against _editContext before Submit is invoked.
            builder.AddComponentParameter(13, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            builder.AddComponentParameter(14, "FormName", "blockModal");
            // The EditContext passed by EditForm is ignored; the content reads Model directly.
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment<EditContext>)(_ => BuildFormContent));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (ShowBackdrop)
        {
            // The backdrop sits outside the dialog div and follows ShowBackdrop.
            builder.AddMarkupContent(16, "<div class=\"modal-backdrop fade show\"></div>");
        }
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // Header
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-header");
        builder.OpenElement(2, "h1");
        builder.AddAttribute(3, "class", "modal-title fs-5");
        builder.AddAttribute(4, "id", "exampleModalLabel");
        // Header text falls back from the definition's display name, to the localized type key, to
        // a literal key. IStringLocalizer returns the key itself when no resource matches.
        builder.AddContent(5, DefinedDisplayName ?? Localizer[Model?.LocalizedTypeKey ?? "Activity type not found"].Value);
        builder.CloseElement();
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "btn-close");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDiscardChangesClick));
        builder.CloseElement();
        builder.CloseElement();

        // Body
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "modal-body");

        if (_taskChangeBlockedMessage != null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "alert alert-danger mb-3");
            builder.AddAttribute(14, "role", "alert");
            builder.AddContent(15, _taskChangeBlockedMessage);
            builder.CloseElement();
        }

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "row mb-3");
        builder.OpenElement(18, "label");
        builder.AddAttribute(19, "class", "col-3 col-form-label form-label");
        builder.AddAttribute(20, "for", "nameInput");
        builder.AddContent(21, Localizer["Name"].Value);
        builder.CloseElement();
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "col-9");
        builder.OpenComponent<DxTextBox>(24);
        builder.AddComponentParameter(25, "required", true);
        builder.AddComponentParameter(26, "CssClass", "form-control dx-combo");
        builder.AddComponentParameter(27, "Id", "nameInput");
        // Only reached inside BuildRenderTree's Model != null branch, so the null-forgiving
        // operator holds.
        builder.AddComponentParameter(28, "Text", Model!.Name);
        // Edits are written straight into the Model copy; the expression lets the EditContext link
        // validation to Name.
        builder.AddComponentParameter(29, "TextChanged", EventCallback.Factory.Create<string>(this, value => Model!.Name = value));
        builder.AddComponentParameter(30, "TextExpression", (Expression<Func<string>>)(() => Model!.Name));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "row mb-3");
        builder.OpenElement(33, "label");
        builder.AddAttribute(34, "class", "col-3 col-form-label form-label");
        builder.AddAttribute(35, "for", "nameInput");
        builder.AddContent(36, Localizer["Description"].Value);
        builder.CloseElement();
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "col-9");
        builder.OpenComponent<DxTextBox>(39);
        builder.AddComponentParameter(40, "Id", "descriptionInput");
        builder.AddComponentParameter(41, "CssClass", "form-control dx-combo");
        builder.AddComponentParameter(42, "Text", Model.Description);
        builder.AddComponentParameter(43, "TextChanged", EventCallback.Factory.Create<string>(this, value => Model!.Description = value));
        builder.AddComponentParameter(44, "TextExpression", (Expression<Func<string>>)(() => Model!.Description));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The divider appears only when there is at least one parameter.
        if (Model.Parameters.Count > 0)
        {
            builder.AddMarkupContent(45, "<hr class=\"border border-1 border-info\">");
        }

        if (Model.UniqueName == typeof(ConditionActivity).FullName)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "row mb-3");
            builder.OpenElement(48, "label");
            builder.AddAttribute(49, "class", "col-3 col-form-label form-label");
            builder.AddContent(50, Localizer["ConditionParameters_Label"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Every descendant that declares a cascading parameter of this type receives this
        // instance.
        builder.OpenComponent<CascadingValue<WorkflowModal>>(51);
        builder.AddComponentParameter(52, "Value", this);
        builder.AddComponentParameter(53, "ChildContent", (RenderFragment)BuildParameterList);
        builder.CloseComponent();

        // Footer
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "modal-footer");

        // Each activity type gets its own add button. AddFooterButton uses five sequence numbers
        // from its start value, so the starts 60 to 100 never overlap.
        if (Model.UniqueName == typeof(ConditionActivity).FullName)
        {
            // A new Condition is built on each click, because the lambda runs per click.
            AddFooterButton(builder, 60, "AddParameter",
                () => AddParameter(new Condition(string.Empty, ComparisonOperators.Equal, null)));
        }

        if (Model.UniqueName == typeof(EmailMonitoringActivity).FullName)
        {
            AddFooterButton(builder, 70, "AddFilter",
                () => AddParameter(new Filter(string.Empty,
                    new ParameterDisplayMetadata(typeof(Filter), string.Empty, false, false, null, false))));
        }

        if (Model.UniqueName == typeof(ParseDictionaryActivity).FullName)
        {
            // The parameter is created during rendering and captured by the click handler. Its
            // name "Key" is not numeric, so AddParameter keeps it.
            var keyMetadata = new ParameterDisplayMetadata(typeof(PlainText), "Key", false, false, null, false)
            {
                DisplayOnBlock = false,
                AllowClear = true
            };
            var newDictParameter = new PlainText("Key", keyMetadata);

            AddFooterButton(builder, 80, "AddDictionaryKey", () => AddParameter(newDictParameter));
        }

        if (Model.UniqueName == typeof(ConfirmationActivity).FullName)
        {
            var answerMetadata = new ParameterDisplayMetadata(typeof(PlainText), "1", false, false, null, false)
            {
                DisplayOnBlock = false,
                AllowClear = true,
                DisplayNameAsIs = true
            };
            // The name "1" parses as a number, so AddParameter renames it to the next free numeric
            // key.
            var newAnswerParameter = new PlainText("1", answerMetadata);

            AddFooterButton(builder, 90, "AddAnswer", () => AddParameter(newAnswerParameter));
        }

        if (Model.UniqueName == typeof(HttpRequestActivity).FullName)
        {
            var queryParamMetadata = new ParameterDisplayMetadata(typeof(MultipleSourcesPicker), "QueryParam", false, false, null, false)
            {
                AllowClear = true
            };
            // A query parameter whose name the user may edit.
            var httpQueryParam = new MultipleSourcesPicker("QueryParam", ParameterSourceTypes.Text, queryParamMetadata)
            {
                IsNameEditable = true
            };

            AddFooterButton(builder, 100, "AddParameter_button", () => AddParameter(httpQueryParam));
        }

        // A submit button, so clicking it runs the EditForm's validation and then Submit.
        builder.OpenElement(110, "button");
        builder.AddAttribute(111, "type", "submit");
        builder.AddAttribute(112, "class", "btn btn-primary");
        builder.AddContent(113, Localizer["Save"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildParameterList(RenderTreeBuilder builder)
    {
        // Dispatches on the runtime parameter type. Each case starts its own block of sequence
        // numbers (four for comboboxes, three for the others), and every component is keyed by
        // parameter Id.
        foreach (var parameter in Model!.Parameters)
        {
            switch (parameter)
            {
                case Combobox<LongData> p:
                    AddComboboxParameter(builder, 0, p);
                    break;
                case Combobox<GuidData> p:
                    AddComboboxParameter(builder, 4, p);
                    break;
                case Combobox<ActivityResultParameterData> p:
                    AddComboboxParameter(builder, 8, p);
                    break;
                case Combobox<HttpRequestContentTypeData> p:
                    AddComboboxParameter(builder, 12, p);
                    break;
                case Combobox<HttpRequestMethodData> p:
                    AddComboboxParameter(builder, 16, p);
                    break;
                case Combobox<QueueItemPriorityData> p:
                    AddComboboxParameter(builder, 20, p);
                    break;
                case Combobox<QueueItemStatusData> p:
                    AddComboboxParameter(builder, 24, p);
                    break;
                case Combobox<QueueItemStatusProcessingData> p:
                    AddComboboxParameter(builder, 28, p);
                    break;
                case Combobox<StringData> p:
                    AddComboboxParameter(builder, 32, p);
                    break;
                case PlainNumber p:
                    AddParameterComponent<PlainNumberParameter, PlainNumber>(builder, 36, p);
                    break;
                case Checkbox p:
                    AddParameterComponent<CheckboxParameter, Checkbox>(builder, 39, p);
                    break;
                case PlainText p:
                    AddParameterComponent<PlainTextParameter, PlainText>(builder, 42, p);
                    break;
                case Condition p:
                    AddParameterComponent<ConditionParameter, Condition>(builder, 45, p);
                    break;
                case Filter p:
                    AddParameterComponent<FilterParameter, Filter>(builder, 48, p);
                    break;
                case MultipleSourcesPicker p:
                    AddParameterComponent<MultipleSourceParameter, MultipleSourcesPicker>(builder, 51, p);
                    break;
                case RichText p:
                    AddParameterComponent<RichTextParameter, RichText>(builder, 54, p);
                    break;
                case SecureText p:
                    AddParameterComponent<SecureTextParameter, SecureText>(builder, 57, p);
                    break;
                case AdvancedText p:
                    AddParameterComponent<AdvancedTextParameter, AdvancedText>(builder, 60, p);
                    break;
                case DatePicker p:
                    AddParameterComponent<DataPickerParameter, DatePicker>(builder, 63, p);
                    break;
                case MultilinePlainText p:
                    AddParameterComponent<MultilinePlainTextParameter, MultilinePlainText>(builder, 66, p);
                    break;
                case ResultProp p:
                    AddParameterComponent<ResultSelectionParameter, ResultProp>(builder, 69, p);
                    break;
                // Any parameter type without a case is shown as a read-only notice naming its
                // type.
                default:
                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "class", "form-control");
                    builder.OpenElement(74, "span");
                    builder.AddContent(75, Localizer["WorkflowModal_UnsupportedParameterType"].Value);
                    builder.AddContent(76, ": ");
                    builder.AddContent(77, parameter.GetType());
                    builder.AddContent(78, ")");
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
            }
        }
    }

    /// <summary>
    /// Comboboxes alone receive the cancellation token. Their change callback goes to
    /// UpdateComboboxValue, which applies the task guard, the task reload and the mail-folder
    /// reset.
    /// </summary>
    private void AddComboboxParameter<TValue>(RenderTreeBuilder builder, int sequence, Combobox<TValue> parameter)
        where TValue : SelectorData, new()
    {
        builder.OpenComponent<ComboboxParameter<TValue>>(sequence);
        builder.AddComponentParameter(sequence + 1, "CancellationToken", CancellationTokenSource.Token);
        builder.AddComponentParameter(sequence + 2, "ParameterState", parameter);
        builder.AddComponentParameter(sequence + 3, "ParameterStateChanged",
            EventCallback.Factory.Create<Combobox<TValue>>(this, UpdateComboboxValue<TValue>));
        builder.SetKey(parameter.Id);
        builder.CloseComponent();
    }

    /// <summary>
    /// Changes from non-combobox parameters only replace the entry in Model through
    /// UpdateParameterValue.
    /// </summary>
    private void AddParameterComponent<TComponent, TState>(RenderTreeBuilder builder, int sequence, TState parameter)
        where TComponent : IComponent
        where TState : ActivityParameterState
    {
        builder.OpenComponent<TComponent>(sequence);
        builder.AddComponentParameter(sequence + 1, "ParameterState", parameter);
        builder.AddComponentParameter(sequence + 2, "ParameterStateChanged",
            EventCallback.Factory.Create<TState>(this, UpdateParameterValue));
        builder.SetKey(parameter.Id);
        builder.CloseComponent();
    }

    private void AddFooterButton(RenderTreeBuilder builder, int sequence, string textKey, Action onClick)
    {
        builder.OpenElement(sequence, "button");
        builder.AddAttribute(sequence + 1, "type", "button");
        builder.AddAttribute(sequence + 2, "class", "btn btn-secondary");
        builder.AddAttribute(sequence + 3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(sequence + 4, Localizer[textKey].Value);
        builder.CloseElement();
    }

    /// <summary>
    /// Model instance for ActivitySettingsModal view
    /// </summary>
    public record ActivityModel
    {
        public Guid Id { get; init; }
        public string Name { get; set; } = "";
        public string UniqueName { get; set; } = "";
        public string Description { get; set; } = "";
        public string LocalizedTypeKey { get; set; } = "";
        public List<ActivityParameterState> Parameters { get; set; } = [];
    
        /// <summary>
        /// Converts data from state to inner format
        /// </summary>
        public static ActivityModel SaturateFromState(Guid activityId, WorkflowSequenceState globalState)
        {
            // ActivitiesContainer.ById is indexed directly, not through TryGetValue.
            var activityState = globalState.ActivitiesContainer.ById[activityId];
            // Parameter ids that do not resolve to a parameter are left out of the list.
            var parameterStates = activityState.ParameterIds
                .Select(pId => globalState.ParametersContainer.GetByKey(pId))
                .Where(x => x is not null)
                .ToList();

            return new ActivityModel
            {
                Id = activityState.Id,
                Name = activityState.Name,
                UniqueName = activityState.UniqueName,
                Description = activityState.Description,
                LocalizedTypeKey = activityState.LocalizedTypeKey,
                Parameters = parameterStates!,
            };
        }
    }
    
    /// <summary>
    /// Keys of the diff dictionary that Submit and the output-adjusting methods read.
    /// </summary>
    protected internal enum ParameterOperation
    {
        Create = 1,
        Update = 2,
        Delete = 3
    }
}
