/*
 * Fluxor effect handlers that connect the workflow canvas store to the list, diagram, dropdown
 * lookup and undo/redo history services. Loading a workflow builds a schema (fetched by id, or a
 * new one with a Start block), turns it into a diagram state, fills each activity parameter's
 * dropdown cache and display text, and dispatches the results to both the canvas and the form
 * stores. Create and update calls turn selected service exceptions into result codes. Diagram
 * setup is a chain: initializing from state builds the diagram, then dispatches a finish action
 * whose handler starts the history manager. Most editing actions only push their diagram action
 * onto history when the action asks for it.
 */
using AutoMapper;
using Master.Services.WorkflowsUI.Diagram;
using Master.Services.WorkflowsUI.Dropdowns;
using Master.Store.Enums;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Workflows.Contracts.Models;
using static EVVIVIO.Master.Workflows.Contracts.Models.Parameters.SelectorData;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;
using EVVIVIO.Master.Workflows.Core.Exceptions;
using Fluxor;
using Master.Store.WorkflowFormUseCase;

namespace Master.Store.WorkflowCanvasUseCase;

/// <summary>
/// Every handler is discovered by Fluxor through its action parameter type, so a method name can be
/// reused as long as the action types differ.
/// </summary>
public class WorkflowCanvasEffects
{
    private readonly IWorkflowDiagramService _diagramService;
    private readonly IDropdownLookupService _lookupService;
    private readonly IWorkflowListService _schemaListService;
    private readonly IWorkflowSequenceInitializer _sequenceInitializer;
    private readonly IWorkflowStateHistoryManager _workflowStateHistoryManager;
    /// <summary>
    /// Written only when a workflow is loaded, holding the workflow-level parameters of the schema
    /// that was finally used.
    /// </summary>
    private readonly WorkflowParametersBuffer _workflowParametersCache;
    
    public WorkflowCanvasEffects(IWorkflowListService schemaListService, IWorkflowDiagramService diagramService,
        IDropdownLookupService lookupService, IWorkflowSequenceInitializer sequenceInitializer,
        IWorkflowStateHistoryManager workflowStateHistoryManager, WorkflowParametersBuffer workflowParametersCache)
    {
        _schemaListService = schemaListService;
        _diagramService = diagramService;
        _lookupService = lookupService;
        _sequenceInitializer = sequenceInitializer;
        _workflowStateHistoryManager = workflowStateHistoryManager;
        _workflowParametersCache = workflowParametersCache;
    }
    
    [EffectMethod]
    public async Task HandleFetchDataAction(WorkflowCanvasActions.FetchWorkflowByIdAction action, IDispatcher dispatcher)
    {
        // Assigned in both the normal and the fallback path of the initialization block below.
        WorkflowSequenceState diagramState;
        
        // Получаем схему из БД (актуальное представление из БД)
        WorkflowModel diagramSchema;
        // With no id a new schema with a Start block is built; a failed fetch instead falls back
        // to an empty schema without one, reports the error and carries on loading.
        if (action.Id.HasValue)
        {
            try
            {
                diagramSchema = await _schemaListService.GetByIdAsync(action.Id.Value);
            }
            catch (AutoMapperMappingException autoMapperException)
            {
                dispatcher.Dispatch(new WorkflowCanvasActions.ErrorOccurredAction(
                    WorkflowSchemaId: action.Id,
                    WorkflowInstanceId: null,
                    ActivityId: null,
                    Exception: autoMapperException));
                diagramSchema = CreateEmptySchema(addStartBlock: false);
            }
            catch (Exception e)
            {
                dispatcher.Dispatch(new WorkflowCanvasActions.ErrorOccurredAction(
                    WorkflowSchemaId: action.Id,
                    WorkflowInstanceId: null,
                    ActivityId: null,
                    Exception: e));
                diagramSchema = CreateEmptySchema(addStartBlock: false);
            }
        }
        else
        {
            diagramSchema = CreateEmptySchema();
        }
        
        // On failure the schema is replaced by an empty one so that the form state and the
        // parameter buffer below match the diagram actually shown; the second Initialize call is
        // not guarded, so an exception there leaves the effect before any result is dispatched.
        try
        {
            // Инициализация состояния диаграммы
            // В частности на этом этапе в "диаграммных" моделях активности прописываются входящие/исходящие порты
            // В параметрах активностей устанавливается SourceType
            diagramState = await _sequenceInitializer.Initialize(diagramSchema);
        }
        catch (Exception ex)
        {
            diagramSchema = CreateEmptySchema(addStartBlock: false);
            diagramState = await _sequenceInitializer.Initialize(diagramSchema);
            // The flag travels with the state and is copied into the form state below.
            diagramState.IsCriticalErrorOccured = true;

            dispatcher.Dispatch(new WorkflowFormActions.CriticalErrorAction());
            dispatcher.Dispatch(new WorkflowCanvasActions.ErrorOccurredAction(
                WorkflowSchemaId: action.Id,
                WorkflowInstanceId: null,
                ActivityId: null,
                Exception: ex));
        }

        // The canvas store receives the state before the diagram service is built from it by the
        // chained initialization action.
        dispatcher.Dispatch(new WorkflowCanvasActions.FetchWorkflowResultAction(diagramState));

        dispatcher.Dispatch(new WorkflowCanvasActions.InitializeWorkflowFromStateAction(diagramState));
        
        // Walks every (activity, parameter id) pair; an id missing from the container or mapped to
        // null becomes an Undefined parameter, which resolves to an Undefined lookup source. The
        // real parameters are the objects held in diagramState, so the caches and display values
        // set below change the state already dispatched. Lookups are awaited one at a time, one
        // call per pair.
        foreach (var (activity, parameter) in diagramState.ActivitiesContainer.ById.Values
                     .SelectMany(a => a.ParameterIds, (activity, pId) => {
                         return diagramState.ParametersContainer.ById.TryGetValue(pId, out var param) && param is not null
                             ? (activity: activity, parameter: param)
                             : (activity: activity, parameter: new ActivityParameterState.Undefined());
                     })) 
        {
            var cache = await FetchParameterCacheFromDbAsync(parameter, activity, diagramState);
            // EntriesCache is set per concrete type; a parameter type not listed here gets no
            // cache but still gets a display value.
            switch (parameter)
            {
                case ActivityParameterState.Combobox<GuidData> comboboxGuid: comboboxGuid.EntriesCache = cache; break;
                case ActivityParameterState.Combobox<LongData> comboboxLong: comboboxLong.EntriesCache = cache; break;
                case ActivityParameterState.Combobox<StringData> comboboxString: comboboxString.EntriesCache = cache; break;
                case ActivityParameterState.Combobox<ActivityResultParameterData> comboboxActivityResult: comboboxActivityResult.EntriesCache = cache; break;
                case ActivityParameterState.Combobox<HttpRequestContentTypeData> comboboxContentType: comboboxContentType.EntriesCache = cache; break;
                case ActivityParameterState.Combobox<HttpRequestMethodData> comboboxRequestMethod: comboboxRequestMethod.EntriesCache = cache; break;
                case ActivityParameterState.Combobox<QueueItemPriorityData> comboboxQueueItemPriorityData: comboboxQueueItemPriorityData.EntriesCache = cache; break;
                case ActivityParameterState.Combobox<QueueItemStatusData> comboboxQueueItemStatusData: comboboxQueueItemStatusData.EntriesCache = cache; break;
                case ActivityParameterState.Combobox<QueueItemStatusProcessingData> comboboxQueueItemStatusProcessingData: comboboxQueueItemStatusProcessingData.EntriesCache = cache; break;
                // Cast needs every entry to be a GuidQualifiedTitle; an entry of any other type
                // throws InvalidCastException.
                case ActivityParameterState.Condition condition: condition.EntriesCache = cache.Cast<DropdownEntry.GuidQualifiedTitle>().ToList(); break;
                case ActivityParameterState.MultipleSourcesPicker mspVariableName: mspVariableName.EntriesCache = cache; break;
            }

            parameter.DisplayValue = SelectDisplayNameFromCache(parameter, cache);
        }
        
        // Filled from the schema's own parameters, which is the empty fallback schema when loading
        // or initialization failed.
        _workflowParametersCache.Update(diagramSchema.ActivitySequence.Parameters
            .Select(x => new WorkflowParameterState(x))
            .ToList());

        // Despite its name this is form state, not an action; it carries the critical error flag
        // set during initialization.
        var fetchWorkflowResultAction = new WorkflowFormState(diagramSchema);
        fetchWorkflowResultAction.CriticalErrorOccurred = diagramState.IsCriticalErrorOccured;
        // The form store is told whether an existing workflow was loaded or a new one was created.
        if (action.Id.HasValue)
        {
            dispatcher.Dispatch(new WorkflowFormActions.FetchWorkflowResultAction(fetchWorkflowResultAction));
        }
        else
        {
            dispatcher.Dispatch(new WorkflowFormActions.FetchNewWorkflowResultAction(fetchWorkflowResultAction));
        }
    }
    
    [EffectMethod]
    public async Task HandleCreateWorkflowActionAsync(WorkflowCanvasActions.CreateWorkflowAction action, IDispatcher dispatcher)
    {
        // Stays null unless creation succeeds, so the result action carries no id on the
        // not-authorized path.
        long? actionResultWorkflowId = null;
        SaveWorkflowResultAction actionToDispatch;
        // Only NotAuthorizedException is handled; any other exception leaves the method and no
        // result action is dispatched.
        try
        {
            actionResultWorkflowId = await _schemaListService.CreateAsync(action.Model);
            actionToDispatch = SaveWorkflowResultAction.Success;
        }
        catch (NotAuthorizedException)
        {
            actionToDispatch = SaveWorkflowResultAction.NotRightsForUpdateOrCreate;
        }
        dispatcher.Dispatch(new WorkflowCanvasActions.CreateWorkflowResultAction(actionResultWorkflowId, actionToDispatch));
    }
    
    [EffectMethod]
    public async Task HandleSaveWorkflowActionAsync(WorkflowCanvasActions.UpdateWorkflowAction action, IDispatcher dispatcher)
    {
        long? actionResultWorkflowId = null;
        SaveWorkflowResultAction actionToDispatch;
        // Three exception types map to distinct result codes; any other exception propagates and
        // no result is dispatched.
        try
        {
            var resultWf = await _schemaListService.UpdateAsync(action.Model);
            actionResultWorkflowId = resultWf;

            actionToDispatch = SaveWorkflowResultAction.Success;
        }
        catch (NotAuthorizedException)
        {
            actionToDispatch = SaveWorkflowResultAction.NotRightsForUpdateOrCreate;
        }
        catch (WorkflowEditRunningException)
        {
            actionToDispatch = SaveWorkflowResultAction.WorkflowInProgress;
        }
        catch (WorkflowBuildingException)
        {
            actionToDispatch = SaveWorkflowResultAction.WorkflowBuildingException;
        }
        // The run request is dispatched before the update result and only when the save succeeded
        // and the action asked for it.
        if (actionToDispatch == SaveWorkflowResultAction.Success && action.NeedRunWorkflowAfterSuccessSave)
        {
            dispatcher.Dispatch(new WorkflowFormActions.RunWorkflowByIdAction(actionResultWorkflowId));
        }
        dispatcher.Dispatch(new WorkflowCanvasActions.UpdateWorkflowResultAction(actionResultWorkflowId, actionToDispatch));
    }
    
    [EffectMethod]
    public Task HandleInitializeWorkflowFromStateAction(WorkflowCanvasActions.InitializeWorkflowFromStateAction action, IDispatcher dispatcher)
    {
        // Builds the diagram synchronously, then triggers the handler below that initializes
        // history.
        _diagramService.InitializeDiagramFromState(action.WorkflowSequenceState);
        dispatcher.Dispatch(new WorkflowCanvasActions.DiagramInitializationFinishedAction());
        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleInitializeWorkflowFromStateAction(WorkflowCanvasActions.DiagramInitializationFinishedAction action, IDispatcher dispatcher)
    {
        // History is initialized only after the diagram is built from the loaded state.
        _workflowStateHistoryManager.Initialize();
        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleAddActivityFromDefinitionAction(WorkflowCanvasActions.AddActivityFromDefinitionAction action, IDispatcher dispatcher)
    {
        // Hidden activities are neither drawn nor recorded in history.
        if (!action.ActivityCreationResult.Activity.IsHidden)
        {
            _diagramService.AddNewNodeToDiagram(action.ActivityCreationResult.Activity);
            
            PushActionToHistory(action);
        }

        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleFullUpdateActivityAction(WorkflowCanvasActions.FullUpdateActivityAction action, IDispatcher dispatcher)
    {
        // Все обновление параметров активности отслеживается через Redo/Undo
        PushActionToHistory(action);

        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleUpdateActivityPositionAction(WorkflowCanvasActions.UpdateActivityPositionAction action, IDispatcher dispatcher)
    {
        // Все обновление параметров активности отслеживается через Redo/Undo
        PushActionToHistory(action);

        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleAddLinkAction(WorkflowCanvasActions.AddLinkAction action, IDispatcher dispatcher)
    {
        // Adding a link changes the diagram but pushes nothing onto history.
        _diagramService.AddNewLinkToDiagram(action.LinkState);

        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleUpdateLinkTargetAction(WorkflowCanvasActions.UpdateLinkTargetAction action, IDispatcher dispatcher)
    {
        // Все обновление параметров активности отслеживается через Redo/Undo
        PushActionToHistory(action);

        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleRemoveLinkAction(WorkflowCanvasActions.RemoveLinkAction action, IDispatcher dispatcher)
    {
        // Все обновление параметров активности отслеживается через Redo/Undo
        PushActionToHistory(action);

        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleCascadeRemoveActivityAction(WorkflowCanvasActions.CascadeRemoveActivityAction action, IDispatcher dispatcher)
    {
        // Все обновление параметров активности отслеживается через Redo/Undo
        PushActionToHistory(action);

        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Overload of the handler above, routed by its action type to the by-id removal action.
    /// </summary>
    [EffectMethod]
    public Task HandleCascadeRemoveActivityAction(WorkflowCanvasActions.CascadeRemoveActivityByIdAction action, IDispatcher dispatcher)
    {
        // Все обновление параметров активности отслеживается через Redo/Undo
        PushActionToHistory(action);

        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleAddParameterAction(WorkflowCanvasActions.AddParameterAction action, IDispatcher dispatcher)
    {
        PushActionToHistory(action);
        
        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleRemoveParameterAction(WorkflowCanvasActions.RemoveParameterAction action, IDispatcher dispatcher)
    {
        PushActionToHistory(action);
        
        return Task.CompletedTask;
    }
    
    private async Task<List<DropdownEntry>> FetchParameterCacheFromDbAsync(ActivityParameterState parameter,
        ActivityState activity, WorkflowSequenceState sequenceState)
    {
        // Chooses where dropdown entries come from for one parameter. Arm order matters: the
        // PostServerFolders string combobox must match before the general string combobox arm.
        // Conditions and "result of previous block" pickers both look up results relative to the
        // current activity; a user-input picker uses an Empty source; an unknown picker source
        // type throws ArgumentOutOfRangeException; every other parameter type gets an Undefined
        // source.
        var lookupSource = parameter switch
        {
            ActivityParameterState.Combobox<LongData> c => c.LookupSource,
            ActivityParameterState.Combobox<GuidData> c => c.LookupSource,
            ActivityParameterState.Combobox<StringData> { LookupSource: DropdownDataLookupSource.PostServerFolders } =>
                GetPostServerFoldersSourceWithMailAccountId(activity, sequenceState),
            ActivityParameterState.Combobox<StringData> c => c.LookupSource,
            ActivityParameterState.Combobox<ActivityResultParameterData> c => c.LookupSource,
            ActivityParameterState.Combobox<HttpRequestContentTypeData> c => c.LookupSource,
            ActivityParameterState.Combobox<HttpRequestMethodData> c => c.LookupSource,
            ActivityParameterState.Combobox<QueueItemPriorityData> c => c.LookupSource,
            ActivityParameterState.Combobox<QueueItemStatusData> c => c.LookupSource,
            ActivityParameterState.Combobox<QueueItemStatusProcessingData> c => c.LookupSource,
            ActivityParameterState.Condition => new DropdownDataLookupSource.BlockResults(activity.Id),
            ActivityParameterState.MultipleSourcesPicker mspVariableName => mspVariableName.MultiSourceValue.SourceType switch
            {
                EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ParameterSourceTypes.RpaParameter => new DropdownDataLookupSource.RpaParameter(),
                EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ParameterSourceTypes.WorkflowParameter => new DropdownDataLookupSource.WorkflowParameter(),
                EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ParameterSourceTypes.ResultOfPreviousBlock => new DropdownDataLookupSource.BlockResults(activity.Id),
                EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ParameterSourceTypes.UserInput => new DropdownDataLookupSource.Empty(),
                _ => throw new ArgumentOutOfRangeException(nameof(mspVariableName.MultiSourceValue.SourceType))
            },
            _ => new DropdownDataLookupSource.Undefined()
        };

        // No activity definitions are passed, source names are not added, and the call cannot be
        // cancelled.
        var dropdownEntries = await _lookupService.FetchDropdownValuesAsync(
            source: lookupSource,
            addSourceName: false,
            activitiyDefinitions: new Dictionary<string, ActivityDefinition>(),
            cancellationToken: CancellationToken.None);

        return dropdownEntries;
    }
    
    /// <summary>
    /// Builds a folders source bound to the mail account chosen in a sibling parameter of the same
    /// activity.
    /// </summary>
    private static DropdownDataLookupSource GetPostServerFoldersSourceWithMailAccountId(ActivityState activity,
        WorkflowSequenceState sequenceState)
    {
        // Takes the first long combobox of this activity whose lookup source is ImapMailAccounts.
        var imapMailAccountsParameter = activity.ParameterIds
            .Select(sequenceState.ParametersContainer.GetByKey)
            .OfType<ActivityParameterState.Combobox<LongData>>()
            .FirstOrDefault(p => p.LookupSource is DropdownDataLookupSource.ImapMailAccounts);

        // Null when no such parameter exists or it has no value, giving a folders source without
        // an account id.
        var mailAccountId = imapMailAccountsParameter?.ComboboxValue?.Value;
        return new DropdownDataLookupSource.PostServerFolders(mailAccountId);
    }

    /// <summary>
    /// Every combobox type listed here goes to the generic helper; any other parameter compares its
    /// string Value against the text of each entry's id.
    /// </summary>
    private static string? SelectDisplayNameFromCache(ActivityParameterState currentParameter, List<DropdownEntry> cache)
    {
        if (currentParameter is ActivityParameterState.Combobox<GuidData> guidCb)
        {
            return SelectDisplayNameFromComboboxCache(guidCb, cache);
        }
        else if (currentParameter is ActivityParameterState.Combobox<LongData> longCb)
        {
            return SelectDisplayNameFromComboboxCache(longCb, cache);
        }
        else if (currentParameter is ActivityParameterState.Combobox<StringData> stringCb)
        {
            return SelectDisplayNameFromComboboxCache(stringCb, cache);
        }
        else if (currentParameter is ActivityParameterState.Combobox<HttpRequestContentTypeData> contentTypeCb)
        {
            return SelectDisplayNameFromComboboxCache(contentTypeCb, cache);
        }
        else if (currentParameter is ActivityParameterState.Combobox<HttpRequestMethodData> requestMethodCb)
        {
            return SelectDisplayNameFromComboboxCache(requestMethodCb, cache);
        }
        else if (currentParameter is ActivityParameterState.Combobox<QueueItemPriorityData> priorityDataCb)
        {
            return SelectDisplayNameFromComboboxCache(priorityDataCb, cache);
        }
        else if (currentParameter is ActivityParameterState.Combobox<QueueItemStatusData> statusDataCb)
        {
            return SelectDisplayNameFromComboboxCache(statusDataCb, cache);
        }
        else if (currentParameter is ActivityParameterState.Combobox<QueueItemStatusProcessingData> statusProcessingDataCb)
        {
            return SelectDisplayNameFromComboboxCache(statusProcessingDataCb, cache);
        }
        else if (currentParameter is ActivityParameterState.Combobox<ActivityResultParameterData> activityResultDataCb)
        {
            return SelectDisplayNameFromComboboxCache(activityResultDataCb, cache);
        }
        else
        {
            // Null value gives null; an empty cache gives the raw Value back; otherwise the first
            // entry whose id text equals Value supplies its Title, and no match gives null.
            // Example: Value "42" with an IdTitle whose Id is 42 compares "42" with "42" and
            // returns that entry's Title.
            return currentParameter.Value switch
            {
                null => null,
                _ when cache.Count > 0 => cache.FirstOrDefault(v => v switch
                    {
                        DropdownEntry.GuidQualifiedTitle guidQualifiedTitle =>
                            guidQualifiedTitle.ActivityId.ToString() == currentParameter.Value,
                        DropdownEntry.GuidTitle guidTitle => guidTitle.Id.ToString() == currentParameter.Value,
                        DropdownEntry.IdTitle idTitle => idTitle.Id.ToString() == currentParameter.Value,

                        _ => false
                    })
                    ?.Title,
                _ => currentParameter.Value
            };
        }
    }
    
    /// <summary>
    /// Resolves a combobox's display text from the cache by matching its typed selector value
    /// against entry ids.
    /// </summary>
    private static string? SelectDisplayNameFromComboboxCache<TValue>(
        ActivityParameterState.Combobox<TValue> cb, 
        List<DropdownEntry> cache) where TValue : SelectorData, new() 
    {
        // Null value gives null; an empty cache gives the value's ToString; otherwise the first
        // matching entry's Title, or null with no match. Matching goes through CompareGuid and
        // CompareLong, so a value that is not GuidData or LongData matches no entry.
        return cb.ComboboxValue switch
        {
            null => null,
            _ when cache.Count > 0 => cache.FirstOrDefault(v => v switch
                {
                    DropdownEntry.GuidQualifiedTitle guidObj => CompareGuid(guidObj.ActivityId, cb.ComboboxValue),
                    DropdownEntry.GuidTitle guidTitle => CompareGuid(guidTitle.Id, cb.ComboboxValue),
                    DropdownEntry.IdTitle idTitle => CompareLong(idTitle.Id, cb.ComboboxValue),
                    _ => false
                })
                ?.Title,
            _ => cb.ComboboxValue.ToString()
        };
    }
    
    [EffectMethod]
    public Task HandleUpdateWorkflowZoomAction(WorkflowCanvasActions.UpdateWorkflowZoomAction action, IDispatcher dispatcher)
    {
        // Zoom goes straight to the diagram service without touching history.
        _diagramService.SetZoom(action.NewZoom);
        
        return Task.CompletedTask;
    }
    
    [EffectMethod]
    public Task HandleUpdateWorkflowGoToStartAction(WorkflowCanvasActions.UpdateWorkflowGoToStartAction action, IDispatcher dispatcher)
    {
        // Recenters the diagram on its start without touching history.
        _diagramService.GoToStart();
        
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Records the action's diagram action together with its ActionId, but only when the action's
    /// PushToHistory flag is set.
    /// </summary>
    private void PushActionToHistory(WorkflowCanvasActions.RestorableAction action)
    {
        if (action.PushToHistory)
        {
            _workflowStateHistoryManager.Push(action.DiagramAction, action.ActionId);
        }
    }
    
    /// <summary>
    /// Builds a schema with an empty name and no activities or connections. With addStartBlock, one
    /// visible Start activity is added at 0,0 with a single bottom-center port; both ids are new
    /// Guids on every call, so two empty schemas never share ids.
    /// </summary>
    private static WorkflowModelNew CreateEmptySchema(bool addStartBlock = true)
    {
        var diagramSchema = new WorkflowModelNew
        {
            Name = string.Empty,
            ActivitySequence = new ActivitySequenceModel()
            {
                Activities = [],
                Connections = [],
            },
        };

        if (addStartBlock)
        {
            // The activity type is identified by StartActivity's full type name.
            diagramSchema.ActivitySequence.Activities.Add(
                new ActivityModel
                {
                    Id = Guid.NewGuid(),
                    Name = "Start",
                    UniqueName = typeof(StartActivity).FullName!,
                    Parameters = [],
                    Metadata = new ActivityMetadata
                    {
                        Block = new ActivityCanvasMetadata
                        {
                            CoordinateX = 0,
                            CoordinateY = 0,
                            IsHidden = false,
                            Ports = [
                                new()
                                {
                                    Id = Guid.NewGuid(),
                                    Alignment = ActivityPortAlignment.BottomCenter,
                                }
                            ],
                        },
                    }
                });
        }

        return diagramSchema;
    }
    
    /// <summary>
    /// True only when the selector value is GuidData holding the same Guid; any other selector type
    /// gives false.
    /// </summary>
    private static bool CompareGuid<T>(Guid guid, T comboboxValue) where T : SelectorData, new()
    {
        if (comboboxValue is not SelectorData.GuidData guidData)
        {
            return false;
        }

        return guid == guidData.Value;
    }

    /// <summary>
    /// True only when the selector value is LongData holding the same number; any other selector
    /// type gives false.
    /// </summary>
    private static bool CompareLong<T>(long id, T comboboxValue) where T : SelectorData, new()
    {
        if (comboboxValue is not SelectorData.LongData longData)
        {
            return false;
        }

        return id == longData.Value;
    }
}
