/*
 * Compares an old and a new activity parameter collection by Id and sorts the parameters into
 * create, update and delete lists. Every call returns all three keys, even when a list is empty.
 */
using Master.Pages.Workflows.Components.Modal;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

namespace Master.Services.WorkflowsUI.Diagram;

internal static class ParametersDiffCalculator
{
    public static Dictionary<WorkflowModal.ParameterOperation, List<ActivityParameterState>> Calculate(
        IEnumerable<ActivityParameterState> oldParameters,
        IEnumerable<ActivityParameterState> newParameters
    )
    {
        var diff = new Dictionary<WorkflowModal.ParameterOperation, List<ActivityParameterState>>
        {
            { WorkflowModal.ParameterOperation.Create, [] },
            { WorkflowModal.ParameterOperation.Update, [] },
            { WorkflowModal.ParameterOperation.Delete, [] },
        };

        // Duplicate Ids among the old parameters make ToDictionary throw. Matched entries are
        // removed from this dictionary below, so only unmatched old ones remain at the end.
        var oldParametersDictionary = oldParameters.ToDictionary(p => p.Id);

        foreach (ActivityParameterState parameter in newParameters)
        {
            if (oldParametersDictionary.TryGetValue(parameter.Id, out var oldParameter))
            {
                // Update gets the new version of the parameter. If an Id repeats in the new list,
                // the first copy counts as an update and the second as a create, because the old
                // entry is gone by then.
                diff[WorkflowModal.ParameterOperation.Update].Add(parameter);

                // Remove updated (old) entries
                oldParametersDictionary.Remove(oldParameter.Id);
            }
            else
            {
                diff[WorkflowModal.ParameterOperation.Create].Add(parameter);
            }
        }

        // All that is left are deleted entries
        diff[WorkflowModal.ParameterOperation.Delete].AddRange(oldParametersDictionary.Values);

        // Example: old {A, B} and new {A, C} give Update [A], Create [C] and Delete [B].
        return diff;
    }
}
