/*
 * Renders one integer workflow parameter as a Bootstrap form row. The row has a label, an optional
 * help popover and an InputNumber bound to ParsedValue. The component never mutates its
 * ParameterState. Each edit goes through ValueChanged, which raises ParameterStateChanged with a
 * copied record, so the parent decides whether the new value is stored and passed back in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Workflows.Components.Blocks.Parameters;

public class PlainNumberParameter : ParameterComponentBase
{
    [Parameter]
    public ActivityParameterState.PlainNumber ParameterState { get; set; } = null!;

    [Parameter]
    public EventCallback<ActivityParameterState.PlainNumber> ParameterStateChanged { get; set; }

    /// <summary>
    /// Copies the record with `with` and writes the integer's invariant-free ToString form to both
    /// Value and DisplayValue, so an entered 42 becomes "42" in each. Fields not named here, such
    /// as Min, Max and metadata, carry over unchanged.
    /// </summary>
    private async Task ValueChanged(int value)
    {
        await ParameterStateChanged.InvokeAsync(ParameterState with
        {
            Value = value.ToString(),
            DisplayValue = value.ToString()
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "row mb-3");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "col-3");
        __builder.OpenElement(4, "label");
        // The "required" class is appended only when IsRequired is set. Otherwise the class string
        // ends in a trailing space, which the browser ignores.
        __builder.AddAttribute(5, "class", "col-form-label form-label " + (ParameterState.DisplayMetadata.IsRequired ? "required" : ""));
        // This id must match the one given to the input below so that clicking the label focuses
        // the field. Two parameters with the same Name in one form would share an id.
        __builder.AddAttribute(6, "for", "parameter-" + ParameterState.Name);

        // The two branches use different sequence numbers (7 and 8), so the renderer's diff treats
        // the raw-name text and the localized text as distinct frames when the flag flips.
        if (ParameterState.DisplayMetadata.DisplayNameAsIs)
        {
            __builder.AddContent(7, ParameterState.Name);
        }
        else
        {
            // The localized text is used as returned. A missing resource entry therefore shows the
            // key itself, unlike the text editor, which falls back to Name.
            __builder.AddContent(8, Localizer[ParameterState.DisplayMetadata.ParameterLocalizedKey]);
        }

        __builder.CloseElement();

        // The help icon appears whenever Description is non-null, including an empty string. Its
        // data-bs-* attributes configure a Bootstrap popover that is attached to body and opens to
        // the right.
        if (ParameterState.Description != null)
        {
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "icon-btn icon-btn-question-in-circle");
            __builder.AddAttribute(11, "data-bs-container", "body");
            __builder.AddAttribute(12, "data-bs-toggle", "popover");
            __builder.AddAttribute(13, "data-bs-placement", "right");
            __builder.AddAttribute(14, "data-bs-content", ParameterState.Description);
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.AddMarkupContent(15, "\n    ");
        __builder.OpenElement(16, "div");
        __builder.AddAttribute(17, "class", "col-9");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputNumber<int>>(18);
        // Min and Max are passed as HTML attributes of the number input, so the browser applies
        // them.
        __builder.AddComponentParameter(19, "min", ParameterState.Min);
        __builder.AddComponentParameter(20, "max", ParameterState.Max);
        __builder.AddComponentParameter(21, "required", ParameterState.DisplayMetadata.IsRequired);
        __builder.AddComponentParameter(22, "class", "form-control");
        __builder.AddComponentParameter(23, "id", "parameter-" + ParameterState.Name);
        // The input reads ParsedValue, while ValueChanged writes the string Value. The shown
        // number follows an edit only after the parent supplies the updated record.
        __builder.AddComponentParameter(24, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(ParameterState.ParsedValue));
        __builder.AddComponentParameter(25, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, ValueChanged, ParameterState.ParsedValue))));
        __builder.AddComponentParameter(26, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<int>>>(() => ParameterState.ParsedValue));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Microsoft.AspNetCore.Components.InjectAttribute] private IFileVersionProvider FileVersionProvider { get; set; }
}
