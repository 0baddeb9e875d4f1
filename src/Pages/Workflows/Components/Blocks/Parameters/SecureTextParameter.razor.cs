/*
 * Renders a password-style input for a secret parameter and sends each change to the parent as a
 * new SecureText record that carries the real value. The label shows either the raw name or a
 * localized key, depending on the display metadata.
 */
using System.Linq.Expressions;
using static Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
namespace Master.Pages.Workflows.Components.Blocks.Parameters;
public class SecureTextParameter : ParameterComponentBase
{
    [Parameter]
    public SecureText ParameterState { get; set; } = null!;
    [Parameter]
    public EventCallback<SecureText> ParameterStateChanged { get; set; }
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
    /// <summary>
    /// Keeps the typed value in Value but fixes DisplayValue to asterisks, so anything that shows
    /// the display value never shows the secret.
    /// </summary>
    private async Task ValueChanged(string value)
    {
        await ParameterStateChanged.InvokeAsync(ParameterState with { Value = value, DisplayValue = "*****" });
    }
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The same id goes on the label's for attribute and on the input, which links them.
        // Because it is built from the parameter name, it is unique only if the names are.
        var inputId = "parameter-" + ParameterState.Name;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mb-3");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "col-3 col-form-label form-label");
        builder.AddAttribute(4, "for", inputId);
        if (ParameterState.DisplayMetadata.DisplayNameAsIs)
        {
            builder.AddContent(5, ParameterState.Name);
        }
        else
        {
            builder.AddContent(6, Localizer[ParameterState.DisplayMetadata.ParameterLocalizedKey].Value);
        }
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n    ");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-9");

        // InputText throws if no ValueExpression is given; the expression also identifies the
        // field for validation messages.
        Expression<Func<string>> valueExpression = () => ParameterState.Value;
        builder.OpenComponent<InputText>(10);
        builder.AddComponentParameter(11, "required", ParameterState.DisplayMetadata.IsRequired);
        builder.AddComponentParameter(12, "type", "password");
        builder.AddComponentParameter(13, "class", "form-control input-placeholder");
        builder.AddComponentParameter(14, "placeholder", Localizer["ActivityParameter_Placeholder"].Value);
        // new-password asks browsers not to fill in a saved password.
        builder.AddComponentParameter(15, "autocomplete", "new-password");
        builder.AddComponentParameter(16, "id", inputId);
        builder.AddComponentParameter(17, "Value", ParameterState.Value);
        builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, ValueChanged));
        builder.AddComponentParameter(19, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
