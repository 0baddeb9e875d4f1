namespace Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

/// <summary>
/// Kinds of workflow parameter. No kind is 0: the parameter form offers every value but the
/// default.
/// </summary>
public enum WorkflowParameterTypes
{
    Text = 1,
    Number,
    Boolean,
    DateTime
}
