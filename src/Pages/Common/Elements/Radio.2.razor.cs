/*
 * A radio element with a required label, an extra CSS class string and captured unmatched
 * attributes that are passed on to the markup. There is no logic beyond these parameters.
 */
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements
{
    public partial class Radio
    {
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = null!;

        [Parameter]
        [EditorRequired]
        public string Label { get; set; } = "";

        [Parameter]
        public string CssClass { get; set; } = "";
    }
}
