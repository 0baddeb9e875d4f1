/*
 * Edits one workflow activity in a modal dialog backed by the Fluxor workflow store. A
 * ShowModalAction loads a copy of the activity into Model, and the user's edits change only that
 * copy. The exception is picking a task for a RunWorkActivity: that pushes the task's results into
 * the store at once and records them in _pendingTaskResults. Submit diffs the edited parameters
 * against the stored ones, dispatches bulk create, update and delete actions, rebuilds the result
 * list for two activity types and then replaces the activity. Discarding cancels the token source
 * and takes the pending results back out before the dialog closes.
 */
using System.Collections.Immutable;
using AutoMapper;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.Services.WorkflowsUI.Diagram;
using Master.Services.WorkflowsUI.Dropdowns;
using Master.Store.ActivityDefinitionsUseCase;
using static Master.Store.ModalUseCase.ActivitySettingsModalActions;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using static EVVIVIO.Master.Workflows.Contracts.Models.Parameters.SelectorData;
using Task = System.Threading.Tasks.Task;

namespace Master.Pages.Workflows.Components.Modal
{
    public partial class WorkflowModal : FluxorComponent
    {
        /// <summary>
        /// Keys of the dictionary returned by ParametersDiffCalculator.Calculate. Submit reads all
        /// three keys with the indexer, so that dictionary must hold an entry for each of them,
        /// even if the entry is an empty list.
        /// </summary>
        protected internal enum ParameterOperation
        {
            Create = 1,
            Update = 2,
            Delete = 3
        }
        
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = null!;
        
        /// <summary>
        /// Working copy of the activity being edited, or null while the dialog is closed. It is
        /// assigned through Model so that each non-null copy gets its own EditContext.
        /// </summary>
        private ActivityModel? _model;
        private IJSObjectReference? _module;
        /// <summary>
        /// Localized text shown when a RunWorkActivity task change was refused. It is cleared on
        /// close and on every accepted combobox change.
        /// </summary>
        private string? _taskChangeBlockedMessage;
        /// <summary>
        /// Results dispatched to the store for the task picked during this dialog session. They are
        /// removed again when another task is picked or the changes are discarded. After a
        /// successful Submit they stay in the store and only this field is cleared.
        /// </summary>
        private List<ActivityResultState>? _pendingTaskResults;
        
        /// <summary>
        /// Form model for one activity. Id is fixed at creation, while Parameters is a list the
        /// dialog edits in place, replacing entries matched by Id.
        /// </summary>
        public record ActivityModel
        {
            public required Guid Id { get; init; }

            public string  Name { get; set; } = "";
            
            public string  UniqueName { get; set; } = "";
            
            public string  Description { get; set; } = "";
            
            public string  LocalizedTypeKey { get; set; } = "";
            
            public List<ActivityParameterState> Parameters { get; set; } = new();
            
            /// <summary>
            /// Looks up parameter states in ParameterIds order and drops ids with no stored
            /// parameter, so Parameters can be shorter than ParameterIds.
            /// </summary>
            public static ActivityModel SaturateFromState(Guid activityId, WorkflowSequenceState globalState)
            {
                var activityState = globalState.ActivitiesContainer.ById[activityId];
                var parameterStates = activityState.ParameterIds
                    .Select(pId => globalState.ParametersContainer.GetByKey(pId))
                    .Where(x => x != null)
                    .ToList()!;
                
                return new ActivityModel()
                {
                    Id = activityState.Id,
                    Name = activityState.Name,
                    UniqueName = activityState.UniqueName,
                    Description = activityState.Description,
                    LocalizedTypeKey = activityState.LocalizedTypeKey,
                    Parameters = parameterStates
                };
            }
        }
        
        /// <summary>
        /// The setter rebuilds _editContext whenever a non-null model is assigned, so the form's
        /// edit context always wraps the current copy.
        /// </summary>
        [SupplyParameterFromForm]
        public ActivityModel? Model
        {
            get => _model;
            private set
            {
                _model = value;
                if (_model != null)
                    _editContext = new EditContext(_model);
            }
        }
        
        protected string? DefinedDisplayName { get; set; }

        /// <summary>
        /// Inline display style and CSS class of the dialog. Show and Close switch them together
        /// with ShowBackdrop.
        /// </summary>
        string modalDisplay = "none";
        string modalClass = "";
        
        [Inject]
        IState<WorkflowSequenceState> State { get; set; } = null!;
        
        [Inject]
        IDispatcher Dispatcher { get; set; } = null!;
        
        [Inject]
        IJSRuntime JsRuntime { get; set; } = null!;
        
        [Inject]
        IMapper Mapper { get; set; } = null!;
        
        [Inject]
        IWorkParameterListService WorkParameterListService { get; set; } = null!;
        
        [Inject]
        IStringLocalizer<Master.Shared.SharedResource> Localizer { get; set; } = null!;
        
        [Inject]
        IState<ActivityDefinitionsCacheState> ActivityDefinitionsCache { get; set; } = null!;
        
        /// <summary>
        /// Replaced with a new source after every render in OnAfterRender, and cancelled by
        /// OnDiscardChangesClick.
        /// </summary>
        CancellationTokenSource CancellationTokenSource { get; set; } = null!;

        bool ShowBackdrop { get; set; }

        void Show()
        {
            modalDisplay = "block;";
            modalClass = "Show";
            ShowBackdrop = true;

            StateHasChanged();
        }

        /// <summary>
        /// Hides the dialog and drops the working copy. _pendingTaskResults is not touched here, so
        /// callers that must remove or keep pending results do so before calling Close.
        /// </summary>
        void Close()
        {
            modalDisplay = "none";
            modalClass = "";
            ShowBackdrop = false;
            Model = null;
            _taskChangeBlockedMessage = null;
            
            StateHasChanged();
        }
        
        protected override void OnInitialized()
        {
            base.OnInitialized();
            
            // Each parameter of the incoming activity is copied. Comboboxes and multiple-source
            // pickers keep their EntriesCache only when their lookup source is cacheable;
            // otherwise they start with no cached entries. Condition parameters always lose their
            // cache, and every other kind is passed through as the same instance.
            SubscribeToAction<ShowModalAction>(action =>
            {
                var parameterState = action.EditableActivity.Parameters.Select(x =>
                {
                    return x switch
                    {
                        ActivityParameterState.Combobox<LongData> cb when cb.LookupSource.IsCacheable => cb with { EntriesCache = cb.EntriesCache },
                        ActivityParameterState.Combobox<LongData> cb => cb with { EntriesCache = null },
                        ActivityParameterState.Combobox<GuidData> cb when cb.LookupSource.IsCacheable => cb with { EntriesCache = cb.EntriesCache },
                        ActivityParameterState.Combobox<GuidData> cb => cb with { EntriesCache = null },
                        ActivityParameterState.Combobox<StringData> cb when cb.LookupSource.IsCacheable => cb with { EntriesCache = cb.EntriesCache },
                        ActivityParameterState.Combobox<StringData> cb => cb with { EntriesCache = null },
                        ActivityParameterState.Combobox<ActivityResultParameterData> cb when cb.LookupSource.IsCacheable => cb with { EntriesCache = cb.EntriesCache }, 
                        ActivityParameterState.Combobox<ActivityResultParameterData> cb => cb with { EntriesCache = null }, 
                        ActivityParameterState.Combobox<HttpRequestContentTypeData> cb when cb.LookupSource.IsCacheable => cb with { EntriesCache = cb.EntriesCache },
                        ActivityParameterState.Combobox<HttpRequestContentTypeData> cb => cb with { EntriesCache = null },
                        ActivityParameterState.Combobox<HttpRequestMethodData> cb when cb.LookupSource.IsCacheable => cb with { EntriesCache = cb.EntriesCache },
                        ActivityParameterState.Combobox<HttpRequestMethodData> cb => cb with { EntriesCache = null },
                        ActivityParameterState.Combobox<QueueItemPriorityData> cb when cb.LookupSource.IsCacheable => cb with { EntriesCache = cb.EntriesCache },
                        ActivityParameterState.Combobox<QueueItemPriorityData> cb => cb with { EntriesCache = null },
                        ActivityParameterState.Combobox<QueueItemStatusData> cb when cb.LookupSource.IsCacheable => cb with { EntriesCache = cb.EntriesCache },
                        ActivityParameterState.Combobox<QueueItemStatusData> cb => cb with { EntriesCache = null },
                        ActivityParameterState.Combobox<QueueItemStatusProcessingData> cb when cb.LookupSource.IsCacheable => cb with { EntriesCache = cb.EntriesCache },
                        ActivityParameterState.Combobox<QueueItemStatusProcessingData> cb => cb with { EntriesCache = null },
                        ActivityParameterState.MultipleSourcesPicker cb when cb.LookupSource.IsCacheable => cb with { EntriesCache = cb.EntriesCache },
                        ActivityParameterState.MultipleSourcesPicker cb => cb with { EntriesCache = null },
                        ActivityParameterState.Condition cb => cb with { EntriesCache = null },
                        _ => x
                    };
                }).ToList();
                
                // The with expression gives a new record holding the new list, so later edits to
                // Model.Parameters do not change the list carried by the action.
                Model = action.EditableActivity with { Parameters = parameterState };
                
                // DefinedDisplayName comes from the cached activity definition with the same
                // UniqueName. When no definition matches, it is not assigned here.
                if (ActivityDefinitionsCache.Value.AvailableActivitiesDefinitions.TryGetValue(Model.UniqueName, out var definedActivity))
                {
                    DefinedDisplayName = definedActivity.ActivityInterface.DisplayName;
                }

                Show();
            });
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Because a new source is created after each render, OnDiscardChangesClick cancels
            // whichever source is current.
            CancellationTokenSource = new CancellationTokenSource();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // The JS module is imported once, on the first render. popoverInit and tooltipsInit
            // then run after every render, so elements that appear in later renders are set up
            // too.
            if (firstRender)
            {
                _module = await JsRuntime.InvokeAsync<IJSObjectReference>("import", "./Pages/Workflows/Components/Modal/WorkflowModal.razor.js?v=3.2.2");
            }

            if (_module is not null)
            {
                await _module.InvokeVoidAsync("popoverInit");
                await _module.InvokeVoidAsync("tooltipsInit");
            }
        }
        
        private EditContext? _editContext;
        
        // check if current activity has downstream connections/parameters referencing it
        private bool HasDownstreamConnections(Guid activityId)
        {
            // Parameters owned by the activity itself are excluded first, so only references from
            // other activities count. A parameter counts when its picked activity result, its
            // condition result or its result property names this activity. AdvancedText and
            // RichText count when their value contains data-id="<activity id>", compared ignoring
            // case, so an upper-case id in the markup still matches. Every other kind never
            // counts. If the activity is not in the store, its owned set is empty and all
            // parameters are checked.
            var activityState = State.Value.ActivitiesContainer.GetByKey(activityId);
            var currentActivityParamIds = activityState?.ParameterIds.ToHashSet() ?? new HashSet<Guid>();
            var activityIdStr = activityId.ToString();
            return State.Value.ParametersContainer.ById
                .Where(kv => !currentActivityParamIds.Contains(kv.Key))
                .Select(kv => kv.Value)
                .Any(p => p switch
                {
                    ActivityParameterState.MultipleSourcesPicker { MultiSourceValue: MultiSourceValue.ActivityResult { ResultReference.ActivityId: var refId } } => refId == activityId,
                    ActivityParameterState.Condition { ResultParameter.ActivityId: var refId } => refId == activityId,
                    ActivityParameterState.ResultProp { ResultParameterState.ActivityId: var refId } => refId == activityId,
                    ActivityParameterState.AdvancedText or ActivityParameterState.RichText
                        => p.Value?.Contains($"data-id=\"{activityIdStr}\"", StringComparison.OrdinalIgnoreCase) == true,
                    _ => false
                });
        }
        
        void Submit()
        {
            // Popovers are disposed before the dialog content goes away.
            if (_module is not null)
                _module.InvokeVoidAsync("popoverDispose");
            
            if (Model is null)
            {
                Close();
                return;
            }
            
            // Saving proceeds only when the activity is still in the store. Otherwise nothing is
            // dispatched and the dialog stays open.
            var modelExists = State.Value.ActivitiesContainer.ById.TryGetValue(Model?.Id ?? Guid.Empty, out var originalModel);

            if (modelExists && originalModel is not null)
            {
                // create, update, delete newly changed parameters
                var originalParameters = originalModel.ParameterIds.Select(pId => State.Value.ParametersContainer.GetByKey(pId)).Where(x => x != null).ToList()!;
                // The stored parameters are gathered the same way SaturateFromState does it, and
                // the calculator's result is then read as one parameter list per operation.
                var parameterOps = ParametersDiffCalculator.Calculate(originalParameters, Model.Parameters);

                // Result ids default to the stored ones; only the two activity types below rebuild
                // them.
                var resultIds = originalModel.ResultIds.ToList();
                
                // adjust results for RunWorkActivity, process create and update vs user input parameters
                if (originalModel.UniqueName == typeof(RunWorkActivity).FullName)
                    resultIds = AdjustRunWorkActivityResults(originalModel, parameterOps);
                
                // adjust results for ParseDictionaryActivity, process update and recreate parameter results (results does not store keys)
                if (originalModel.UniqueName == typeof(ParseDictionaryActivity).FullName)
                    resultIds = AdjustParseDictionaryActivityResults(originalModel, parameterOps);

                // Updates, additions and removals are dispatched in that order, each only when its
                // list is non-empty. Removals send just the parameter ids.
                if (parameterOps[ParameterOperation.Update].Count > 0)
                    Dispatcher.Dispatch(new BulkUpdateParametersAction(Model.Id, parameterOps[ParameterOperation.Update]));
                
                if (parameterOps[ParameterOperation.Create].Count > 0)
                    Dispatcher.Dispatch(new BulkAddParametersAction(Model.Id, parameterOps[ParameterOperation.Create]));
                
                if (parameterOps[ParameterOperation.Delete].Count > 0)
                    Dispatcher.Dispatch(new BulkRemoveParametersAction(Model.Id, parameterOps[ParameterOperation.Delete].Select(o => o.Id)));
                
                // The activity is rebuilt from its stored state, so fields the dialog does not
                // edit are kept. Only Name, Description, the parameter ids in the dialog's current
                // order and the adjusted result ids are taken from the edit.
                Dispatcher.Dispatch(new FullUpdateActivityAction(originalModel with
                {
                    Name = Model.Name,
                    Description = Model.Description,
                    ParameterIds = Model.Parameters.Select(p => p.Id).ToArray().ToImmutableList(),
                    ResultIds = resultIds.ToArray().ToImmutableList()
                }, true));
                
                // Clearing the field before Close keeps the chosen task's results in the store.
                // OnDiscardChangesClick instead removes them.
                _pendingTaskResults = null;
                Close();
            }
        }
        
        void AddParameter(ActivityParameterState parameter)
        {
            if (Model is null) return;

            // Numerically named parameters form a sequence. A new numerically named one is renamed
            // to one more than the largest numeric name present: existing names "1", "2" and "Url"
            // give "3", and a list with no numeric names gives "1". Other names are kept as given.
            // The passed object itself is renamed before it is added.
            if (int.TryParse(parameter.Name, out _))
            {
                var existingParamsIndexes = Model.Parameters
                    .Where(x => int.TryParse(x.Name, out _))
                    .Select(x => int.Parse(x.Name));
                
                var maximum = existingParamsIndexes.Any() ? existingParamsIndexes.Max() : 0;
                parameter.Name = (maximum + 1).ToString();
            }
            
            Model.Parameters.Add(parameter);
            
            StateHasChanged();
        }

        public void RemoveParameter(ActivityParameterState parameter)
        {
            if (Model is null) return;
            
            // Removes the first entry equal to parameter.
            Model.Parameters.Remove(parameter);
            
            // Numeric names are then renumbered 1, 2, 3 in list order. For example, "1", "3",
            // "Url", "4" become "1", "2", "Url", "3", and each renamed entry is replaced by a new
            // record.
            var nextIndex = 1;
            
            for (var i = 0; i < Model.Parameters.Count; i++)
            {
                if (int.TryParse(Model.Parameters[i].Name, out _))
                {
                    Model.Parameters[i] = Model.Parameters[i] with { Name = nextIndex.ToString() };
                    nextIndex++;
                }
            }
            
            StateHasChanged();
        }
        
        async Task OnDiscardChangesClick()
        {
            if (_module is not null)
                await _module.InvokeVoidAsync("popoverDispose");
            
            await CancellationTokenSource.CancelAsync();
            // RemovePendingTaskResults finds the activity through Model, so it must run before
            // Close sets Model to null.
            RemovePendingTaskResults();
            Close();
        }
        
        /// <summary>
        /// Applies a combobox change to Model. For a RunWorkActivity, a change of task is refused
        /// while other activities reference this one. An accepted task change replaces all
        /// parameters with the task's own and pushes its results to the store. Choosing a mail
        /// account resets the dependent folder combobox.
        /// </summary>
        async Task UpdateComboboxValue<TValue>(ActivityParameterState.Combobox<TValue> cb) where TValue : SelectorData, new()
        {
            // block task change if it has connections 
            if (Model?.UniqueName == typeof(RunWorkActivity).FullName
                && cb.ComboboxValue is LongData newParamValue)
            {
                // Model still holds the previous value here because UpdateParameterValue has not
                // run yet. Refusal needs a previous value, a different new value and downstream
                // references, so choosing a task for the first time is never blocked.
                var oldParam = Model.Parameters.FirstOrDefault(p => p.Id == cb.Id) as ActivityParameterState.Combobox<LongData>;
                if (oldParam?.ComboboxValue?.Value is { } oldValue
                    && oldValue != newParamValue.Value
                    && HasDownstreamConnections(Model.Id))
                {
                    // Returning before UpdateParameterValue leaves the old task selected in Model.
                    _taskChangeBlockedMessage = Localizer["RunWorkActivityTaskChangeBlocked"];
                    StateHasChanged();
                    
                    return;
                }
            }
            
            _taskChangeBlockedMessage = null;
            UpdateParameterValue(cb);
            
            // recreate parameters from selected user input task 
            if (Model?.UniqueName == typeof(RunWorkActivity).FullName)
            {
                if (cb.ComboboxValue is not LongData paramValue)
                    return;
                
                var model = Model;
                // Loads the parameters defined for the selected task.
                var parametersData = await WorkParameterListService.ListByIdAsync(paramValue.Value);
                // The dialog may have closed or opened another activity during the await.
                if (!ReferenceEquals(Model, model))
                    return;
                // Each user-input or data parameter of the task becomes a multiple-source picker,
                // and any other kind throws ArgumentOutOfRangeException. The Select is lazy, so
                // the exception appears when the sequence is enumerated below.
                var recreatedParametersFromTask = parametersData.Items.Select(tp =>
                    tp switch
                    {
                        WorkItemUserInputParameter param => new ActivityParameterState.MultipleSourcesPicker(param),
                        WorkItemDataParameter  param => new ActivityParameterState.MultipleSourcesPicker(param),
                        _ => throw new ArgumentOutOfRangeException(nameof(tp))
                    }
                );

                Model.Parameters = new List<ActivityParameterState> { cb }; // set first parameter to combobox with selected user input task 
                Model.Parameters.AddRange(recreatedParametersFromTask); // add user input parameters
                
                // also recreate results for dropdowns
                RemovePendingTaskResults();
                State.Value.ActivitiesContainer.ById.TryGetValue(Model.Id, out var currentActivity);

                // The earlier pending results were removed just above, so switching tasks several
                // times leaves only the latest task's results. Each new result takes its name,
                // type and value from a task parameter. The results are remembered so that
                // discarding the dialog can remove them again.
                if (currentActivity != null)
                {
                    // update State with results immediately
                    _pendingTaskResults = recreatedParametersFromTask.Where(p => p != null).Select(p => new ActivityResultState(p.Name, p.Type, p.Value)).ToList();
                    Dispatcher.Dispatch(new BulkAddResultsAction(currentActivity, _pendingTaskResults));
                }
            }
            
            // refresh EntriesCache for dependent ImapMailAccounts / PostServerFolders combobox
            if (Model != null && cb.LookupSource is DropdownDataLookupSource.ImapMailAccounts)
            {
                // Only the first PostServerFolders combobox with string values is refreshed; if
                // there is none, nothing more happens.
                var postServerFolder = Model.Parameters
                    .OfType<ActivityParameterState.Combobox<StringData>>()
                    .FirstOrDefault(p => p.LookupSource is DropdownDataLookupSource.PostServerFolders);
                
                if (postServerFolder is null) return;
                this.RefreshDependentMailFolderParameter(cb, postServerFolder);
            }
        }
        
        void RefreshDependentMailFolderParameter<TValue>(ActivityParameterState.Combobox<TValue> mailAccountParam, ActivityParameterState.Combobox<StringData> postServerFolder) where TValue : SelectorData, new()
        {
            // A selection that is not LongData, or no selection at all, gives a null account id
            // for the new lookup source.
            var selectedMailAccountId = (mailAccountParam.ComboboxValue as LongData)?.Value;
            
            // Cache, value and display text are cleared, so the folder combobox holds no entries
            // or selection from the previous account.
            var updatedPostServerFolder = postServerFolder with
            {
                LookupSource = new DropdownDataLookupSource.PostServerFolders(selectedMailAccountId),
                EntriesCache = null,
                ComboboxValue = null,
                DisplayValue = null
            };
            
            // The folder parameter is replaced by Id. If it is no longer in the list, nothing is
            // replaced, but the component still re-renders.
            var postServerFolderIndex = Model!.Parameters.FindIndex(x => x.Id == postServerFolder.Id);
            
            if (postServerFolderIndex >= 0)
                Model.Parameters[postServerFolderIndex] = updatedPostServerFolder;
            
            StateHasChanged();
        }

        /// <summary>
        /// Replaces the entry that has the same Id and ignores values whose Id is not present. It
        /// does not trigger a re-render itself.
        /// </summary>
        void UpdateParameterValue(ActivityParameterState value)
        {
            if (Model is null) return;
            
            var index = Model.Parameters.FindIndex(x => x.Id == value.Id);

            if (index >= 0)
                Model.Parameters[index] = value;
        }
        
        void RemovePendingTaskResults()
        {
            // Removal needs the open activity, reached through Model, to still exist in the store.
            // The field is cleared in every case, so the same results are never removed twice.
            if (_pendingTaskResults is { Count: > 0 } && Model != null
                && State.Value.ActivitiesContainer.ById.TryGetValue(Model.Id, out var activity) && activity != null)
                Dispatcher.Dispatch(new BulkRemoveResultsAction(activity, _pendingTaskResults));
            _pendingTaskResults = null;
        }
        
        /// <summary>
        /// RunWorkActivity results mirror its picker parameters by Name; pickers with empty names
        /// are ignored. For example, with stored results "A" and "B" and pickers named "B" and "C"
        /// in the create and update lists, "C" is added with the picker's type and no value, and
        /// "A" is removed.
        /// </summary>
        List<Guid> AdjustRunWorkActivityResults(ActivityState activityState, Dictionary<ParameterOperation, List<ActivityParameterState>> ops)
        {
            var oldResults = activityState.ResultIds
                .Select(rId => State.Value.ResultContainer.GetByKey(rId))
                .Where(x => x != null)
                .ToList()!;
            
            var userInputParameters = ops.Where(w => w.Key == ParameterOperation.Create || w.Key == ParameterOperation.Update)
                .SelectMany(sm => sm.Value)
                .Where(w => w is ActivityParameterState.MultipleSourcesPicker && !string.IsNullOrEmpty(w.Name));

            var newResults = userInputParameters
                .Where(w => oldResults.Any(a => a.Name == w.Name) == false)
                .Select(s => new ActivityResultState(s.Name, s.Type, null)).ToList();

            if (newResults.Count > 0)
                Dispatcher.Dispatch(new BulkAddResultsAction(activityState, newResults));

            // Old results whose name matches no created or updated picker are removed. A kept
            // picker is in the update bucket even when it was not changed, so it keeps its result.
            var removedResults = oldResults.Where(w => userInputParameters.Any(a => a.Name == w.Name) == false).ToList();

            if (removedResults.Count > 0)
                Dispatcher.Dispatch(new BulkRemoveResultsAction(activityState, removedResults));
            
            // The returned order is the stored ids without the removed ones, followed by the new
            // ids. Except also drops duplicate ids.
            var allResults = oldResults.Select(s => s.Id).ToList();
            allResults.AddRange(newResults.Select(s => s.Id));
            allResults = allResults.Except(removedResults.Select(s => s.Id)).ToList();
            
            return allResults;
        }
        
        /// <summary>
        /// ParseDictionaryActivity gets one Text result per non-empty PlainText value, with the
        /// value used as the result name, since results keep no separate key. For example, stored
        /// results "a" and "c" with text values "a" and "b" add "b", remove "c" and return the ids
        /// of "a" and "b".
        /// </summary>
        List<Guid> AdjustParseDictionaryActivityResults(ActivityState activityState, Dictionary<ParameterOperation, List<ActivityParameterState>> ops)
        {
            var oldResults = activityState.ResultIds
                .Select(rId => State.Value.ResultContainer.GetByKey(rId))
                .Where(x => x != null)
                .ToList()!;

            var textParameters = ops.Where(w => w.Key == ParameterOperation.Create || w.Key == ParameterOperation.Update)
                .SelectMany(sm => sm.Value)
                .Where(w => w is ActivityParameterState.PlainText && !string.IsNullOrEmpty(w.Value));
            
            var newResults = textParameters
                .Where(w => oldResults.Any(a => a.Name == w.Value) == false)
                .Select(s => new ActivityResultState(s.Value, ActivityDataTypes.Text, null)).ToList();

            if (newResults.Count > 0)
                Dispatcher.Dispatch(new BulkAddResultsAction(activityState, newResults));

            // A stored result survives only while some created or updated text parameter still
            // holds its name as value.
            var removedResults = oldResults.Where(w => textParameters.Any(a => a.Value == w.Name) == false).ToList();

            if (removedResults.Count > 0)
                Dispatcher.Dispatch(new BulkRemoveResultsAction(activityState, removedResults));
            
            // Stored ids come first with removed ones excluded, then the new ids; Except also
            // drops duplicates.
            var allResults = oldResults.Select(s => s.Id).ToList();
            allResults.AddRange(newResults.Select(s => s.Id));
            allResults = allResults.Except(removedResults.Select(s => s.Id)).ToList();
            
            return allResults;
        }
    }
}
