/*
 * Turns a saved activity sequence into the flat, id-keyed state a workflow canvas edits: links,
 * activities, ports, parameters and results, each held in its own EntityContainer. The async
 * instance Initialize matches every activity to a definition fetched from the workflow list
 * service. The static Initialize has no service and builds definitions from the activities
 * themselves. Both entry points run ConstructLinks first and then an activity pass that appends
 * ports, parameters and results to shared lists and records their ids on each ActivityState. The
 * activity pass fills in missing Metadata on the input ActivityModel objects, so callers see those
 * defaults on their models afterwards.
 */
using Master.Store.Models;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using static EVVIVIO.Master.Workflows.Contracts.Models.Parameters.SelectorData;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace Master.Store.WorkflowCanvasUseCase;

public class WorkflowSequenceInitializer(IWorkflowListService workflowListService) : IWorkflowSequenceInitializer
{
    /// <summary>
    /// LastStatus null means the workflow has never reported a status, so it is shown as New. If
    /// any activity has no matching definition, the BusinessLogicException escapes here and no
    /// partial state is returned.
    /// </summary>
    public async Task<WorkflowSequenceState> Initialize(WorkflowModel model)
    {
        // These lists start empty and are filled by the two Construct helpers; each is then
        // wrapped in its own container below.
        List<LinkState> links = new();
        List<ActivityState> activities = new();
        List<ActivityLinkState> activityLinks = new();
        List<ActivityPortState> ports = new();
        List<ActivityParameterState> parameters = new();
        List<ActivityResultState> results = new();
        ConstructLinks(model.ActivitySequence, links, activityLinks);
        await ConstructActivities(model.ActivitySequence.Activities, activities, ports, parameters, results);

        return new WorkflowSequenceState
        {
            WorkflowStatus = model.LastStatus ?? WorkflowStatuses.New,
            PortsContainer = new(ports),
            ActivitiesContainer = new(activities),
            LinksContainer = new(links),
            ActivityLinksContainer = new(activityLinks),
            ParametersContainer = new(parameters),
            ResultContainer = new(results)
        };
    }

    /// <summary>
    /// Loads the full definition list once per call rather than once per activity, then resolves
    /// each saved activity against it. Ports, parameters and results are appended to the shared
    /// lists in activity order, and each activity's id arrays point into them.
    /// </summary>
    private async Task ConstructActivities
    (
        List<ActivityModel> activityModels,
        List<ActivityState> activities,
        List<ActivityPortState> ports,
        List<ActivityParameterState> parameters,
        List<ActivityResultState> results
    )
    {
        List<ActivityDefinition> activityDefinitions = await workflowListService.ListActivityDefinitionsAsync();

        foreach (ActivityModel activity in activityModels)
        {
            // Matching is by UniqueName only; if several definitions share a name, the first in
            // the service's list wins.
            ActivityDefinition activityDefinition = activityDefinitions.FirstOrDefault(x => x.UniqueName == activity.UniqueName)
                ?? throw new BusinessLogicException($"Could not load custom activity: {activity.UniqueName}");

            // Block ports are read right after this, so metadata must exist first; the default is
            // derived from the definition and assigned onto the caller's model, not a copy.
            activity.Metadata ??= ActivityMetadata.DefaultActivityMetadata(activityDefinition);
            ActivityState activityState = new(activity, activityDefinition);
            // A null Block gives capacity 0 and, through the empty fallback below, no ports for
            // this activity.
            List<Guid> portIds = new(activity.Metadata.Block?.Ports.Count ?? 0);
            foreach (ActivityPortMetadata? port in activity.Metadata.Block?.Ports ?? [])
            {
                // Each saved port takes its outcome from the definition's port with the same
                // alignment, not from saved data. First throws InvalidOperationException when the
                // definition has no port with that alignment.
                ActivityPort blockPort = activityDefinition.BlockInterface.Ports.First(p => p.Allignment == port.Alignment);
                ActivityPortState portState = new(port.Id, port.Alignment, blockPort.Outcome);
                portIds.Add(portState.Id);
                ports.Add(portState);
            }

            // Capacity matches the saved parameter count because every parameter either yields one
            // state or throws.
            List<Guid> parameterIds = new(activity.Parameters.Count);
            foreach (ActivityParameter parameter in activity.Parameters)
            {
                // Comparing exact runtime types means a saved parameter whose type differs from
                // the definition's, even as a subclass, finds no match and gets the null or false
                // settings described below.
                ActivityParameter? parameterDefinition = activityDefinition.ActivityInterface.Parameters
                    .FirstOrDefault(x => x.Name == parameter.Name && x.GetType() == parameter.GetType());

                // Saved values are kept, but editor settings (max length, pattern, limits,
                // defaults, display-name flag) always come from the definition matched by name and
                // exact runtime type. With no match, the nullable settings become null and
                // DisplayNameAsIs becomes false.
                ActivityParameterState parameterState = parameter switch
                {
                    ActivityParameter.ActivityResultPropParameter p => new ActivityParameterState.ResultProp(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.ConditionParameter p => new ActivityParameterState.Condition(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.ChildRunWorkActivityParameter p => new ActivityParameterState.ChildTaskInfo(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.MultisourceParameter p => new ActivityParameterState.MultipleSourcesPicker(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.EmailFilterParameter p => new ActivityParameterState.Filter(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.SelectorParameter<ActivityResultParameterData> p => new ActivityParameterState.Combobox<ActivityResultParameterData>(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.AdvancedTextParameter p => new ActivityParameterState.AdvancedText(p with
                    {
                        MaxLength = (parameterDefinition as ActivityParameter.AdvancedTextParameter)?.MaxLength,
                        Pattern = (parameterDefinition as ActivityParameter.AdvancedTextParameter)?.Pattern,
                        ValidationMessageKey = (parameterDefinition as ActivityParameter.AdvancedTextParameter)?.ValidationMessageKey,
                        DefaultValue = (parameterDefinition as ActivityParameter.AdvancedTextParameter)?.DefaultValue,
                        DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false
                    }),
                    ActivityParameter.BooleanParameter p => new ActivityParameterState.Checkbox(p with { DefaultValue = (parameterDefinition as ActivityParameter.BooleanParameter)?.DefaultValue, DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.DateTimeParameter p => new ActivityParameterState.DatePicker(p with { DefaultValue = (parameterDefinition as ActivityParameter.DateTimeParameter)?.DefaultValue, DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.MultilineTextParameter p => new ActivityParameterState.MultilinePlainText(p with
                    {
                        MaxLength = (parameterDefinition as ActivityParameter.MultilineTextParameter)?.MaxLength,
                        DefaultValue = (parameterDefinition as ActivityParameter.MultilineTextParameter)?.DefaultValue,
                        DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false
                    }),
                    ActivityParameter.PlainNumberParameter p => new ActivityParameterState.PlainNumber(p with
                    {
                        Min = (parameterDefinition as ActivityParameter.PlainNumberParameter)?.Min,
                        Max = (parameterDefinition as ActivityParameter.PlainNumberParameter)?.Max,
                        DefaultValue = (parameterDefinition as ActivityParameter.PlainNumberParameter)?.DefaultValue,
                        DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false
                    }),
                    ActivityParameter.PlainTextParameter p => new ActivityParameterState.PlainText(p with
                    {
                        MaxLength = (parameterDefinition as ActivityParameter.PlainTextParameter)?.MaxLength,
                        DefaultValue = (parameterDefinition as ActivityParameter.PlainTextParameter)?.DefaultValue,
                        DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false
                    }),
                    ActivityParameter.RichTextParameter p => new ActivityParameterState.RichText(p with
                    {
                        MaxLength = (parameterDefinition as ActivityParameter.RichTextParameter)?.MaxLength,
                        DefaultValue = (parameterDefinition as ActivityParameter.RichTextParameter)?.DefaultValue,
                        DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false
                    }),
                    ActivityParameter.SecureTextParameter p => new ActivityParameterState.SecureText(p with
                    {
                        MaxLength = (parameterDefinition as ActivityParameter.SecureTextParameter)?.MaxLength,
                        DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false
                    }),
                    ActivityParameter.SelectorParameter<GuidData> p => new ActivityParameterState.Combobox<GuidData>(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.SelectorParameter<HttpRequestContentTypeData> p => new ActivityParameterState.Combobox<HttpRequestContentTypeData>(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.SelectorParameter<HttpRequestMethodData> p => new ActivityParameterState.Combobox<HttpRequestMethodData>(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.SelectorParameter<LongData> p => new ActivityParameterState.Combobox<LongData>(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.SelectorParameter<StringData> p => new ActivityParameterState.Combobox<StringData>(p with
                    {
                        DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false,
                        AllowCustomText = (parameterDefinition as ActivityParameter.SelectorParameter<StringData>)?.AllowCustomText ?? false,
                        AllowClear = (parameterDefinition as ActivityParameter.SelectorParameter<StringData>)?.AllowClear ?? false
                    }),
                    ActivityParameter.SelectorParameter<QueueItemPriorityData> p => new ActivityParameterState.Combobox<QueueItemPriorityData>(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.SelectorParameter<QueueItemStatusData> p => new ActivityParameterState.Combobox<QueueItemStatusData>(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    ActivityParameter.SelectorParameter<QueueItemStatusProcessingData> p => new ActivityParameterState.Combobox<QueueItemStatusProcessingData>(p with { DisplayNameAsIs = parameterDefinition?.DisplayNameAsIs ?? false }),
                    _ => throw new ArgumentOutOfRangeException(nameof(parameter))
                };

                // The state goes into the shared list and its id into this activity's list, so
                // ParameterIds keeps the order of activity.Parameters.
                parameters.Add(parameterState);
                parameterIds.Add(parameterState.Id);
            }

            // Saved results take precedence; only when the activity has none are results taken
            // from the definition. For example, 0 saved results and 3 in the definition give three
            // new result states built from the definition's results.
            var activityResults = activity.Results.Count > 0 ? activity.Results : activityDefinition.ActivityInterface.Results;
            List<Guid> resultIds = new(activityResults.Count);
            // One result state is created per result, so two activities that both fall back to the
            // same definition still get separate state objects, each with its own Id.
            foreach (var ids in activityResults)
            {
                var resultState = new ActivityResultState(ids);
                results.Add(resultState);
                resultIds.Add(resultState.Id);
            }

            // The state built earlier has no child ids yet; this copy adds the port, parameter and
            // result ids collected above before it is stored.
            activities.Add(activityState with
            {
                PortIds = [.. portIds],
                ParameterIds = [.. parameterIds],
                ResultIds = [.. resultIds]
            });
        }
    }

    /// <summary>
    /// Works without the service, so no stored definitions are consulted and WorkflowStatus is
    /// always New. Definitions are synthesized from the sequence's own activities.
    /// </summary>
    public static WorkflowSequenceState Initialize(ActivitySequenceModel model)
    {
        List<LinkState> links = [];
        List<ActivityState> activities = [];
        // All activities sharing a UniqueName use a definition built from the first activity of
        // that group. For example, activities X1 and X2 both named "X" both resolve to a
        // definition made from X1's ports, parameters and results.
        Dictionary<string, ActivityDefinition> activityDefinitions = model.Activities
            .GroupBy(activity => activity.UniqueName)
            .ToDictionary(group => group.Key, group => CreateActivityDefinition(group.First()));
        List<ActivityLinkState> activityLinks = [];
        List<ActivityPortState> ports = [];
        List<ActivityParameterState> parameters = [];
        List<ActivityResultState> results = [];

        // Links are built from connections alone and do not need definitions, so they can come
        // before the activity pass.
        ConstructLinks(model, links, activityLinks);
        ConstructActivitiesStatic(model.Activities, activities, activityDefinitions, ports, parameters, results);

        return new WorkflowSequenceState
        {
            WorkflowStatus = WorkflowStatuses.New,
            PortsContainer = new EntityContainer<Guid, ActivityPortState>(ports),
            ActivitiesContainer = new EntityContainer<Guid, ActivityState>(activities),
            LinksContainer = new EntityContainer<Guid, LinkState>(links),
            ActivityLinksContainer = new EntityContainer<ActivityLinkStateKey, ActivityLinkState>(activityLinks),
            ParametersContainer = new EntityContainer<Guid, ActivityParameterState>(parameters),
            ResultContainer = new EntityContainer<Guid, ActivityResultState>(results)
        };
    }

    /// <summary>
    /// Follows the same steps as ConstructActivities with three differences: the lookup is a
    /// dictionary, port outcomes are fixed, and parameters are wrapped as saved with no settings
    /// merged in.
    /// </summary>
    private static void ConstructActivitiesStatic
    (
        List<ActivityModel> activityModels,
        List<ActivityState> activities,
        Dictionary<string, ActivityDefinition> activityDefinitions,
        List<ActivityPortState> ports,
        List<ActivityParameterState> parameters,
        List<ActivityResultState> results
    )
    {
        foreach (ActivityModel activity in activityModels)
        {
            // The dictionary is built from this same activity list, so under the static Initialize
            // each UniqueName here normally has an entry.
            if (!activityDefinitions.TryGetValue(activity.UniqueName, out var activityDefinition))
            {
                throw new BusinessLogicException($"Could not load custom activity: {activity.UniqueName}");
            }

            // For an activity without metadata, the default comes from the synthesized definition,
            // whose ports came from the first activity in its UniqueName group.
            activity.Metadata ??= ActivityMetadata.DefaultActivityMetadata(activityDefinition);
            ActivityState activityState = new(activity, activityDefinition);
            List<Guid> portIds = new(activity.Metadata.Block?.Ports.Count ?? 0);
            foreach (ActivityPortMetadata? port in activity.Metadata.Block?.Ports ?? [])
            {
                // With no stored definition to say otherwise, every port is given both the Success
                // and Error outcomes.
                ActivityPortState portState = new(port.Id, port.Alignment, PortOutcomes.Success | PortOutcomes.Error);
                portIds.Add(portState.Id);
                ports.Add(portState);
            }

            List<Guid> parameterIds = new(activity.Parameters.Count);
            foreach (ActivityParameter parameter in activity.Parameters)
            {
                // No definition is consulted here, so editor settings such as MaxLength,
                // DefaultValue or DisplayNameAsIs stay as they are on the saved parameter. An
                // unlisted parameter type throws ArgumentOutOfRangeException.
                ActivityParameterState parameterState = parameter switch
                {
                    ActivityParameter.ActivityResultPropParameter p => new ActivityParameterState.ResultProp(p),
                    ActivityParameter.ConditionParameter p => new ActivityParameterState.Condition(p),
                    ActivityParameter.ChildRunWorkActivityParameter p => new ActivityParameterState.ChildTaskInfo(p),
                    ActivityParameter.MultisourceParameter p => new ActivityParameterState.MultipleSourcesPicker(p),
                    ActivityParameter.EmailFilterParameter p => new ActivityParameterState.Filter(p),
                    ActivityParameter.SelectorParameter<ActivityResultParameterData> p => new ActivityParameterState.Combobox<ActivityResultParameterData>(p),
                    ActivityParameter.AdvancedTextParameter p => new ActivityParameterState.AdvancedText(p),
                    ActivityParameter.BooleanParameter p => new ActivityParameterState.Checkbox(p),
                    ActivityParameter.DateTimeParameter p => new ActivityParameterState.DatePicker(p),
                    ActivityParameter.MultilineTextParameter p => new ActivityParameterState.MultilinePlainText(p),
                    ActivityParameter.PlainNumberParameter p => new ActivityParameterState.PlainNumber(p),
                    ActivityParameter.PlainTextParameter p => new ActivityParameterState.PlainText(p),
                    ActivityParameter.RichTextParameter p => new ActivityParameterState.RichText(p),
                    ActivityParameter.SecureTextParameter p => new ActivityParameterState.SecureText(p),
                    ActivityParameter.SelectorParameter<GuidData> p => new ActivityParameterState.Combobox<GuidData>(p),
                    ActivityParameter.SelectorParameter<HttpRequestContentTypeData> p => new ActivityParameterState.Combobox<HttpRequestContentTypeData>(p),
                    ActivityParameter.SelectorParameter<HttpRequestMethodData> p => new ActivityParameterState.Combobox<HttpRequestMethodData>(p),
                    ActivityParameter.SelectorParameter<LongData> p => new ActivityParameterState.Combobox<LongData>(p),
                    ActivityParameter.SelectorParameter<StringData> p => new ActivityParameterState.Combobox<StringData>(p),
                    ActivityParameter.SelectorParameter<QueueItemPriorityData> p => new ActivityParameterState.Combobox<QueueItemPriorityData>(p),
                    ActivityParameter.SelectorParameter<QueueItemStatusData> p => new ActivityParameterState.Combobox<QueueItemStatusData>(p),
                    ActivityParameter.SelectorParameter<QueueItemStatusProcessingData> p => new ActivityParameterState.Combobox<QueueItemStatusProcessingData>(p),
                    _ => throw new ArgumentOutOfRangeException(nameof(parameter))
                };

                parameters.Add(parameterState);
                parameterIds.Add(parameterState.Id);
            }

            // The fallback reads the synthesized definition, which holds the first group member's
            // results. For example, if X1 has 2 results and X2 has none, X2 gets two new result
            // states built from X1's results.
            var activityResults = activity.Results.Count > 0 ? activity.Results : activityDefinition.ActivityInterface!.Results;
            List<Guid> resultIds = new(activityResults.Count);
            foreach (var result in activityResults)
            {
                var resultState = new ActivityResultState(result);
                results.Add(resultState);
                resultIds.Add(resultState.Id);
            }

            activities.Add(activityState with
            {
                PortIds = [.. portIds],
                ParameterIds = [.. parameterIds],
                ResultIds = [.. resultIds]
            });
        }
    }

    /// <summary>
    /// Builds a stand-alone definition from one saved activity, copying its name, description,
    /// parameters and results. Port alignments come from the activity's block metadata, and each
    /// port gets both outcomes.
    /// </summary>
    private static ActivityDefinition CreateActivityDefinition(ActivityModel activity)
    {
        // No metadata or no block yields an empty port list rather than null.
        List<ActivityPort> ports = activity.Metadata?.Block?.Ports
            .Select(port => new ActivityPort(port.Alignment, PortOutcomes.Success | PortOutcomes.Error))
            .ToList() ?? [];

        // HasErrorPath is fixed to false. PortComposition is XOR when the block has any port and
        // OR when it has none; for example, 2 ports give XOR and 0 ports give OR.
        return new ActivityDefinition
        {
            UniqueName = activity.UniqueName,
            Name = activity.Name,
            Description = activity.Description,
            ActivityInterface = new ActivityInterface
            {
                Parameters = activity.Parameters,
                Results = activity.Results
            },
            BlockInterface = new BlockInterface
            {
                Ports = ports,
                HasErrorPath = false,
                PortComposition = ports.Count > 0 ? PortCompositions.XOR : PortCompositions.OR
            }
        };
    }

    /// <summary>
    /// Each connection yields one LinkState and two ActivityLinkState entries, one keyed by the
    /// source activity and one by the target, both carrying the connection id. For example,
    /// connection C from A to B adds entries (A, C) and (B, C).
    /// </summary>
    private static void ConstructLinks(ActivitySequenceModel model, List<LinkState> links, List<ActivityLinkState> activityLinks)
    {
        foreach (ActivityConnectionModel activityConnectionModel in model.Connections)
        {
            LinkState link = new()
            {
                Id = activityConnectionModel.Id,
                SourceId = activityConnectionModel.SourceId,
                TargetId = activityConnectionModel.TargetId,
                SourcePortId = activityConnectionModel.Metadata?.Link?.SourcePortId ?? Guid.Empty,
                TargetPortId = activityConnectionModel.Metadata?.Link?.TargetPortId ?? Guid.Empty,
                TargetPort = activityConnectionModel.TargetPort,
                SourcePort = activityConnectionModel.SourcePort
            };
            // The source entry is added before the target entry.
            activityLinks.AddRange([new ActivityLinkState(activityConnectionModel.SourceId, activityConnectionModel.Id), new ActivityLinkState(activityConnectionModel.TargetId, activityConnectionModel.Id)]);
            links.Add(link);
        }
    }
}
