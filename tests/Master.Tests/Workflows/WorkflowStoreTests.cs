/*
 * Exercises the workflow canvas reducers as pure functions on WorkflowSequenceState: adding
 * activities and removing them in cascade with their parameters, ports, results and links, editing
 * parameters, replaying undo and redo, and the effect of a save result on unsaved changes. Each
 * reducer takes a state and an action and returns the next state, so the tests chain the returned
 * states by hand instead of running a store. Two tests build blocks from real activity definitions
 * to check how diagram port models attach and which parameters a new condition block starts with.
 */
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;
using Fluxor;
using Master.Models.Workflows.Diagrams.Models;
using Master.Services.WorkflowsUI.Diagram;
using Master.Store.Enums;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Master.Store.WorkflowCanvasUseCase.Reducers;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;

namespace Master.Tests.Workflows;

public class WorkflowStoreTests
{
    /// <summary>
    /// A minimal definition with one text parameter, one string result and one bottom Success port,
    /// so adding it yields exactly one entry in each container.
    /// </summary>
    private static ActivityDefinition Definition() => new()
    {
        UniqueName = "Test.Activity",
        Name = "Test",
        ActivityInterface = new ActivityInterface
        {
            Parameters = [new ActivityParameter.PlainTextParameter("Text")],
            Results = [new ActivityResult("Out", ActivityDataTypes.String)]
        },
        BlockInterface = new BlockInterface
        {
            Ports = [new ActivityPort(ActivityPortAlignment.Bottom, PortOutcomes.Success)],
            PortComposition = PortCompositions.XOR
        }
    };

    /// <summary>
    /// Wraps a fixed state as an IState for the diagram port models; the state never changes, so
    /// handlers added to StateChanged are dropped.
    /// </summary>
    private sealed class CurrentState(WorkflowSequenceState value) : IState<WorkflowSequenceState>
    {
        public WorkflowSequenceState Value { get; } = value;
        public event EventHandler StateChanged { add { } remove { } }
    }

    /// <summary>
    /// Creates a block from the test definition and passes it through the add reducer, returning
    /// the new state and the created activity so callers can link or remove it by id.
    /// </summary>
    private static (WorkflowSequenceState State, ActivityState Activity) AddActivity(WorkflowSequenceState state)
    {
        var created = ActivityState.CreateFromDefinition(Definition());
        return (WorkflowSequenceActivitiesReducers.AddActivityFromDefinitionAction(state, new AddActivityFromDefinitionAction(created)),
            created.Activity);
    }

    /// <summary>
    /// Adds the link, then ties it to the target activity; after this one call the state holds two
    /// activity-link entries, as RemovingALinkDropsBothEnds checks.
    /// </summary>
    private static WorkflowSequenceState Link(WorkflowSequenceState state, Guid linkId, ActivityState from, ActivityState to)
    {
        state = WorkflowSequenceLinksReducer.ReduceAddLinkAction(state,
            new AddLinkAction(new LinkState { Id = linkId, SourceId = from.Id, TargetId = to.Id }));
        return WorkflowSequenceActivityLinkReducers.ReduceAddActivityLinkAction(state, new AddActivityLinkAction(to.Id, linkId));
    }

    [Fact]
    public void AnActivityComesAndGoesWithItsParametersPortsAndResults()
    {
        var (state, activity) = AddActivity(new WorkflowSequenceState());

        // Adding an activity marks the state as having unsaved changes.
        Assert.True(state.HasChanges);
        Assert.Single(state.ParametersContainer.Ids);
        Assert.Single(state.PortsContainer.Ids);
        // The result container holds exactly the created activity's result ids, in the same order.
        Assert.Equal(activity.ResultIds, state.ResultContainer.Ids);

        // The cascade removal clears the activity and everything attached to it from every
        // container.
        state = WorkflowSequenceActivitiesReducers.ReduceCascadeRemoveActivityByIdAction(state, new CascadeRemoveActivityByIdAction(activity.Id));

        Assert.Empty(state.ActivitiesContainer.Ids);
        Assert.Empty(state.ParametersContainer.Ids);
        Assert.Empty(state.PortsContainer.Ids);
        Assert.Empty(state.ResultContainer.Ids);
    }

    [Fact]
    public void RemovingAnActivityRemovesItsLinksAndLeavesTheOtherEndRemovable()
    {
        var (state, a) = AddActivity(new WorkflowSequenceState());
        (state, var b) = AddActivity(state);
        var linkId = Guid.NewGuid();
        // Linking a to b means removing a has to clean up a link whose other end survives.
        state = Link(state, linkId, a, b);

        state = WorkflowSequenceActivitiesReducers.ReduceCascadeRemoveActivityByIdAction(state, new CascadeRemoveActivityByIdAction(a.Id));

        Assert.Empty(state.LinksContainer.Ids);
        Assert.Empty(state.ActivityLinksContainer.Ids);
        // Removing b afterwards must not fail on the link that pointed to it.
        state = WorkflowSequenceActivitiesReducers.ReduceCascadeRemoveActivityByIdAction(state, new CascadeRemoveActivityByIdAction(b.Id));
        Assert.Empty(state.ActivitiesContainer.Ids);
    }

    [Fact]
    public void ALinkIsDrawnFromTheStartPortToTheInboundPortOfTheNextBlockAndNotBack()
    {
        var start = ActivityState.CreateFromDefinition(new StartActivity().Definition);
        var wait = ActivityState.CreateFromDefinition(new WaitActivity().Definition);
        // Both blocks are folded into an empty state with the add reducer, then frozen in
        // CurrentState for the port models to look up.
        var state = new CurrentState(new[] { start, wait }.Aggregate(new WorkflowSequenceState(),
            (s, created) => WorkflowSequenceActivitiesReducers.AddActivityFromDefinitionAction(s, new AddActivityFromDefinitionAction(created))));
        // Picks the block's single port with the given alignment and places it on a new node bound
        // to the block's activity id.
        ActivityPortModel Port(ActivityState.ActivityCreationResult block, ActivityPortAlignment alignment) =>
            new(block.Ports.Single(p => p.PortAlignment == alignment).Id.ToString(), new RegularActivityNodeModel(Guid.NewGuid().ToString(), block.Activity.Id), state);

        var startOut = Port(start, ActivityPortAlignment.Bottom);
        var waitIn = Port(wait, ActivityPortAlignment.Top);

        // The Start block's bottom port may attach to the Wait block's top port, but not the other
        // way round.
        Assert.True(startOut.CanAttachTo(waitIn));
        Assert.False(waitIn.CanAttachTo(startOut));
    }

    [Fact]
    public void AConditionBlockIsMadeFromItsDefinitionWithNoResultChosen()
    {
        var created = ActivityState.CreateFromDefinition(new ConditionActivity().Definition);

        // The block gets exactly one parameter, a Condition parameter whose result reference is
        // already present.
        var condition = Assert.IsType<ActivityParameterState.Condition>(Assert.Single(created.Parameters));
        Assert.Equal(Guid.Empty, condition.ResultParameter!.ActivityId);
    }

    [Fact]
    public void RemovingALinkDropsBothEnds()
    {
        var (state, a) = AddActivity(new WorkflowSequenceState());
        (state, var b) = AddActivity(state);
        var linkId = Guid.NewGuid();
        state = Link(state, linkId, a, b);
        // One link produces an activity-link entry for each of its ends.
        Assert.Equal(2, state.ActivityLinksContainer.Ids.Count);

        state = WorkflowSequenceLinksReducer.ReduceRemoveLinkAction(state, new RemoveLinkAction(linkId));

        Assert.Empty(state.LinksContainer.Ids);
        Assert.Empty(state.ActivityLinksContainer.Ids);
    }

    [Fact]
    public void ParametersAreAddedToAndRemovedFromTheirActivity()
    {
        var (state, activity) = AddActivity(new WorkflowSequenceState());
        var parameter = ActivityParameterState.CreateFromActivityParameter(new ActivityParameter.PlainTextParameter("Extra"));

        // Adding records the parameter id on the activity and stores that same instance in the
        // parameter container.
        state = WorkflowSequenceParametersReducers.ReduceAddParameterAction(state, new AddParameterAction(activity.Id, parameter));
        Assert.Contains(parameter.Id, state.ActivitiesContainer.GetByKey(activity.Id).ParameterIds);
        Assert.Same(parameter, state.ParametersContainer.GetByKey(parameter.Id));

        state = WorkflowSequenceParametersReducers.ReduceRemoveParameterAction(state, new RemoveParameterAction(activity.Id, parameter));
        Assert.DoesNotContain(parameter.Id, state.ActivitiesContainer.GetByKey(activity.Id).ParameterIds);
        // After removal, the container lookup returns null for the missing key.
        Assert.Null(state.ParametersContainer.GetByKey(parameter.Id));
    }

    [Theory]
    [InlineData(DiagramAction.AddNode)]
    [InlineData(DiagramAction.RemoveNode)]
    [InlineData(DiagramAction.RemoveLink)]
    [InlineData(DiagramAction.UpdateNodePosition)]
    public void UndoAndRedoPutTheRecordedStateBack(DiagramAction replayed)
    {
        var before = new WorkflowSequenceState();
        var (after, _) = AddActivity(before);

        // Whichever diagram action is replayed, the reducer returns the carried state instance
        // itself rather than a copy or the current state.
        var restored = WorkflowSequenceTempHistoryReducers.ReduceWorkflowCanvasStateUpdateAction(after,
            new WorkflowCanvasStateUpdateAction(before, replayed));

        Assert.Same(before, restored);
    }

    [Theory]
    [InlineData(SaveWorkflowResultAction.Success, false)]
    [InlineData(SaveWorkflowResultAction.WorkflowInProgress, true)]
    public void OnlyASuccessfulSaveClearsTheUnsavedChanges(SaveWorkflowResultAction result, bool stillChanged)
    {
        var (state, _) = AddActivity(new WorkflowSequenceState());

        // Only Success clears HasChanges; WorkflowInProgress leaves the newly added activity
        // counted as unsaved.
        state = WorkflowSequenceResultsReducers.ReduceUpdateWorkflowResultAction(state, new UpdateWorkflowResultAction(1, result));

        Assert.Equal(stillChanged, state.HasChanges);
    }
}
