/*
 * Renders a boolean workflow parameter as a labelled checkbox row. The checkbox shows
 * ParameterState.ParsedBool, and each change raises ParameterStateChanged with a new copy of the
 * state record, so the parent must assign the copy for the change to stick.
 */
using System.Linq.Expressions;
using static Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Workflows.Components.Blocks.Parameters;

public class CheckboxParameter : ParameterComponentBase
{

    [Parameter]
    public Checkbox ParameterState { get; set; }

    [Parameter]
    public EventCallback<Checkbox> ParameterStateChanged { get; set; }

    [Inject] private IFileVersionProvider FileVersionProvider { get; set; }

    private async Task ValueChanged(bool value)
    {
        // The record copy stores Value as bool.ToString and DisplayValue in lower case: checking
        // the box gives Value "True" and DisplayValue "true".
        await ParameterStateChanged.InvokeAsync(ParameterState with {Value = value.ToString(), DisplayValue = value.ToString().ToLower() });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mb-3");

        builder.OpenElement(2, "label");
        // The label carries no required marker, unlike the text parameter's label.
        builder.AddAttribute(3, "class", "col-3 col-form-label form-label");
        builder.AddAttribute(4, "for", "parameter-" + ParameterState.Name);
        if (ParameterState.DisplayMetadata.DisplayNameAsIs)
        {
            builder.AddContent(5, ParameterState.Name);
        }
        else
        {
            builder.AddContent(6, (string)Localizer[ParameterState.DisplayMetadata.ParameterLocalizedKey]);
        }
        builder.CloseElement();

        builder.AddMarkupContent(7, "\n    ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-9");
        builder.OpenComponent<InputCheckbox>(10);
        builder.AddComponentParameter(11, "id", "parameter-" + ParameterState.Name);
        // The shown state comes from the parsed boolean, not the raw Value string.
        builder.AddComponentParameter(12, "Value", ParameterState.ParsedBool);
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<bool>(this, ValueChanged));
        // InputCheckbox needs ValueExpression to find its field in the EditContext; it points at
        // the same ParsedBool that supplies the value.
        builder.AddComponentParameter(14, "ValueExpression", (Expression<Func<bool>>)(() => ParameterState.ParsedBool));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
