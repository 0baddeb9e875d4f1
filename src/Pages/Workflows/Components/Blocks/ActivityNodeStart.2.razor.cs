/*
 * Draws the start block of a workflow diagram: a play icon, a header with the localized block
 * type, and a PortRenderer with an ActivityPort child for every port in NodePorts. Each port is
 * keyed by its model. Nothing is drawn while the node state has no value, and four corner handles
 * follow the node while it is selected.
 */
using Blazor.Diagrams.Components.Renderers;
using Blazor.Diagrams.Core.Models;
using System.Runtime;
using Master.Models.Workflows.Diagrams.Models;

using Master.HtmlHelpers;
namespace Master.Pages.Workflows.Components.Blocks;

public class ActivityNodeStart : ActivityNodeBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Without a node state the component renders empty, which avoids dereferencing a null
        // value for the type key and block type.
        if (base.NodeState.Value != null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", base.NodeCss);
            __builder.AddAttribute(2, "b-k5u9v7z4kk");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "activity-icon");
            __builder.AddAttribute(5, "b-k5u9v7z4kk");
            __builder.OpenElement(6, "img");
            __builder.AddAttribute(7, "class", "activity-icon__activity-svg");
            __builder.AddAttribute(8, "alt", "Block icon");
            // AddAutoVersion appends a content-based version query string to the image path, so
            // browsers fetch the icon again when the file changes.
            __builder.AddAttribute(9, "src", (FileVersionProvider.AddAutoVersion("/Images/Workflows/Blocks/play.svg")));
            __builder.AddAttribute(10, "b-k5u9v7z4kk");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\n\n        ");
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "activity-header");
            __builder.AddAttribute(14, "b-k5u9v7z4kk");
            __builder.OpenElement(15, "p");
            __builder.AddAttribute(16, "class", "activity-header__block-name");
            __builder.AddAttribute(17, "b-k5u9v7z4kk");
            // Unlike the other blocks, the start block's header always shows the localized type
            // label and never the node's own name.
            __builder.AddContent(18, ((object)Localizer[base.NodeState.Value.LocalizedTypeKey]));
            __builder.CloseElement();
            __builder.CloseElement();
            // Every port in NodePorts is drawn regardless of its alignment. Reusing the same
            // sequence numbers on each pass works because each renderer is keyed by its port
            // model.
            foreach (var portModel in NodePorts)
            {
                __builder.OpenComponent<PortRenderer>(19);
                __builder.AddComponentParameter(20, "Port", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazor.Diagrams.Core.Models.PortModel>((Blazor.Diagrams.Core.Models.PortModel)portModel));
                __builder.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
                {
                    __builder2.OpenComponent<ActivityPort>(22);
                    __builder2.AddComponentParameter(23, "Port", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Master.Models.Workflows.Diagrams.Models.ActivityPortModel>(portModel));
                    __builder2.AddComponentParameter(24, "BlockType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::EVVIVIO.Master.Workflows.Contracts.Models.Enums.PortCompositions>(base.NodeState.Value.BlockType));
                    __builder2.SetKey(portModel);
                    __builder2.CloseComponent();
                }));
                __builder.SetKey(portModel);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            // The handles are emitted after the outer node div closes, so they are its siblings.
            // They disappear on the next render after the node is deselected.
            if (Node.Selected)
            {
                __builder.AddMarkupContent(25, "<div class=\"corner-handle corner-handle_tl\" b-k5u9v7z4kk></div>\n        <div class=\"corner-handle corner-handle_tr\" b-k5u9v7z4kk></div>\n        <div class=\"corner-handle corner-handle_bl\" b-k5u9v7z4kk></div>\n        <div class=\"corner-handle corner-handle_br\" b-k5u9v7z4kk></div>");
            }
        }
    }
    [Microsoft.AspNetCore.Components.InjectAttribute()]
    private Microsoft.AspNetCore.Mvc.ViewFeatures.IFileVersionProvider FileVersionProvider { get; set; }
}
