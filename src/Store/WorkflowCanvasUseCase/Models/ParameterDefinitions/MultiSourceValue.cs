/*
 * Models a parameter's value as one of four source kinds, each a nested record holding a nullable
 * reference: an RPA parameter id, typed user input, a workflow parameter Guid, or a previous
 * block's result. CreateEmpty builds the unset variant for a chosen source type.
 */
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

public abstract record MultiSourceValue(ParameterSourceTypes SourceType)
{
    /// <summary>
    /// The base constructor fixes this from the nested record's type, but the setter still allows
    /// it to be changed afterwards.
    /// </summary>
    public ParameterSourceTypes SourceType { get; set; } = SourceType;

    /// <summary>
    /// Any source type other than these four throws ArgumentOutOfRangeException.
    /// </summary>
    public static MultiSourceValue CreateEmpty(ParameterSourceTypes sourceType) => sourceType switch
    {
        ParameterSourceTypes.RpaParameter => new RpaParameter(null),
        ParameterSourceTypes.ResultOfPreviousBlock => new ActivityResult(null),
        ParameterSourceTypes.UserInput => new Value(null),
        ParameterSourceTypes.WorkflowParameter => new WorkflowParameter(null),
        _ => throw new ArgumentOutOfRangeException(nameof(sourceType), sourceType, null)
    };

    public record RpaParameter(long? RpaParameterId) : MultiSourceValue(ParameterSourceTypes.RpaParameter);

    public record Value(string? UserInput) : MultiSourceValue(ParameterSourceTypes.UserInput);

    public record WorkflowParameter(Guid? ParameterId) : MultiSourceValue(ParameterSourceTypes.WorkflowParameter);

    public record ActivityResult(ActivityResultParameterState? ResultReference) : MultiSourceValue(ParameterSourceTypes.ResultOfPreviousBlock);
}
