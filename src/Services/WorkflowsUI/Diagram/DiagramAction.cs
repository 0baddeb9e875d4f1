/*
 * Diagram edits on nodes, links and node parameters, plus Start.
 */
namespace Master.Services.WorkflowsUI.Diagram;

public enum DiagramAction
{
    Start,
    AddNode,
    RemoveNode,
    UpdateNode,
    UpdateNodePosition,
    AddLink,
    RemoveLink,
    AddNodeParameter,
    RemoveNodeParameter
}
