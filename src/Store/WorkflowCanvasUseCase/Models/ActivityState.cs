/*
 * Holds one workflow activity block on the canvas as an immutable store entity that references its
 * parameters, results and ports by id only; those states are returned alongside it as separate
 * lists. It can be built from a saved ActivityModel plus its definition (keeping the model's id
 * and stored position), from a bare definition through CreateFromDefinition, which also creates
 * and links the parameter, result and port states, or as an "Undefined" placeholder. A nested
 * comparer matches activities by id alone, and BlockPosition carries the canvas coordinates.
 */
using System.Collections.Immutable;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;
using Master.Store.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

namespace Master.Store.WorkflowCanvasUseCase.Models;

public sealed record ActivityState : FluxorEntity<Guid>
{
    /// <summary>
    /// Always assigns a new Guid; the passed lists are copied into immutable lists, so later
    /// changes to those lists do not reach this state.
    /// </summary>
    public ActivityState(
        string name,
        string uniqueName,
        string description,
        ActivityStatuses executionStatus,
        ActivityUiGroup activityUiGroup,
        PortCompositions blockType,
        BlockPosition position,
        List<Guid> parameterIds,
        List<Guid> resultIds,
        List<Guid> portIds,
        bool isHidden) : base(Guid.NewGuid())
    {
        Name = name;
        UniqueName = uniqueName;
        Description = description;
        ExecutionStatus = executionStatus;
        Position = position;
        UiGroup = activityUiGroup;
        BlockType = blockType;
        ParameterIds = parameterIds.ToImmutableList();
        ResultIds = resultIds.ToImmutableList();
        PortIds = portIds.ToImmutableList();
        IsHidden = isHidden;
    }

    /// <summary>
    /// Keeps the model's id so the state lines up with the saved activity; missing metadata gives
    /// position (0,0) and not hidden, and the id lists start empty for the caller to fill.
    /// </summary>
    public ActivityState(ActivityModel model, ActivityDefinition definition) : base(model.Id)
    {
        Name = model.Name;
        UniqueName = model.UniqueName;
        Description = model.Description ?? "";
        ExecutionStatus = ActivityStatuses.Unknown;
        UiGroup = ActivityGroupMapping.GetUiGroup(model.UniqueName);
        BlockType = definition.BlockInterface.PortComposition;
        Position = new BlockPosition(model.Metadata?.Block?.CoordinateX ?? 0, model.Metadata?.Block?.CoordinateY ?? 0);
        ParameterIds = ImmutableList.Create<Guid>();
        ResultIds = ImmutableList.Create<Guid>();
        PortIds = ImmutableList.Create<Guid>();
        IsHidden = model.Metadata?.Block?.IsHidden ?? false;
    }

    /// <summary>
    /// For a definition with 2 parameters, 1 result and 3 ports, this returns one activity whose
    /// ParameterIds, ResultIds and PortIds hold 2, 1 and 3 ids, in definition order, matching the
    /// returned lists.
    /// </summary>
    public static ActivityCreationResult CreateFromDefinition(ActivityDefinition definition)
    {
        var activity = new ActivityState(definition);
        var parameters = definition.ActivityInterface.Parameters.Select(p =>
        {
            var param = ActivityParameterState.CreateFromActivityParameter(p);
            // A new Guid per parameter keeps two activities built from the same definition from
            // sharing parameter ids.
            return param with {Id = Guid.NewGuid()};
        }).ToList();

        var results = definition.ActivityInterface.Results.Select(r =>
        {
            return new ActivityResultState(r);
        }).ToList();

        var ports = definition.BlockInterface.Ports.Select(p =>
        {
            return new ActivityPortState(p);
        }).ToList();

        // The copy keeps the id generated at construction; only the id lists change.
        var updatedActivity = activity with
        {
            ParameterIds = parameters.Select(p => p.Id).ToArray().ToImmutableList(),
            ResultIds = results.Select(r => r.Id).ToArray().ToImmutableList(),
            PortIds = ports.Select(p => p.Id).ToArray().ToImmutableList(),
        };

        return new ActivityCreationResult(
            updatedActivity,
            parameters,
            results,
            ports
        );
    }

    /// <summary>
    /// Each call gets its own new id, so two placeholders never compare equal under
    /// ActivityStateComparer.
    /// </summary>
    public static ActivityState CreateUndefined()
    {
        return new ActivityState(
            name: "Undefined",
            uniqueName: "Undefined",
            description: "Undefined",
            executionStatus: ActivityStatuses.Unknown,
            activityUiGroup: ActivityUiGroup.Undefined,
            blockType: PortCompositions.Undefined,
            position: new BlockPosition(0, 0),
            parameterIds: [],
            resultIds: [],
            portIds: [],
            isHidden: false
        );
    }

    /// <summary>
    /// Used by CreateFromDefinition; a null name or description becomes an empty string and the
    /// block starts at the origin.
    /// </summary>
    ActivityState(ActivityDefinition definition) : base(Guid.NewGuid())
    {
        Name = definition.Name ?? "";
        UniqueName = definition.UniqueName;
        Description = definition.Description ?? "";
        ExecutionStatus = ActivityStatuses.Unknown;
        UiGroup = ActivityGroupMapping.GetUiGroup(definition.UniqueName);
        BlockType = definition.BlockInterface.PortComposition;
        Position = new BlockPosition(0, 0);
        ParameterIds = ImmutableList.Create<Guid>();
        ResultIds = ImmutableList.Create<Guid>();
        PortIds = ImmutableList.Create<Guid>();
        IsHidden = false;
    }

    public record ActivityCreationResult(
        ActivityState Activity,
        List<ActivityParameterState> Parameters,
        List<ActivityResultState> Results,
        List<ActivityPortState> Ports);

    /// <summary>
    /// Compares runtime type and Id only, ignoring every other property, so an updated copy made
    /// with 'with' still counts as the same activity in sets or lookups.
    /// </summary>
    public class ActivityStateComparer : IEqualityComparer<ActivityState>
    {
        public bool Equals(ActivityState? x, ActivityState? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            if (x.GetType() != y.GetType()) return false;
            return x.Id.Equals(y.Id);
        }

        public int GetHashCode(ActivityState obj)
        {
            return obj.Id.GetHashCode();
        }
    }

    public string Name { get; init; }
    public string UniqueName { get; init; }
    public string Description { get; init; }
    public ActivityStatuses ExecutionStatus { get; init; }
    public string LocalizedTypeKey => UniqueName;
    public ActivityUiGroup UiGroup { get; init; }
    public PortCompositions BlockType { get; init; }

    public BlockPosition Position { get; init; }
    public ImmutableList<Guid> ParameterIds { get; init; }
    public ImmutableList<Guid> ResultIds { get; init; }
    public ImmutableList<Guid> PortIds { get; init; }
    public bool IsHidden { get; init; }
}

/// <summary>
/// Coordinates are settable, and 'with' copies of ActivityState share the same BlockPosition
/// instance, so changing it in place affects every state holding it.
/// </summary>
public record BlockPosition(double CoordinateX, double CoordinateY)
{
    public double CoordinateX { get; set; } = CoordinateX;
    public double CoordinateY { get; set; } = CoordinateY;
}
