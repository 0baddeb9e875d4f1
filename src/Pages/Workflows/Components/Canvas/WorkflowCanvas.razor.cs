/*
 * Loads and hosts the workflow canvas. On initialization it dispatches a fetch action for the
 * schema id it is given as a parameter. After the first render it imports the component's
 * JavaScript module, and from then on each render asks that module to attach a mouse-wheel
 * listener to the canvas element.
 */
using Blazor.Diagrams;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.Services.WorkflowsUI.Diagram;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Workflows.Components.Canvas;

public partial class WorkflowCanvas : FluxorComponent
{
	[Inject]
	private IFileVersionProvider FileVersionProvider { get; set; }
    
	[Inject]
	private IJSRuntime JsRuntime { get; set; }
    
    [Inject]
    private ILogger<WorkflowCanvas> Logger { get; set; }
    
    [Inject]
    private IWorkflowDiagramService DiagramService { get; set; }

    [Inject]
	private IDispatcher Dispatcher { get; set; }
    
    [Inject]
    private IState<WorkflowSequenceState> State { get; set; }

    [Parameter]
    public long? WorkflowSchemaId { get; set; }
    
    /// <summary>
    /// Id handed to the JavaScript module so it can find the canvas element.
    /// </summary>
    private const string WorkflowCanvasId = "WorkFlowCanvas";
    private IJSObjectReference? _module;
    
    protected override void OnInitialized()
    {
        base.OnInitialized();
        
        // WorkflowSchemaId may be null; it is passed to the fetch action unchanged.
        Dispatcher.Dispatch( new WorkflowCanvasActions.FetchWorkflowByIdAction(WorkflowSchemaId));
    }
    
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		await base.OnAfterRenderAsync(firstRender);

		// The module is imported only on the first render, so _module stays null until that import
		// completes.
		if (firstRender)
            _module = await JsRuntime.InvokeAsync<IJSObjectReference>("import", "./Pages/Workflows/Components/Canvas/WorkflowCanvas.razor.js?v=3.2.2");
        
		// This runs after every render once the module exists, so the listener call repeats on
		// each re-render.
		if (_module is not null)
			await _module.InvokeVoidAsync("CreateMouseWheelListener", WorkflowCanvasId);
	}
}
