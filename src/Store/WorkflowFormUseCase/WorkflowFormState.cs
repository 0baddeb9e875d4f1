/*
 * Holds the workflow form's editable fields and its modal and status-line display flags as a
 * Fluxor feature state. The parameterless constructor gives an empty initial state with the modal
 * hidden. The model constructor copies name, description, access group and the activity sequence's
 * parameters, each wrapped by Map, also with the modal hidden.
 */
using Fluxor;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Store.WorkflowFormUseCase;

[FeatureState]
public record WorkflowFormState
{
    public WorkflowFormState()
        : this("", "", null, [], "none;", "", false)
    {
    }

    public WorkflowFormState(WorkflowModel model)
        :this(model.Name, model.Description, model.AccessGroupId, model.ActivitySequence.Parameters.Select(Map).ToList(),  "none;", "", false)
    {
    }

    /// <summary>
    /// Leaves ExpandedStatusLine and CriticalErrorOccurred unset, so both start false.
    /// </summary>
    public WorkflowFormState(string name, string description, long? accessGroupId, List<WorkflowParameterState> parameters, string modalDisplay, string modalClass, bool showBackdrop)
    {
        Name = name;
        Description = description;
        AccessGroupId = accessGroupId;
        Parameters = parameters;
        ModalDisplay = modalDisplay;
        ModalClass = modalClass;
        ShowBackdrop = showBackdrop;
    }

    public string Name { get; set; }

    public string Description { get; set; }

    public long? AccessGroupId { get; set; }
    
    public List<WorkflowParameterState> Parameters { get; set; } = [];

    public string ModalDisplay { get; set; }

    public string ModalClass { get; set; }

    public bool ShowBackdrop { get; set; }

    public bool ExpandedStatusLine { get; set; }

    public bool CriticalErrorOccurred { get; set; }

    /// <summary>
    /// Used as a method group in Select, so each parameter is wrapped in a new state object.
    /// </summary>
    private static WorkflowParameterState Map(ActivityParameter parameter)
    {
        return new WorkflowParameterState(parameter);
    }
}
