/*
 * A button component whose parameters feed the markup. CssClass is rebuilt from Variant, Disabled
 * and the caller's Class each time it is read, so it stays in step with changed parameters without
 * any stored state. Unmatched attributes are gathered for passing on to the rendered element.
 */
using System.ComponentModel.DataAnnotations;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements;

public partial class Button
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public ButtonVariant Variant { get; set; }

    [Parameter]
    public string Type { get; set; } = "button";

    [Parameter]
    public string? Href { get; set; }

    [Parameter]
    public bool Disabled { get; set; } = false;

    [Parameter]
    public string? IconLeft { get; set; }

    [Parameter]
    public string? IconCenter { get; set; }

    [Parameter]
    public string? IconRight { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private string CssClass => BuildCssClass();

    /// <summary>
    /// Example: Variant Danger, Disabled true and Class "wide" give "btn btn--danger btn--disabled
    /// wide". Any enum value not listed falls back to "btn--primary".
    /// </summary>
    private string BuildCssClass()
    {
        var variantClass = Variant switch
        {
            ButtonVariant.Primary => "btn--primary",
            ButtonVariant.Secondary => "btn--secondary",
            ButtonVariant.Ghost => "btn--ghost",
            ButtonVariant.Danger => "btn--danger",
            ButtonVariant.Filled => "btn--filled",
            _ => "btn--primary"
        };

        var baseClass = $"btn {variantClass}";

        if (Disabled)
        {
            baseClass += " btn--disabled";
        }

        // A null or empty Class adds nothing, so the result never ends in a stray space.
        if (!string.IsNullOrEmpty(Class))
        {
            baseClass += $" {Class}";
        }

        return baseClass;
    }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;
}
