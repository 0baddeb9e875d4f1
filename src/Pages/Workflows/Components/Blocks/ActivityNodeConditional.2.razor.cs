/*
 * Draws a conditional workflow block on the diagram canvas from the node's activity state: a top
 * port with a labelled rhombus, a header with the localized block type and display name, up to two
 * condition summaries, and left and right ports with connector lines. Condition parameters are
 * found by looking up the node state's parameter ids in the sequence state's parameter container.
 * Each port is wrapped in a PortRenderer whose child is an ActivityPort given the port and the
 * node's block type, and each is keyed by its port model. Nothing is drawn while the node state
 * has no value, and corner handles are added only while the node is selected.
 */
using Blazor.Diagrams.Components.Renderers;
using Blazor.Diagrams.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using Master.Models.Workflows.Diagrams.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using EVVIVIO.Master.Workflows.Activities;
namespace Master.Pages.Workflows.Components.Blocks;

public class ActivityNodeConditional : ActivityNodeBase
{
    /// <summary>
    /// The sequence numbers passed to the builder are fixed per call site, so the diff can match
    /// elements between renders. Calls inside the loops reuse the same numbers on every pass and
    /// rely on SetKey to tell the entries apart.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // With no node state there is nothing to show, so the component renders empty rather than
        // reading properties of a null value.
        if (base.NodeState.Value != null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", base.NodeCss);
            __builder.AddAttribute(2, "b-ff5sogurw5");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "activity-feature");
            __builder.AddAttribute(5, "b-ff5sogurw5");
            // Cast throws if any port is not an ActivityPortModel, and First throws if no port is
            // top-aligned, so a conditional node must carry exactly the expected port types and at
            // least one top port.
            var topPort = Enumerable.Cast<ActivityPortModel>(Node.Ports).First(p => p.Alignment == PortAlignment.Top);
            __builder.OpenComponent<PortRenderer>(6);
            __builder.AddComponentParameter(7, "Port", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazor.Diagrams.Core.Models.PortModel>((Blazor.Diagrams.Core.Models.PortModel)topPort));
            __builder.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
            {
                __builder2.OpenComponent<ActivityPort>(9);
                __builder2.AddComponentParameter(10, "Port", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Master.Models.Workflows.Diagrams.Models.ActivityPortModel>(topPort));
                __builder2.AddComponentParameter(11, "BlockType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::EVVIVIO.Master.Workflows.Contracts.Models.Enums.PortCompositions>(base.NodeState.Value.BlockType));
                __builder2.SetKey(topPort);
                __builder2.CloseComponent();
            }));
            // Keying the renderer by the port model lets Blazor keep the same PortRenderer
            // instance for the same port across renders.
            __builder.SetKey(topPort);
            __builder.CloseComponent();
            __builder.AddMarkupContent(12, "\n\n            ");
            // The rhombus and its bilingual caption are fixed markup and do not depend on any
            // state.
            __builder.AddMarkupContent(13, "<div class=\"activity-feature__conditional-rhombus\" b-ff5sogurw5><p class=\"activity-feature__text\" b-ff5sogurw5>If/Если</p></div>");
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\n\n        ");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "activity-header d-flex flex-column align-items-center");
            __builder.AddAttribute(17, "b-ff5sogurw5");
            __builder.OpenElement(18, "p");
            __builder.AddAttribute(19, "class", "activity-header__block-type");
            __builder.AddAttribute(20, "b-ff5sogurw5");
            __builder.AddContent(21, ((object)Localizer[base.NodeState.Value.LocalizedTypeKey]));
            __builder.CloseElement();
            var isNameEmpty = string.IsNullOrEmpty(base.NodeState.Value.Name);
            // A name that matches the unique name with the namespace prefix removed
            // (case-insensitive, current culture) counts as a default name. In that case the
            // header shows the localized type label instead of the name.
            var isDefaultName = string.Equals(a: base.NodeState.Value.Name, b: base.NodeState.Value.UniqueName.Replace(typeof(StartActivity).Namespace + ".", ""), comparisonType: StringComparison.CurrentCultureIgnoreCase);
            // Names longer than 20 characters are cut to 19 characters followed by "...". A
            // 25-character name shows as 19 characters plus the ellipsis, while a name of exactly
            // 20 characters is shown whole. The localized fallback label is never shortened.
            var value = base.NodeState.Value.Name?.Length > 20 ? base.NodeState.Value.Name.Substring(0, 19) + "..." : base.NodeState.Value.Name;
            __builder.OpenElement(22, "p");
            __builder.AddAttribute(23, "class", "activity-header__block-name");
            __builder.AddAttribute(24, "b-ff5sogurw5");
            __builder.AddContent(25, (isNameEmpty || isDefaultName) ? (string)Localizer[base.NodeState.Value.LocalizedTypeKey] : value);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(26, "\n\n        ");
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "activity-body");
            __builder.AddAttribute(29, "b-ff5sogurw5");
            // Ids that resolve to no parameter are dropped. The result is a lazy query, so it is
            // evaluated when the loop below enumerates it.
            var parameters = (from parameterId in base.NodeState.Value.ParameterIds
                              select SequenceState.Value.ParametersContainer.GetByKey(parameterId)).Where((ActivityParameterState x) => x != null);
            // Zip pairs the numbers 1 and 2 with at most the first two resolved parameters and
            // stops at the shorter side, so at most two lines are produced. The numbers count
            // every resolved parameter, not only conditions. If the first parameter is not a
            // Condition and the second is, the single line shown is labelled 2.
            foreach ((int, ActivityParameterState) returnParamValuePair in Enumerable.Range(1, 2).Zip(parameters.Take(2)))
            {
                var item = returnParamValuePair.Item1;
                var parameter = returnParamValuePair.Item2;
                // Parameters of any other kind are skipped silently but still use up one of the
                // two slots.
                if (parameter is ActivityParameterState.Condition condition)
                {
                    __builder.OpenElement(30, "p");
                    __builder.AddAttribute(31, "class", "activity-body__block-parameter");
                    __builder.AddAttribute(32, "b-ff5sogurw5");
                    __builder.AddContent(33, ((object)item));
                    __builder.AddMarkupContent(34, ":\n                        ");
                    __builder.OpenElement(35, "span");
                    __builder.AddAttribute(36, "class", "activity-body__parameter-value");
                    __builder.AddAttribute(37, "b-ff5sogurw5");
                    // A condition with no result parameter shows an empty left operand instead of
                    // throwing.
                    __builder.AddContent(38, condition.ResultParameter?.ResultName ?? string.Empty);
                    __builder.AddMarkupContent(39, "\n                            ");
                    // Equality and ordering operators are shown as symbols and string operators by
                    // name. Any operator value not listed here is displayed as "undefined".
                    __builder.AddContent(40, condition.ComparisonOperator switch
                    {
                        EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ComparisonOperators.Contains => "Contains",
                        EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ComparisonOperators.Equal => "==",
                        EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ComparisonOperators.EndsWith => "EndsWith",
                        EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ComparisonOperators.LessThan => "<",
                        EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ComparisonOperators.GreaterThan => ">",
                        EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ComparisonOperators.NotContain => "NotContain",
                        EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ComparisonOperators.NotEqual => "!=",
                        EVVIVIO.Master.Workflows.Contracts.Models.Parameters.ComparisonOperators.StartsWith => "StartsWith",
                        _ => "undefined",
                    });
                    __builder.AddMarkupContent(41, "\n                            ");
                    __builder.AddContent(42, condition.ComparisonValue);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            // The two connector lines sit inside the outer node div, after the body and before the
            // side ports.
            __builder.AddMarkupContent(43, "\n\n        <div class=\"activity-node__left-line h-100 w-100\" b-ff5sogurw5></div>\n        <div class=\"activity-node__right-line h-100 w-100\" b-ff5sogurw5></div>");
            // Only left- and right-aligned ports are drawn here. Together with the top port above,
            // ports with any other alignment are not drawn by this component.
            var sidePorts = from x in Enumerable.Cast<ActivityPortModel>(Node.Ports)
                            where (x.Alignment == PortAlignment.Left || x.Alignment == PortAlignment.Right)
                            select x;
            foreach (ActivityPortModel portModel in Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::Master.Models.Workflows.Diagrams.Models.ActivityPortModel>>(sidePorts))
            {
                __builder.OpenComponent<PortRenderer>(44);
                __builder.AddComponentParameter(45, "Port", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazor.Diagrams.Core.Models.PortModel>((Blazor.Diagrams.Core.Models.PortModel)portModel));
                __builder.AddAttribute(46, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
                {
                    __builder2.OpenComponent<ActivityPort>(47);
                    __builder2.AddComponentParameter(48, "Port", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Master.Models.Workflows.Diagrams.Models.ActivityPortModel>(portModel));
                    __builder2.AddComponentParameter(49, "BlockType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::EVVIVIO.Master.Workflows.Contracts.Models.Enums.PortCompositions>(base.NodeState.Value.BlockType));
                    __builder2.SetKey(portModel);
                    __builder2.CloseComponent();
                }));
                __builder.SetKey(portModel);
                __builder.CloseComponent();
            }
            // This closes the outer node div, so the corner handles below are rendered as its
            // siblings, not as its children.
            __builder.CloseElement();
            if (Node.Selected)
            {
                __builder.AddMarkupContent(50, "<div class=\"corner-handle corner-handle_tl\" b-ff5sogurw5></div>\n        <div class=\"corner-handle corner-handle_tr\" b-ff5sogurw5></div>\n        <div class=\"corner-handle corner-handle_bl\" b-ff5sogurw5></div>\n        <div class=\"corner-handle corner-handle_br\" b-ff5sogurw5></div>");
            }
        }
    }
    [Microsoft.AspNetCore.Components.InjectAttribute()]
    private Microsoft.AspNetCore.Mvc.ViewFeatures.IFileVersionProvider FileVersionProvider { get; set; }
}
