/*
 * Holds a workflow parameter as editable store state and converts between it and the contract's
 * ActivityParameter. One constructor reads an ActivityParameter into a name and a typed value
 * wrapper, and ToActivityParameter maps that wrapper back, keeping the same Id. DeepClone copies
 * the state with its own value object, so editing the clone leaves the original untouched.
 */
using System.Globalization;
using Master.Pages.Workflows.Components.Blocks.Parameters;
using Master.Store.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

public sealed record WorkflowParameterState : FluxorEntity<Guid>
{
    /// <summary>
    /// A new parameter gets a fresh Guid and starts as text with no input.
    /// </summary>
    public WorkflowParameterState() : base(Guid.NewGuid())
    {
        WorkflowParameterValue = new WorkflowParameterValue.Text(null);
    }

    public WorkflowParameterState(ActivityParameter parameter) : base(parameter.Id)
    {
        Name = parameter.Name;
        // A null boolean becomes false, and any parameter kind not matched here becomes empty
        // text.
        WorkflowParameterValue = parameter switch
        {
            ActivityParameter.PlainTextParameter textParameter => new WorkflowParameterValue.Text(textParameter.Value),
            ActivityParameter.PlainNumberParameter numberParameter => new WorkflowParameterValue.Number(numberParameter.Value),
            ActivityParameter.BooleanParameter booleanParameter => new WorkflowParameterValue.Boolean(booleanParameter.Value ?? false),
            ActivityParameter.DateTimeParameter dateTimeParameter => new WorkflowParameterValue.DateTime(dateTimeParameter.Value?.ToString("yyyy-MM-ddTHH:mm:ss")),
            _ => new WorkflowParameterValue.Text(string.Empty)
        };
    }    
    
    /// <summary>
    /// When Name is null, the Id's string form is used as the parameter name.
    /// </summary>
    public ActivityParameter ToActivityParameter()
    {
        return WorkflowParameterValue switch
        {
            WorkflowParameterValue.Text textParameter => new ActivityParameter.PlainTextParameter(Name ?? Id.ToString()) { Id = Id, Value = textParameter.UserInput },
            WorkflowParameterValue.Number numberParameter => new ActivityParameter.PlainNumberParameter(Name ?? Id.ToString()) { Id = Id, Value = numberParameter.UserInput },
            WorkflowParameterValue.Boolean booleanParameter => new ActivityParameter.BooleanParameter(Name ?? Id.ToString()) { Id = Id, Value = booleanParameter.UserInput },
            WorkflowParameterValue.DateTime dateTimeParameter => new ActivityParameter.DateTimeParameter(Name ?? Id.ToString()) { Id = Id, Value = DateTime.TryParse(dateTimeParameter.UserInput, CultureInfo.CurrentUICulture.DateTimeFormat, out var outputDateTime) ? outputDateTime : null},
            _ => new ActivityParameter.PlainTextParameter(Name ?? Id.ToString())
        };
    }

    public WorkflowParameterState DeepClone()
    {
        // The `with` expression copies properties shallowly, so the clone would share the value
        // wrapper until it is replaced below.
        var clonedParameter = this with { };
        clonedParameter.WorkflowParameterValue = WorkflowParameterValue switch
        {
            WorkflowParameterValue.Text textValue => new WorkflowParameterValue.Text(textValue.UserInput),
            WorkflowParameterValue.Number numberValue => new WorkflowParameterValue.Number(numberValue.UserInput),
            WorkflowParameterValue.Boolean boolValue => new WorkflowParameterValue.Boolean(boolValue.UserInput),
            WorkflowParameterValue.DateTime dateTimeValue => new WorkflowParameterValue.DateTime(dateTimeValue.UserInput),
            _ => WorkflowParameterValue
        };
        // The parameter type is taken from the value wrapper, which keeps it in step with the
        // cloned value.
        clonedParameter.ParameterType = WorkflowParameterValue.ParameterType;
        return clonedParameter;
    }
    
    public WorkflowParameterValue WorkflowParameterValue { get; set; }
    public string? Name { get; set; }
    public WorkflowParameterTypes ParameterType { get; set; }
}
