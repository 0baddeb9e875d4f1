/*
 * A select element that merges the caller's unmatched attributes with a class list chosen by
 * Variant. The Table variant adds its own modifier class, and any caller-supplied class is
 * appended after the base classes.
 */
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements;

public partial class Select
{
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public List<SelectOption>? Options { get; set; }

    [Parameter]
    public SelectVariant Variant { get; set; }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;


    private Dictionary<string, object> SelectAttributes
    {
        get
        {
            // Copies the captured attributes so that removing and replacing "class" never changes
            // the caller's dictionary. A null set starts empty.
            var dict = new Dictionary<string, object>(AdditionalAttributes ?? []);
            var baseClass = "select";

            if (Variant == SelectVariant.Table)
            {
                baseClass += " select--table";
            }

            // Example: Table variant with class "wide" gives "select select--table wide". With no
            // class attribute, the result is just "select select--table".
            if (dict.Remove("class", out var existing))
            {
                baseClass = $"{baseClass} {existing}";
            }

            dict["class"] = baseClass;
            return dict;
        }
    }
}
