/*
 * Renders a parallel block on the workflow canvas by building the render tree in code, using the
 * base component's selected activity state and CSS. The body lists the activity's child-task
 * parameters marked to display on the block. The footer button adds a hidden run-work activity and
 * then attaches it to this block as a new child-task parameter, using two dispatched store
 * actions. Ports render through the diagram library's PortRenderer wrapping ActivityPort, and four
 * corner handles appear while the node is selected.
 */
using Blazor.Diagrams.Components.Renderers;
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.Models.Base;
using Fluxor;
using Master.HtmlHelpers;
using Master.Pages.Workflows.Components.Blocks.ParameterViews;
using Master.Services.WorkflowsUI.Diagram;
using Master.Store.ActivityDefinitionsUseCase;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Workflows.Contracts.Models;
using System.Collections.Generic;
using System.Linq;
using static Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState;

namespace Master.Pages.Workflows.Components.Blocks
{
    public class ActivityNodeParallel : ActivityNodeBase
    {
        /// <summary>
        /// Blazor CSS isolation matches elements by an attribute of this form; because this
        /// component builds its tree in code, each element below adds it explicitly.
        /// </summary>
        private const string CssScope = "b-3no8rnmawb";

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = null!;

        [CascadingParameter] 
        public Dictionary<string, string> IconSourceMap { get; set; } = new();

        [Inject]
        private IState<ActivityDefinitionsCacheState> ActivityDefinitionsCache { get; set; } = null!;


        [Inject]
        private IDispatcher Dispatcher { get; set; } = null!;

        [Inject]
        private IWorkflowDiagramService WorkflowDiagramService { get; set; } = null!;

        /// <summary>
        /// Does nothing when the run-work definition is absent from the cached definitions.
        /// Otherwise it dispatches two actions: first the new activity is added to the store, then
        /// a ChildTaskInfo parameter is attached to this block. That parameter holds the new
        /// activity's id as Value and its name as DisplayValue. Its display flag is true, so the
        /// body list shows it on a later render.
        /// </summary>
        private void OnAddNewParallelTaskClicked()
        {
            var availableActivityDefinition = ActivityDefinitionsCache.Value
                .AvailableActivitiesDefinitions.TryGetValue("EVVIVIO.Master.Workflows.Activities.RunWorkActivity", out var runWorkDefinition);

            if (!availableActivityDefinition || runWorkDefinition == null)
                return;

            var newActivityCreationResult = ActivityState.CreateFromDefinition(runWorkDefinition);
            // The creation result and its activity are records, so copies are made with IsHidden
            // set; the activity stays in the store but is marked hidden.
            newActivityCreationResult = newActivityCreationResult with
            {
                Activity = newActivityCreationResult.Activity with { IsHidden = true }
            };

            Dispatcher.Dispatch(new WorkflowCanvasActions.AddActivityFromDefinitionAction(newActivityCreationResult));

            var childTaskParameter = new ChildTaskInfo(
                new ParameterDisplayMetadata(typeof(ChildTaskInfo), "ChildTask", true))
            {
                Value = newActivityCreationResult.Activity.Id.ToString(),
                DisplayValue = newActivityCreationResult.Activity.Name
            };

            // NodeState.Value.Id is this block's activity, which becomes the owner of the
            // parameter pointing at the activity added above.
            Dispatcher.Dispatch(new WorkflowCanvasActions.AddParameterAction(NodeState.Value.Id, childTaskParameter));
        }

        /// <summary>
        /// Sequence numbers are fixed per call site so the renderer can diff successive trees. The
        /// port loop reuses the same sequences for every port and sets a key from the port model,
        /// so entries match by identity across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var activity = NodeState.Value;
            if (activity == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", NodeCss + " p-2");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "activity-icon d-flex flex-column justify-content-center w-100 h-100");
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "class", "activity-icon__activity-svg object-fit-contain h-100");
            builder.AddAttribute(8, "alt", "Block icon");
            // An unknown UniqueName falls back to the generic custom icon; AddAutoVersion appends
            // a content-based version query so browsers fetch changed files.
            var iconSource = IconSourceMap.TryGetValue(activity.UniqueName, out var mappedIcon)
                ? mappedIcon
                : "/Images/Workflows/Blocks/custom.svg";
            builder.AddAttribute(9, "src", FileVersionProvider.AddAutoVersion(iconSource));
            builder.AddAttribute(10, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "activity-header text-truncate");
            builder.AddAttribute(13, CssScope);
            builder.OpenElement(14, "p");
            builder.AddAttribute(15, "class", "activity-header__block-type");
            builder.AddAttribute(16, CssScope);
            builder.AddContent(17, Localizer[activity.LocalizedTypeKey]);
            builder.CloseElement();
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "activity-header__block-name text-truncate");
            builder.AddAttribute(20, CssScope);
            builder.AddContent(21, Localizer[activity.LocalizedTypeKey]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "activity-body d-flex flex-column gap-2");
            builder.AddAttribute(24, CssScope);

            // Each parameter id is resolved through the sequence state's parameter container. Only
            // ChildTaskInfo parameters whose metadata asks to display on the block are kept, and
            // missing metadata counts as not displayed. The query is lazy and is enumerated only
            // when the child content below runs.
            var childTaskParameters = activity.ParameterIds
                .Select(parameterId => SequenceState.Value.ParametersContainer.GetByKey(parameterId))
                .Where(parameter => parameter is ChildTaskInfo && (parameter.DisplayMetadata?.DisplayOnBlock ?? false))
                .Cast<ChildTaskInfo>();

            // Each ChildTaskInfoParameterView receives the owning activity through this cascading
            // value rather than as a parameter.
            builder.OpenComponent<CascadingValue<ActivityState>>(25);
            builder.AddComponentParameter(26, nameof(CascadingValue<ActivityState>.Value), activity);
            builder.AddComponentParameter(27, nameof(CascadingValue<ActivityState>.ChildContent), (RenderFragment)(childBuilder =>
            {
                foreach (var childTaskParameter in childTaskParameters)
                {
                    childBuilder.OpenComponent<ChildTaskInfoParameterView>(28);
                    childBuilder.AddComponentParameter(29, "ParameterState", childTaskParameter);
                    childBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "activity-footer d-flex justify-content-center");
            builder.AddAttribute(32, CssScope);
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "class", "activity-footer__add-work-item-btn btn btn-outline-primary d-flex justify-content-center flex-grow-1 p-1 align-items-center");
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddNewParallelTaskClicked));
            builder.AddAttribute(36, CssScope);
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "d-flex flex-row");
            builder.AddAttribute(39, CssScope);
            builder.OpenElement(40, "img");
            builder.AddAttribute(41, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/Blocks/plus.svg"));
            builder.AddAttribute(42, "alt", "plus");
            builder.AddAttribute(43, "class", "object-fit-contain");
            builder.AddAttribute(44, CssScope);
            builder.CloseElement();
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, CssScope);
            builder.AddContent(47, Localizer["AddTask_Zone"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            foreach (var portModel in NodePorts)
            {
                builder.OpenComponent<PortRenderer>(48);
                builder.AddComponentParameter(49, "Port", (PortModel)portModel);
                // The fragment reads NodeState.Value when it runs, so BlockType reflects the state
                // at that moment rather than the local captured earlier.
                builder.AddComponentParameter(50, "ChildContent", (RenderFragment)(portBuilder =>
                {
                    portBuilder.OpenComponent<ActivityPort>(51);
                    portBuilder.AddComponentParameter(52, "Port", portModel);
                    portBuilder.AddComponentParameter(53, "BlockType", NodeState.Value.BlockType);
                    portBuilder.SetKey(portModel);
                    portBuilder.CloseComponent();
                }));
                builder.SetKey(portModel);
                builder.CloseComponent();
            }

            // This closes the outer node div, so the ports sit inside the node and the corner
            // handles follow it as siblings.
            builder.CloseElement();

            // The handles are inserted as raw markup, so the scope attribute is written into the
            // string itself rather than added through AddAttribute.
            if (Node.Selected)
            {
                builder.AddMarkupContent(54,
                    $"<div class=\"corner-handle corner-handle_tl\" {CssScope}></div>" +
                    $"<div class=\"corner-handle corner-handle_tr\" {CssScope}></div>" +
                    $"<div class=\"corner-handle corner-handle_bl\" {CssScope}></div>" +
                    $"<div class=\"corner-handle corner-handle_br\" {CssScope}></div>");
            }
        }
    }
}
