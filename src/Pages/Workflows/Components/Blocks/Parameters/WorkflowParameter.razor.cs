/*
 * Renders one editable row for a workflow parameter: a name box, a type picker, a value editor
 * chosen by the current value's type, and a remove button. Unlike the other parameter editors, it
 * changes ParameterState in place and then raises ParameterStateChanged with the same instance.
 * Changing the type replaces the value with an empty one of the new kind, so the next render picks
 * a different input. Removal goes through the cascaded WorkflowFormModal rather than through the
 * change callback.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Blazor;
using Master.Pages.Workflows.Components.DiagramForm;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Master.Shared;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
namespace Master.Pages.Workflows.Components.Blocks.Parameters;
public class WorkflowParameter : ComponentBase
{
    [Inject]
    protected IStringLocalizer<SharedResource> Localizer { get; set; } = default!;
    [CascadingParameter]
    public WorkflowFormModal ParentComponent { get; set; } = null!;
    [Parameter]
    public WorkflowParameterState ParameterState { get; set; } = null!;
    [Parameter]
    public EventCallback<WorkflowParameterState> ParameterStateChanged { get; set; }
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // Copies the type from the stored value so the picker shows the value's actual kind when
        // the row first appears.
        ParameterState.ParameterType = ParameterState.WorkflowParameterValue.ParameterType;
    }
    /// <summary>
    /// Discards any earlier input: switching a Text value of "abc" to Boolean leaves
    /// Boolean(false), and switching to Number or DateTime leaves an empty value. The throw arm is
    /// reached only by a type outside the four listed, such as the enum's default member, which the
    /// picker does not offer.
    /// </summary>
    private async Task SelectParameterTypeAsync(WorkflowParameterTypes value)
    {
        ParameterState.ParameterType = value;
        WorkflowParameterValue workflowParameterValue = value switch
        {
            WorkflowParameterTypes.Text => new WorkflowParameterValue.Text(default),
            WorkflowParameterTypes.Number => new WorkflowParameterValue.Number(default),
            WorkflowParameterTypes.Boolean => new WorkflowParameterValue.Boolean(false),
            WorkflowParameterTypes.DateTime => new WorkflowParameterValue.DateTime(default(string)),
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
        };
        UpdateValue(workflowParameterValue, null);
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }
    /// <summary>
    /// Name edits are written straight onto the shared state before the parent is notified.
    /// </summary>
    private async Task UpdateNameAsync(string userInput)
    {
        ParameterState.Name = userInput;
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }
    /// <summary>
    /// Three overloads share this name and differ only by input type;
    /// EventCallback.Factory.Create&lt;T&gt; selects the one matching T for the text, number and
    /// checkbox inputs.
    /// </summary>
    private async Task UpdateUserInputValueAsync(string userInput)
    {
        UpdateValue(new WorkflowParameterValue.Text(userInput), userInput);
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }
    private async Task UpdateUserInputValueAsync(int? userInput)
    {
        UpdateValue(new WorkflowParameterValue.Number(userInput), userInput);
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }
    private async Task UpdateUserInputValueAsync(bool userInput)
    {
        UpdateValue(new WorkflowParameterValue.Boolean(userInput), userInput);
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }
    /// <summary>
    /// Has its own name because a string parameter would give it the same signature as the text
    /// overload.
    /// </summary>
    private async Task UpdateDateInputValueAsync(string userInput)
    {
        UpdateValue(new WorkflowParameterValue.DateTime(userInput), userInput);
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }
    /// <summary>
    /// Replaces the value object on the shared state; every caller raises the change callback
    /// afterwards.
    /// </summary>
    private void UpdateValue(WorkflowParameterValue value, object? displayValue)
    {
        ParameterState.WorkflowParameterValue = value;
    }
    /// <summary>
    /// Removal is left to the parent modal, and no change callback is raised here.
    /// </summary>
    private void RemoveParameter()
    {
        ParentComponent.RemoveParameter(ParameterState);
    }
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mb-3");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-4");
        Expression<Func<string>> nameExpression = () => ParameterState.Name;
        builder.OpenComponent<InputText>(4);
        builder.AddComponentParameter(5, "Id", "parameterName");
        builder.AddComponentParameter(6, "title", ParameterState.Name);
        // maxlength is passed through as an HTML attribute, so the browser caps names at 128
        // characters.
        builder.AddComponentParameter(7, "maxlength", "128");
        builder.AddComponentParameter(8, "class", "form-control");
        builder.AddComponentParameter(9, "required", true);
        builder.AddComponentParameter(10, "Value", ParameterState.Name);
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, UpdateNameAsync));
        builder.AddComponentParameter(12, "ValueExpression", nameExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n    ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "col-2");
        // The enum's default member is left out, so the picker can only produce the four types
        // that SelectParameterTypeAsync handles.
        var selectableTypes = Enum.GetValues<WorkflowParameterTypes>().Where(type => type != default);
        Expression<Func<WorkflowParameterTypes>> typeExpression = () => ParameterState.ParameterType;
        builder.OpenComponent<DxComboBox<WorkflowParameterTypes, WorkflowParameterTypes>>(16);
        builder.AddComponentParameter(17, "Data", selectableTypes);
        builder.AddComponentParameter(18, "FilteringMode", DataGridFilteringMode.Contains);
        builder.AddComponentParameter(19, "CssClass", "form-control dx-combo");
        builder.AddComponentParameter(20, "Value", ParameterState.ParameterType);
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<WorkflowParameterTypes>(this, SelectParameterTypeAsync));
        builder.AddComponentParameter(22, "ValueExpression", typeExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n    ");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "col-5");
        // Chooses the editor from the runtime type of the value; a value that matches none of the
        // four cases, such as null, leaves this column empty. Each case uses its own sequence
        // numbers, so Blazor treats a change of type as a different component instead of reusing
        // the old input.
        switch (ParameterState.WorkflowParameterValue)
        {
            case WorkflowParameterValue.Text text:
            {
                // Each ValueExpression points at the pattern variable's UserInput, which
                // identifies that value object's property for validation.
                Expression<Func<string>> textExpression = () => text.UserInput;
                builder.OpenComponent<InputText>(26);
                builder.AddComponentParameter(27, "title", text.UserInput);
                builder.AddComponentParameter(28, "class", "form-control");
                builder.AddComponentParameter(29, "Value", text.UserInput);
                builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, UpdateUserInputValueAsync));
                builder.AddComponentParameter(31, "ValueExpression", textExpression);
                builder.CloseComponent();
                break;
            }
            case WorkflowParameterValue.Number number:
            {
                Expression<Func<int?>> numberExpression = () => number.UserInput;
                // Because the type is int?, an empty number box binds to null.
                builder.OpenComponent<InputNumber<int?>>(32);
                builder.AddComponentParameter(33, "title", number.UserInput);
                builder.AddComponentParameter(34, "class", "form-control");
                builder.AddComponentParameter(35, "Value", number.UserInput);
                builder.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<int?>(this, UpdateUserInputValueAsync));
                builder.AddComponentParameter(37, "ValueExpression", numberExpression);
                builder.CloseComponent();
                break;
            }
            case WorkflowParameterValue.Boolean boolean:
            {
                Expression<Func<bool>> booleanExpression = () => boolean.UserInput;
                builder.OpenComponent<InputCheckbox>(38);
                builder.AddComponentParameter(39, "Value", boolean.UserInput);
                builder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<bool>(this, UpdateUserInputValueAsync));
                builder.AddComponentParameter(41, "ValueExpression", booleanExpression);
                builder.CloseComponent();
                break;
            }
            case WorkflowParameterValue.DateTime dateTime:
            {
                Expression<Func<string>> dateExpression = () => dateTime.UserInput;
                builder.OpenComponent<InputText>(42);
                builder.AddComponentParameter(43, "title", dateTime.UserInput);
                // The browser's datetime-local control supplies the value as a string, which is
                // stored as is without parsing.
                builder.AddComponentParameter(44, "type", "datetime-local");
                builder.AddComponentParameter(45, "class", "form-control");
                builder.AddComponentParameter(46, "Value", dateTime.UserInput);
                builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, UpdateDateInputValueAsync));
                builder.AddComponentParameter(48, "ValueExpression", dateExpression);
                builder.CloseComponent();
                break;
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(49, "\n    ");

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "col-1 d-flex flex-row justify-content-center align-items-center");
        builder.OpenElement(52, "button");
        // type="button" stops the click from submitting an enclosing form.
        builder.AddAttribute(53, "type", "button");
        builder.AddAttribute(54, "class", "btn btn-close");
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveParameter));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
