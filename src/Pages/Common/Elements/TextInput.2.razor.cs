/*
 * A text input, single-line or multiline, whose captured attributes are merged with a class list
 * built from Variant. The merging works as in Select, so caller classes follow the component's
 * own.
 */
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements;

public partial class TextInput
{
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public TextInputVariant Variant { get; set; }

    [Parameter]
    public bool Multiline { get; set; } = false;

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    private Dictionary<string, object> InputAttributes
    {
        get
        {
            // Working on a copy keeps the caller's attributes untouched. Null attributes give an
            // empty starting set.
            var dict = new Dictionary<string, object>(AdditionalAttributes ?? []);
            var baseClass = "text-input";

            if (Variant == TextInputVariant.Table)
            {
                baseClass += " text-input--table";
            }

            // Example: Table variant with class "narrow" gives "text-input text-input--table
            // narrow". Any other variant without a class gives "text-input".
            if (dict.Remove("class", out var existing))
            {
                baseClass = $"{baseClass} {existing}";
            }

            dict["class"] = baseClass;
            return dict;
        }
    }
}
