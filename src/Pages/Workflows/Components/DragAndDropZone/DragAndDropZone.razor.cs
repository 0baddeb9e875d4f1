/*
 * Places a new workflow activity where a dragged definition is dropped on the canvas. A drop takes
 * the held definition from the drag-and-drop service and reads the canvas transform and origin
 * through a JS module. It turns the pointer into canvas coordinates that center the block on the
 * pointer, then dispatches an add action. The JS module is imported after the first render and
 * disposed with the component, and drops that arrive before it has loaded are ignored.
 */
using System.Globalization;
using Fluxor;
using Master.Services.WorkflowsUI.DragAndDrop;
using Master.Store.WorkflowCanvasUseCase.Models;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.JSInterop;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Pages.Workflows.Components.DragAndDropZone;

public sealed class DragAndDropZone : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Set once by OnAfterRenderAsync; stays null until the import finishes.
    /// </summary>
    private IJSObjectReference? _module;

    [Parameter][EditorRequired] public RenderFragment ChildContent { get; set; } = default!;

    [Inject]private IJSRuntime JsRuntime { get; set; } = default!;
    [Inject]private IDispatcher Dispatcher { get; set; } = default!;
    [Inject]private IDragAndDropService<ActivityDefinition> DragAndDropService { get; set; } = default!;
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = default!;
    
    /// <summary>
    /// Implements the functionality that makes this component disposable.
    /// Disposes the imported JS module reference if it was loaded.
    /// </summary>
    async ValueTask IAsyncDisposable.DisposeAsync()
    {
        if (_module is not null)
        {
            try
            {
                // A JSDisconnectedException means the JS side is already gone, so nothing is left
                // to release and the exception is swallowed.
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Importing only on the first render keeps a single module instance for the
            // component's lifetime.
            _module = await JsRuntime.InvokeAsync<IJSObjectReference>("import", "./Pages/Workflows/Components/DragAndDropZone/DragAndDropZone.razor.js?v=3.2.2");
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "canvasDragZone");
        // Browsers fire drop only on elements whose dragover default is prevented, so without this
        // OnDrop would never run.
        builder.AddAttribute(2, "ondragover", "event.preventDefault();");
        builder.AddAttribute(3, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }

    private async Task OnDrop(DragEventArgs e)
    {
        // Both the canvas offset and the origin come from the module, so without it no position
        // can be computed.
        if (_module is null)
        {
            return;
        }
        // Get definition or return
        // the drag should have had a definition in its payload, but we can just take the item from the dragAndDropService
        var definition = DragAndDropService.Drop();
        if (definition is null)
        {
            return;
        }
        
        // Half of this size is subtracted below, 180 by 48, so the block's center rather than its
        // corner sits under the pointer.
        var blockSize = new Point(360d, 96d);

        // Get translation from current canvas
        var transformString = await _module.InvokeAsync<string>("getCurrentCanvasOffset");
        // An empty transform string yields an empty dictionary, and the position then stays the
        // unscaled pointer offset.
        var canvasParameters = ParseTransformString(transformString);
        
        // Add activity to canvas
        var isTranslationWithinParse = canvasParameters.TryGetValue(TranslateStyle.Translate, out var translation);
        var isScaleWithinParse = canvasParameters.TryGetValue(TranslateStyle.Scale, out var scale);
        // The pointer is taken from the canvas's corner: the offset of the event is from the element
        // under the pointer, which is a block when the drop lands on one.
        var origin = await _module.InvokeAsync<double[]>("getCanvasOrigin");
        var position = new BlockPosition(e.ClientX - origin[0], e.ClientY - origin[1]);
        
        if (isTranslationWithinParse && isScaleWithinParse)
        {
            // With pointer (500,300), origin (100,50), translate(50px, 30px) and scale(2), the
            // result is ((400-50)/2-180, (250-30)/2-48) = (-5, 62).
            position = new BlockPosition((position.CoordinateX - translation!.X) / scale!.X - blockSize.X / 2, (position.CoordinateY - translation.Y) / scale!.X - blockSize.Y / 2);
        }
        
        
        var creationResult = ActivityState.CreateFromDefinition(definition);
        // The record with-expressions keep the created activity and only replace its Position.
        Dispatcher.Dispatch(new AddActivityFromDefinitionAction(creationResult with {Activity = creationResult.Activity with {Position = position}}));
    }

    private enum TranslateStyle
    {
        Translate,
        Scale,
        /// <summary>
        /// Key for any transform function other than translate or scale.
        /// </summary>
        Undefined
    }

    /// <summary>
    /// Makes a list of KeyValuePairs of CSS style transformations.
    /// </summary>
    /// <param name="translateStyle">The CSS string.</param>
    private static Dictionary<TranslateStyle, Point> ParseTransformString(string translateStyle)
    {
        // For "translate(50px, 30px) scale(2)", this gives "translate(50px, 30px" and " scale(2",
        // and splitting on '(' with trimming then gives name and argument pairs.
        var translationPairsStrings = translateStyle
            .Split(')', StringSplitOptions.RemoveEmptyEntries);
        var translationPairs = translationPairsStrings.Select(translateString =>
        {
            return translateString
                .Split('(', StringSplitOptions.TrimEntries);

        }).ToDictionary(keySelector: translateString =>
            {
                switch (translateString[0])
                {
                    case "translate":
                        return TranslateStyle.Translate;
                    case "scale":
                        return TranslateStyle.Scale;
                    default:
                        return TranslateStyle.Undefined;
                }
            },
            elementSelector: parameterString =>
            {
                var point = parameterString[1].Split(',', StringSplitOptions.RemoveEmptyEntries);
                var isXParsed = double.TryParse(point[0].Split("px", StringSplitOptions.RemoveEmptyEntries)[0],
                    NumberStyles.Any, CultureInfo.InvariantCulture, out double x);

                // A single argument such as scale(2) becomes (2, 0), so X carries the factor.
                if (point.Length < 2)
                {
                    return new Point(x, 0);
                }

                // Splitting on "px" strips the unit, and NumberStyles.Any accepts the leading
                // space left by the comma split.
                var isYParsed = double.TryParse(point[1].Split("px", StringSplitOptions.RemoveEmptyEntries)[0],
                    NumberStyles.Any, CultureInfo.InvariantCulture, out double y);
        
                if (isXParsed && isYParsed)
                {
                    return new Point(x, y);
                }

                // When either coordinate fails to parse, both fall back to zero.
                return new Point(0, 0);
            });

        return translationPairs;
    }

    /// <summary>
    /// Represents a 2d coordinate or offset.
    /// </summary>
    private sealed record Point(double X, double Y);
}
