/*
 * Renders a localized "Status:" caption followed by the workflow status as a styled label with an
 * optional icon. The label, its CSS class and its icon are all derived from the single
 * WorkflowStatus parameter through switch-based properties.
 */
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Pages.Workflows.Components.Canvas;

public class WorkflowStatusLabel : ComponentBase
{
    [Parameter, EditorRequired]
    public WorkflowStatuses WorkflowStatus { get; set; }

    [Inject]
    protected IStringLocalizer<Shared.SharedResource> Localizer { get; set; }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; }

    #region Private properties
    /// <summary>
    /// Failed and LimitReached share the failed styling; any other status gets no modifier class.
    /// </summary>
    private string StatusCss => WorkflowStatus switch
    {
        WorkflowStatuses.Executing => "status-line__label_in-progress",
        WorkflowStatuses.Succeeded => "status-line__label_succeed",
        WorkflowStatuses.Failed or WorkflowStatuses.LimitReached => "status-line__label_failed",
        _ => string.Empty
    };

    /// <summary>
    /// Returns a path only for the four statuses that HasStatusIcon accepts, so the image is never
    /// rendered with an empty path.
    /// </summary>
    private string StatusIcon => WorkflowStatus switch
    {
        WorkflowStatuses.Executing => "/Images/Workflows/StatusLine/LoaderCycle.svg",
        WorkflowStatuses.Failed or WorkflowStatuses.LimitReached => "/Images/Workflows/StatusLine/Stop.svg",
        WorkflowStatuses.Succeeded => "/Images/Workflows/StatusLine/Succeed.svg",
        _ => ""
    };

    /// <summary>
    /// Only Executing gets the extra icon class, which pairs with the loader icon.
    /// </summary>
    private string IconCss => WorkflowStatus switch
    {
        WorkflowStatuses.Executing => "status-line__icon_in-progress",
        _ => string.Empty
    };

    private bool HasStatusIcon => WorkflowStatus is WorkflowStatuses.Executing
        or WorkflowStatuses.Failed
        or WorkflowStatuses.Succeeded
        or WorkflowStatuses.LimitReached;
    #endregion

    #region Rendering
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "d-flex flex-row align-items-center gap-2");

        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "class", "text-dark mb-0 fw-semibold");
        builder.AddContent(6, Localizer["Status"].Value);
        builder.AddContent(7, ":");
        builder.CloseElement();

        builder.AddMarkupContent(8, " ");

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "status-line__label mb-0 " + StatusCss + " fw-normal");
        // The resource key comes from the enum name; for example, Succeeded looks up
        // succeeded_Label, so renaming an enum member needs a matching resource entry.
        builder.AddContent(12, Localizer[WorkflowStatus.ToString().ToLower() + "_Label"].Value);
        builder.CloseElement();

        // Statuses other than these four render the label alone, with no image.
        if (HasStatusIcon)
        {
            builder.OpenElement(13, "img");
            builder.AddAttribute(14, "src", FileVersionProvider.AddAutoVersion(StatusIcon));
            builder.AddAttribute(15, "class", "status-line__icon " + IconCss);
            builder.AddAttribute(16, "alt", "workflow status icon");
            builder.CloseElement();
        }

        builder.CloseElement();
    }
    #endregion
}
