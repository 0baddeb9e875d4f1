/*
 * Renders a conditional workflow node on the diagram canvas once its activity state is available.
 * The node has a top connection port above an If rhombus, a header with the localized block type
 * and a display name, and a body listing up to two condition parameters as result, operator and
 * value. Left and right side ports follow. Parameters are resolved by id through the sequence
 * state's parameter container. While the diagram node is selected, four corner handles are
 * appended after the node's container.
 */
using Blazor.Diagrams.Components.Renderers;
using Blazor.Diagrams.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Models.Workflows.Diagrams.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Activities;
using static Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState;

namespace Master.Pages.Workflows.Components.Blocks;

public class ActivityNodeConditional : ActivityNodeBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While the node's activity state is null nothing is rendered, not even the ports, so
        // every later read of NodeState.Value can assume a value.
        if (NodeState.Value != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", NodeCss);
            builder.AddAttribute(2, "b-6uovs7chat");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "activity-feature");
            builder.AddAttribute(5, "b-6uovs7chat");
            // Precondition: every port must be an ActivityPortModel, because Cast throws
            // otherwise, and at least one must be top-aligned, because First throws when none
            // matches; only the first top port is drawn.
            var topPort = Node.Ports.Cast<ActivityPortModel>().First(p => p.Alignment == PortAlignment.Top);
            builder.OpenComponent<PortRenderer>(6);
            builder.AddComponentParameter(7, "Port", topPort);
            builder.AddAttribute(8, "ChildContent", (RenderFragment) (builder2 => {
            builder2.OpenComponent<ActivityPort>(9);
            builder2.AddComponentParameter(10, "Port", topPort);
            builder2.AddComponentParameter(11, "BlockType", NodeState.Value.BlockType);
            builder2.SetKey(topPort);
            builder2.CloseComponent();
            }));
            // Keying the renderer by its port model lets the diff reuse the same component
            // instance for the same port across re-renders.
            builder.SetKey(topPort);
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\r\n\r\n            ");
            builder.AddMarkupContent(13, "<div class=\"activity-feature__conditional-rhombus\" b-6uovs7chat><p class=\"activity-feature__text\" b-6uovs7chat>If/Если</p></div>");
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n\r\n        ");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "activity-header d-flex flex-column align-items-center");
            builder.AddAttribute(17, "b-6uovs7chat");
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "activity-header__block-type");
            builder.AddAttribute(20, "b-6uovs7chat");
            // The first header line always shows the localized block type, looked up by the
            // state's LocalizedTypeKey.
            builder.AddContent(21, Localizer[NodeState.Value.LocalizedTypeKey]);
            builder.CloseElement();
            var isNameNull = string.IsNullOrEmpty(NodeState.Value.Name);
            // A name counts as the default when it equals UniqueName with every occurrence of the
            // StartActivity namespace plus its dot removed, ignoring case; a UniqueName of that
            // namespace followed by ".MyActivity" makes a Name of "myactivity" match.
            var isNameEqualType = string.Equals(NodeState.Value.Name, NodeState.Value.UniqueName.Replace(typeof(StartActivity).Namespace + ".", ""), StringComparison.CurrentCultureIgnoreCase);
            // Names longer than 20 characters keep their first 19 plus "...", so a 25-character
            // name displays as 22 characters; a null name stays null here but is never shown,
            // since the empty check picks the type label instead.
            var renderedName = NodeState.Value.Name?.Length > 20 ? NodeState.Value.Name[..19] + "..." : NodeState.Value.Name;
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "activity-header__block-name");
            builder.AddAttribute(24, "b-6uovs7chat");
            // Empty or default names fall back to the localized type label, so the header then
            // shows that label on both lines.
            builder.AddContent(25, isNameNull || isNameEqualType ? Localizer[NodeState.Value.LocalizedTypeKey] : renderedName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n\r\n        ");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "activity-body");
            builder.AddAttribute(29, "b-6uovs7chat");
            // Lazy query: each parameter id of the node is resolved through the sequence's
            // parameter container, and ids that resolve to null are dropped while the id order is
            // kept.
            var parameters = NodeState.Value.ParameterIds.Select(pId => SequenceState.Value.ParametersContainer.GetByKey(pId)).Where(x => x != null);
            // Zip pairs the numbers 1 and 2 with at most the first two resolved parameters, so the
            // body has no more than two lines; with one parameter only index 1 is produced, and
            // with none the loop does not run.
            foreach (var (index, parameter) in Enumerable.Range(1, 2).Zip(parameters.Take(2)))
            {
                // Parameters that are not Condition instances are skipped but still use up their
                // index, so a lone condition line can be numbered "2:".
                if (parameter is Condition conditionParameter)
                {
                    builder.OpenElement(30, "p");
                    builder.AddAttribute(31, "class", "activity-body__block-parameter");
                    builder.AddAttribute(32, "b-6uovs7chat");
                    builder.AddContent(33, index);
                    builder.AddMarkupContent(34, ":\r\n                        ");
                    builder.OpenElement(35, "span");
                    builder.AddAttribute(36, "class", "activity-body__parameter-value");
                    builder.AddAttribute(37, "b-6uovs7chat");
                    // A missing result parameter shows as empty text rather than throwing.
                    builder.AddContent(38, conditionParameter.ResultParameter?.ResultName ?? string.Empty);
                    builder.AddMarkupContent(39, "\r\n                            ");
                    // Operators map to short symbols or words; any value outside the listed ones
                    // renders as "undefined".
                    builder.AddContent(40, conditionParameter.ComparisonOperator switch
                    {
                        ComparisonOperators.Contains => "Contains",
                        ComparisonOperators.Equal => "==",
                        ComparisonOperators.EndsWith => "EndsWith",
                        ComparisonOperators.LessThan => "<",
                        ComparisonOperators.MoreThan => ">",
                        ComparisonOperators.NotContain => "NotContain",
                        ComparisonOperators.NotEqual => "!=",
                        ComparisonOperators.StartsWith => "StartsWith",
                        _ => "undefined"
                    });
                    builder.AddMarkupContent(41, "\r\n                            ");
                    builder.AddContent(42, conditionParameter.ComparisonValue); 
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            // Closes the body div; the two line divs and the side ports that follow stay inside
            // the outer node div.
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n\r\n        <div class=\"activity-node__left-line h-100 w-100\" b-6uovs7chat></div>\r\n        <div class=\"activity-node__right-line h-100 w-100\" b-6uovs7chat></div>");
            // Only left- and right-aligned ports are drawn here; the top port was rendered inside
            // the feature area, and ports with any other alignment are not drawn.
            var sidePorts = Node.Ports.Cast<ActivityPortModel>().Where(x =>
            {
                var alignment = x.Alignment;
                return alignment == PortAlignment.Left || alignment == PortAlignment.Right;
            });
            foreach (var portModel in sidePorts)
            {
                builder.OpenComponent<PortRenderer>(44);
                builder.AddComponentParameter(45, "Port", portModel);
                builder.AddAttribute(46, "ChildContent", (RenderFragment) (builder2 => {
                                            builder2.OpenComponent<ActivityPort>(47);
                                            builder2.AddComponentParameter(48, "Port", portModel);
                                            builder2.AddComponentParameter(49, "BlockType", NodeState.Value.BlockType);
                                            builder2.SetKey(portModel);
                                            builder2.CloseComponent();
                }));
                // Each key is its port model, so adding or removing one side port does not remount
                // the renderers of the others.
                builder.SetKey(portModel);
                builder.CloseComponent();
            }
            // Closes the outer node div opened first, so the corner handles below become its
            // siblings rather than its children.
            builder.CloseElement();
            if (Node.Selected)
            {
                builder.AddMarkupContent(50, "<div class=\"corner-handle corner-handle_tl\" b-6uovs7chat></div>\r\n        <div class=\"corner-handle corner-handle_tr\" b-6uovs7chat></div>\r\n        <div class=\"corner-handle corner-handle_bl\" b-6uovs7chat></div>\r\n        <div class=\"corner-handle corner-handle_br\" b-6uovs7chat></div>");
            }
        }
    }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;
}
