/*
 * Renders the workflow diagram canvas for the given schema id. On initialization it dispatches a
 * fetch action for that id. While the sequence state reports loading it shows a text placeholder;
 * otherwise it renders the diagram service's BlazorDiagram in a DiagramCanvas with a selection-box
 * widget. After rendering it imports a JS module once and calls its mouse-wheel listener setup on
 * the wrapper div.
 */
using Blazor.Diagrams;
using Blazor.Diagrams.Components;
using Blazor.Diagrams.Components.Widgets;
using Fluxor.Blazor.Web.Components;
using Master.Services.WorkflowsUI.Diagram;
using Master.Store.WorkflowCanvasUseCase;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Master.Pages.Workflows.Components.Canvas;

public class WorkflowCanvas : FluxorComponent
{
	private IJSObjectReference? _module;
	
	/// <summary>
	/// Used both as the wrapper div's id and as the argument to the JS listener, so the script
	/// finds this element by this value.
	/// </summary>
	private const string WorkflowCanvasId = "WorkFlowCanvas";
	
	[Inject] private IJSRuntime JsRuntime { get; set; } = null!;
	[Inject] private ILogger<WorkflowCanvas> Logger { get; set; } = null!;
	[Inject] private IWorkflowDiagramService DiagramService { get; set; } = null!;
	[Inject] private Fluxor.IDispatcher Dispatcher { get; set; } = null!;
	[Inject] private Fluxor.IState<WorkflowSequenceState> State { get; set; } = null!;
	[Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
	
	[Parameter] public long? WorkflowSchemaId { get; set; }

	protected override void OnInitialized()
	{
		base.OnInitialized();
		
		// The id is dispatched as is, even when null.
		Dispatcher.Dispatch(new WorkflowCanvasActions.FetchWorkflowByIdAction(WorkflowSchemaId));
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		await base.OnAfterRenderAsync(firstRender);

		// The module is imported only on the first render; until that await completes _module
		// stays null and the call below is skipped.
		if (firstRender)
			_module = await JsRuntime.InvokeAsync<IJSObjectReference>("import", "./Pages/Workflows/Components/Canvas/WorkflowCanvas.razor.js?v=3.2.2");

		// This runs after every render once the module is loaded, not only the first, so the
		// listener setup is invoked again on each re-render.
		if (_module is not null)
            await _module.InvokeVoidAsync("CreateMouseWheelListener", WorkflowCanvasId);
    }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "id", WorkflowCanvasId);
		builder.AddAttribute(2, "class", "h-100");

		// FluxorComponent re-renders when the injected state changes, so the switch from the
		// loading text to the canvas follows the store update.
		if (State.Value.IsLoading)
		{
			builder.AddMarkupContent(4, "<div class=\"text-center\"><p>The canvas is loading</p></div>");
		}
		else
		{
			// The diagram is cascaded so DiagramCanvas and its widgets can take it as a cascading
			// parameter instead of an explicit one.
			builder.OpenComponent<CascadingValue<BlazorDiagram>>(5);
			builder.AddComponentParameter(6, "Value", DiagramService.Diagram);
			builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(canvasBuilder =>
			{
				canvasBuilder.OpenComponent<DiagramCanvas>(8);
				canvasBuilder.AddComponentParameter(9, "Widgets", (RenderFragment)(widgetsBuilder =>
				{
					widgetsBuilder.OpenComponent<SelectionBoxWidget>(10);
					widgetsBuilder.CloseComponent();
				}));
				canvasBuilder.CloseComponent();
			}));
			builder.CloseComponent();
		}

		builder.CloseElement();
	}
}
