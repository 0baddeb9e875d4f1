/*
 * Renders a localized "Status:" caption followed by the workflow status as a styled label and, for
 * the four known statuses, a matching icon. Each status is mapped to a CSS class, an icon path and
 * an extra icon class through switch expressions. Failed and Stopped share the same look, and only
 * InProgress gets the extra icon class. Any other status shows text only, with no status class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.HtmlHelpers;
using Master.Shared;
using EVVIVIO.Master.Workflows.Contracts.Models;
using Microsoft.Extensions.Localization;
namespace Master.Pages.Workflows.Components.Canvas;

public class WorkflowStatusLabel : ComponentBase
{
    [Parameter, EditorRequired]
    public WorkflowStatuses WorkflowStatus { get; set; }

    [Inject]
    protected IStringLocalizer<SharedResource> Localizer { get; set; }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; }

    private const string ScopeAttribute = "b-apnb5dwv4w";

    /// <summary>
    /// Failed and Stopped both map to the failed style. Any other value gets an empty string, so
    /// the label keeps only its base classes.
    /// </summary>
    private string StatusCss => WorkflowStatus switch
    {
        WorkflowStatuses.InProgress => "status-line__label_in-progress",
        WorkflowStatuses.Completed  => "status-line__label_succeed",
        WorkflowStatuses.Failed or WorkflowStatuses.Stopped => "status-line__label_failed",
        _ => string.Empty
    };

    private string StatusIcon => WorkflowStatus switch
    {
        WorkflowStatuses.InProgress => "/Images/Workflows/StatusLine/LoaderCycle.svg",
        WorkflowStatuses.Failed or WorkflowStatuses.Stopped => "/Images/Workflows/StatusLine/Stop.svg",
        WorkflowStatuses.Completed => "/Images/Workflows/StatusLine/Succeed.svg",
        _ => ""
    };

    /// <summary>
    /// Only InProgress gets an extra icon class, presumably for an in-progress animation on the
    /// loader image. Every other status gets the base icon class alone.
    /// </summary>
    private string IconCss => WorkflowStatus switch
    {
        WorkflowStatuses.InProgress => "status-line__icon_in-progress",
        _ => string.Empty
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "d-flex flex-row align-items-center gap-2");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "class", "text-dark mb-0 fw-semibold");
        builder.AddAttribute(5, ScopeAttribute);
        builder.AddContent(6, Localizer["Status"].Value);
        builder.AddContent(7, ":");
        builder.CloseElement();

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "status-line__label mb-0 " + StatusCss + " fw-normal");
        builder.AddAttribute(10, ScopeAttribute);
        // The localization key comes from the enum name in lower case, so InProgress looks up
        // "inprogress_Label".
        builder.AddContent(11, Localizer[WorkflowStatus.ToString().ToLower() + "_Label"].Value);
        builder.CloseElement();

        // These are exactly the statuses for which StatusIcon is non-empty, so no img is emitted
        // with an empty src.
        if (WorkflowStatus is WorkflowStatuses.InProgress or WorkflowStatuses.Failed
            or WorkflowStatuses.Completed or WorkflowStatuses.Stopped)
        {
            builder.OpenElement(12, "img");
            builder.AddAttribute(13, "src", FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, StatusIcon));
            builder.AddAttribute(14, "class", "status-line__icon " + IconCss);
            builder.AddAttribute(15, "alt", "workflow status icon");
            builder.AddAttribute(16, ScopeAttribute);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
