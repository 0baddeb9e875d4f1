/*
 * Renders the start node of a workflow diagram once its activity state is present. The node has an
 * icon image, a header with the localized block type, and one PortRenderer per port in NodePorts,
 * each wrapping an ActivityPort. Corner handles are added after the node container only while the
 * diagram node is selected.
 */
using Blazor.Diagrams.Components.Renderers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Models.Workflows.Diagrams.Models;
using static Master.HtmlHelpers.FileVersionProviderExtensions;

namespace Master.Pages.Workflows.Components.Blocks;

public class ActivityNodeStart : ActivityNodeBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null activity state renders nothing, ports included.
        if (NodeState.Value != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", NodeCss);
            builder.AddAttribute(2, "b-hrphro3npi");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "activity-icon");
            builder.AddAttribute(5, "b-hrphro3npi");
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "class", "activity-icon__activity-svg");
            builder.AddAttribute(8, "alt", "Block icon");
            // The icon path goes through AddAutoVersion on the injected IFileVersionProvider, so
            // that service must be resolvable whenever the node renders.
            builder.AddAttribute(9, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/Blocks/play.svg"));
            builder.AddAttribute(10, "b-hrphro3npi");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n\r\n        ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "activity-header");
            builder.AddAttribute(14, "b-hrphro3npi");
            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "class", "activity-header__block-name");
            builder.AddAttribute(17, "b-hrphro3npi");
            // The header shows only the localized type label; the activity's Name is not displayed
            // on this node.
            builder.AddContent(18, Localizer[NodeState.Value.LocalizedTypeKey]);
            builder.CloseElement();
            builder.CloseElement();
            // Every port in NodePorts is drawn whatever its alignment, and keying each renderer by
            // its port model ties component instances to ports across re-renders.
            foreach (var portModel in NodePorts)
            {
                builder.OpenComponent<PortRenderer>(19);
                builder.AddComponentParameter(20, "Port", portModel);
                builder.AddAttribute(21, "ChildContent", (RenderFragment) (builder2 => {
                    builder2.OpenComponent<ActivityPort>(22);
                    builder2.AddComponentParameter(23, "Port", portModel);
                    builder2.AddComponentParameter(24, "BlockType", NodeState.Value.BlockType);
                    builder2.SetKey(portModel);
                    builder2.CloseComponent();
                }));
                builder.SetKey(portModel);
                builder.CloseComponent();
            }
            builder.CloseElement();
            // The handles are emitted after the outer div has closed, as its siblings.
            if (Node.Selected)
            {
                builder.AddMarkupContent(25, "<div class=\"corner-handle corner-handle_tl\" b-hrphro3npi></div>\r\n        <div class=\"corner-handle corner-handle_tr\" b-hrphro3npi></div>\r\n        <div class=\"corner-handle corner-handle_bl\" b-hrphro3npi></div>\r\n        <div class=\"corner-handle corner-handle_br\" b-hrphro3npi></div>");
            }
        }
    }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;
}
