/*
 * Represents one activity definition in a list, which the user can drag or turn into a block:
 * dragging hands the definition to the drag-and-drop service, while CreateBlock builds a creation
 * result from it and dispatches it in an add action through Fluxor.
 */
using Fluxor;
using Master.Services.WorkflowsUI.DragAndDrop;
using Master.Store.WorkflowCanvasUseCase;
using static Master.Store.WorkflowCanvasUseCase.Models.ActivityState;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Pages.Workflows.Components.ActivityPicker;

public partial class ActivityBlockListItem : ComponentBase
{
	[Parameter]
	[EditorRequired]
	public required ActivityDefinition ActivityDefinition { get; set; }
	
	/// <summary>
	/// Cascaded from an ancestor; null when none supplies a matching dictionary.
	/// </summary>
	[CascadingParameter]
	public Dictionary<string, string>? IconSourceMap { get; set; }

	[Inject]
	protected IStringLocalizer<Shared.SharedResource> Localizer { get; set; } = null!;
	
	[Inject]
	private IDispatcher Dispatcher { get; set; } = null!;
	
	[Inject]
	private IDragAndDropService<ActivityDefinition> DragAndDropService { get; set; } = null!;

	[Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
	
	private void OnDragStart(DragEventArgs e)
	{
		// Records only the definition; the event arguments go unused.
		this.DragAndDropService.Drag(ActivityDefinition);
	}

	private void CreateBlock()
	{
		ActivityCreationResult result = CreateFromDefinition(ActivityDefinition);
			
		Dispatcher.Dispatch(new WorkflowCanvasActions.AddActivityFromDefinitionAction(result));
	}
}
