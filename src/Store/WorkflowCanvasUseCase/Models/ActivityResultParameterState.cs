/*
 * Points a parameter at a named result of another activity and converts both ways between this
 * store record and the contract ActivityResultParameter.
 */
using System.Text;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Store.WorkflowCanvasUseCase.Models;

public record ActivityResultParameterState(Guid ActivityId, string ResultName)
{
    /// <summary>
    /// Gets a new random ActivityId, unlike a null parameter in the next constructor, which gives
    /// Guid.Empty.
    /// </summary>
    public ActivityResultParameterState() : this(Guid.NewGuid(), string.Empty)
    {
    }

    /// <summary>
    /// A null parameter becomes Guid.Empty with an empty name.
    /// </summary>
    public ActivityResultParameterState(ActivityResultParameter? resultParameter) : this(
        resultParameter?.ActivityId ?? Guid.Empty, resultParameter?.ResultName ?? string.Empty)
    {
    }

    public static implicit operator ActivityResultParameterState(ActivityResultParameter parameter)
    {
        return new ActivityResultParameterState(parameter.ActivityId, parameter.ResultName);
    }

    public static implicit operator ActivityResultParameter(ActivityResultParameterState state)
    {
        // A null state converts to an empty contract parameter, not to null.
        return state is null
            ? new ActivityResultParameter { ActivityId = Guid.Empty, ResultName = string.Empty }
            : new ActivityResultParameter { ActivityId = state.ActivityId, ResultName = state.ResultName };
    }

    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("ActivityResultParameterState");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }
}
