/*
 * A toggle switch with a required input id, a label, an extra CSS class and captured unmatched
 * attributes. All of them are passed to the markup, and the class holds no logic of its own.
 */
using System.ComponentModel.DataAnnotations;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements;

public partial class Switch
{
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    [Parameter]
    [EditorRequired]
    public string InputId { get; set; } = "";

    [Parameter]
    public string Label { get; set; } = "";

    [Parameter]
    public string CssClass { get; set; } = "";
}
