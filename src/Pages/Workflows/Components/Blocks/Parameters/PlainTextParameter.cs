/*
 * Renders one text workflow parameter as a form row. The row has a label, then an InputText bound
 * to Value. When the metadata allows clearing, the input narrows to col-8, gains a maxlength limit
 * and sits beside a close button that asks the cascaded WorkflowModal to drop this parameter.
 * Otherwise, the input spans col-9 with no length limit and no button. Text edits are reported
 * through ParameterStateChanged as a copied record rather than by changing ParameterState in
 * place.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Workflows.Components.Blocks.Parameters;

public class PlainTextParameter : ParameterComponentBase
{
    [Parameter]
    public ActivityParameterState.PlainText ParameterState { get; set; } = null!;

    [Parameter]
    public EventCallback<ActivityParameterState.PlainText> ParameterStateChanged { get; set; }

    /// <summary>
    /// Stores the text unchanged in both Value and DisplayValue of a new record. Other fields are
    /// copied as they are.
    /// </summary>
    private async Task ValueChanged(string value)
    {
        await ParameterStateChanged.InvokeAsync(ParameterState with
        {
            Value = value,
            DisplayValue = value
        });
    }

    /// <summary>
    /// The null-forgiving access assumes this component is rendered inside a WorkflowModal that
    /// cascades itself. Without one, a click on the close button throws a NullReferenceException.
    /// </summary>
    private void RemoveParameter()
    {
        ParentComponent!.RemoveParameter(ParameterState);
    }
    
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "row mb-3");
        __builder.OpenElement(2, "label");
        __builder.AddAttribute(3, "class", "col-3 col-form-label form-label " + (ParameterState.DisplayMetadata.IsRequired ? "required" : ""));
        __builder.AddAttribute(4, "for", "parameter-" + ParameterState.Name);

        // The label shows the raw Name when DisplayNameAsIs is set. Otherwise it looks up the
        // localized key. IStringLocalizer returns the key itself when no resource entry exists, so
        // that result is compared against the key, and Name is shown instead. For example, an
        // unlisted key "Param_X" displays the parameter's Name rather than "Param_X".
        if (ParameterState.DisplayMetadata.DisplayNameAsIs)
        {
            __builder.AddContent(5, ParameterState.Name);
        }
        else if (Localizer[ParameterState.DisplayMetadata.ParameterLocalizedKey] == ParameterState.DisplayMetadata.ParameterLocalizedKey)
        {
            __builder.AddContent(6, ParameterState.Name);
        }
        else
        {
            __builder.AddContent(7, Localizer[ParameterState.DisplayMetadata.ParameterLocalizedKey]);
        }

        __builder.CloseElement();
        // Only this branch gets a maxlength limit and a remove button. The column widths 8 + 1 add
        // up to the same 9 columns used by the plain input in the other branch.
        if (ParameterState.DisplayMetadata.AllowClear)
        {
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "col-8");
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputText>(10);
            __builder.AddComponentParameter(11, "required", ParameterState.DisplayMetadata.IsRequired);
            __builder.AddComponentParameter(12, "maxlength", ParameterState.MaxLength);
            __builder.AddComponentParameter(13, "class", "form-control input-placeholder");
            // The placeholder text comes from the shared resource key
            // ActivityParameter_Placeholder, the same in both branches.
            __builder.AddComponentParameter(14, "placeholder", Localizer["ActivityParameter_Placeholder"]);
            __builder.AddComponentParameter(15, "id", "parameter-" + ParameterState.Name);
            __builder.AddComponentParameter(16, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ParameterState.Value));
            __builder.AddComponentParameter(17, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, ValueChanged, ParameterState.Value))));
            __builder.AddComponentParameter(18, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => ParameterState.Value));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\n        ");

            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "col-1 d-flex flex-row justify-content-center align-items-center");
            __builder.OpenElement(22, "button");
            __builder.AddAttribute(23, "type", "button");
            __builder.AddAttribute(24, "class", "btn btn-close");
            // The click removes the parameter immediately through the parent modal, with no
            // confirmation and no ParameterStateChanged callback.
            __builder.AddAttribute(25, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RemoveParameter));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // This branch renders the same input without maxlength and without a remove button.
            // Its sequence numbers (26 onward) differ from the first branch so the renderer can
            // tell the two layouts apart.
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", "col-9");
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputText>(28);
            __builder.AddComponentParameter(29, "required", ParameterState.DisplayMetadata.IsRequired);
            __builder.AddComponentParameter(30, "class", "form-control input-placeholder");
            __builder.AddComponentParameter(31, "placeholder", Localizer["ActivityParameter_Placeholder"]);
            __builder.AddComponentParameter(32, "id", "parameter-" + ParameterState.Name);
            __builder.AddComponentParameter(33, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ParameterState.Value));
            __builder.AddComponentParameter(34, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, ValueChanged, ParameterState.Value))));
            __builder.AddComponentParameter(35, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => ParameterState.Value));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    [Microsoft.AspNetCore.Components.InjectAttribute] private IFileVersionProvider FileVersionProvider { get; set; }
}
