/*
 * Renders the canvas toolbar: undo and redo, zoom in and out, a zoom percentage readout,
 * go-to-start and a help link, with clicks turned into Fluxor actions for the canvas store. Zoom
 * lives in one clamped field fed three ways: button clicks, scroll-zoom actions coming from the
 * canvas, and a per-schema value read from browser local storage once the diagram reports that its
 * initialization has finished. Clicks dispatch the new zoom and persist it. Scroll updates persist
 * without dispatching, and restored values dispatch without persisting. Undo and redo availability
 * arrives through a history action and only changes icon styling.
 */
using Blazored.LocalStorage;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.HtmlHelpers;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Workflows.Components.Canvas;

public class WorkflowButtonsBar : FluxorComponent
{
    #region Constants
    /// <summary>
    /// Clicks move the zoom in quarter steps, except that a step crossing 1.0 from less than a
    /// quarter away lands exactly on 1.0.
    /// </summary>
    private const double ZoomStep = 0.25;
    private const double ZoomDefault = 1.00;

    /// <summary>
    /// The ZoomValue setter enforces these bounds, so every assignment ends up between 0.1 and 2,
    /// including values read back from storage.
    /// </summary>
    private const double ZoomMin = 0.1;
    private const double ZoomMax = 2;

    /// <summary>
    /// The schema id is appended so each workflow schema keeps its own zoom; for example, id 42
    /// gives the key workflow-schema-zoom-42.
    /// </summary>
    private const string LocalStorageZoomKeyPrefix = "workflow-schema-zoom-";

    private const string ButtonCss = "workflow-buttons-bar__btn btn flex-grow-1 d-flex align-items-center justify-content-center gap-2";
    #endregion

    #region Injected properties
    [Inject]
    IStringLocalizer<Shared.SharedResource> Localizer { get; set; }

    [Inject]
    IDispatcher Dispatcher { get; set; }

    [Inject]
    private ILocalStorageService LocalStorageService { get; set; }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; }
    #endregion

    #region Cascading parameters
    /// <summary>
    /// While this is null, zoom is neither restored from local storage nor written to it.
    /// </summary>
    [CascadingParameter]
    public long? WorkflowSchemaId { get; set; }
    #endregion

    #region Private properties
    /// <summary>
    /// Stays null until the first assignment, which lets the getter report the 1.0 default.
    /// </summary>
    private double? _zoomValue;

    /// <summary>
    /// Clamps on write: assigning 2.25 stores 2, and assigning 0.0 stores 0.1.
    /// </summary>
    private double ZoomValue
    {
        get => _zoomValue ?? ZoomDefault;
        set => _zoomValue = Math.Max(Math.Min(ZoomMax, value), ZoomMin);
    }

    private string ZoomLocalStorageKey => $"{LocalStorageZoomKeyPrefix}{WorkflowSchemaId}";

    /// <summary>
    /// Set only from history updates. They switch the active icon class but do not disable the
    /// buttons, so clicks always dispatch.
    /// </summary>
    private bool CanUndo { get; set; }
    private bool CanRedo { get; set; }
    #endregion

    #region Lifecycle methods
    protected override void OnInitialized()
    {
        base.OnInitialized();

        // A scroll zoom on the canvas is recorded and persisted here, but no
        // UpdateWorkflowZoomAction is dispatched for it.
        SubscribeToAction<WorkflowCanvasActions.UpdateWorkflowZoomScrollAction>((p) =>
        {
            ZoomValue = p.NewZoom;
            _ = SaveZoomToLocalStorageAsync(ZoomValue);
        });
        SubscribeToAction<WorkflowCanvasActions.WorkflowCanvasStateHistoryUpdateAction>((p) =>
        {
            CanUndo = p.CanUndo;
            CanRedo = p.CanRedo;
        });
        // The saved zoom is dispatched only after the diagram reports that initialization has
        // finished; the restore task is not awaited.
        SubscribeToAction<WorkflowCanvasActions.DiagramInitializationFinishedAction>((p) =>
        {
            _ = ApplySavedZoomAsync();
        });
    }
    #endregion

    #region Event handlers
    private void OnUndoClick()
    {
        Dispatcher.Dispatch(new WorkflowCanvasActions.WorkflowCanvasStateUndoAction());
    }

    private void OnRedoClick()
    {
        Dispatcher.Dispatch(new WorkflowCanvasActions.WorkflowCanvasStateRedoAction());
    }

    private void OnZoomInClick()
    {
        // Below 1.0 and less than one step away, the zoom snaps to 1.0; otherwise 0.25 is added.
        // For example, 0.85 becomes 1.0 rather than 1.10, and 2.0 stays at 2 through the clamp.
        ZoomValue = (ZoomValue < 1 && (1 - ZoomValue) < ZoomStep) ? 1 : ZoomValue + ZoomStep;
        SetZoom();
    }

    private void OnZoomOutClick()
    {
        // Above 1.0 and less than one step away, the zoom snaps to 1.0; otherwise 0.25 is
        // subtracted. For example, 1.1 becomes 1.0, and 0.25 would drop to 0 but is clamped to
        // 0.1.
        ZoomValue = (ZoomValue > 1 && (ZoomValue - 1) < ZoomStep) ? 1 : ZoomValue - ZoomStep;
        SetZoom();
    }

    private async Task ApplySavedZoomAsync()
    {
        // Without an id the key would be the bare prefix shared by every schema, so nothing is
        // restored.
        if (WorkflowSchemaId is null)
        {
            return;
        }

        double? savedZoom = await LoadZoomFromLocalStorageAsync();

        // When nothing is stored for this key, the current zoom is left as it is and nothing is
        // dispatched.
        if (savedZoom.HasValue)
        {
            // The setter clamps the stored number, so a stored 3 is applied and dispatched as 2;
            // the clamped value is not written back.
            ZoomValue = savedZoom.Value;
            Dispatcher.Dispatch(new WorkflowCanvasActions.UpdateWorkflowZoomAction(ZoomValue));
            // InvokeAsync runs the re-render on the renderer's context, because this continuation
            // resumes after an await that started from an action callback.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Shared by both zoom buttons: the store is told first, and then the same clamped value is
    /// saved in the background.
    /// </summary>
    private void SetZoom()
    {
        Dispatcher.Dispatch(new WorkflowCanvasActions.UpdateWorkflowZoomAction(ZoomValue));
        _ = SaveZoomToLocalStorageAsync(ZoomValue);
    }

    private void OnGoToStartClick()
    {
        Dispatcher.Dispatch(new WorkflowCanvasActions.UpdateWorkflowGoToStartAction());
    }
    #endregion

    #region Methods
    private async Task<double?> LoadZoomFromLocalStorageAsync()
    {
        // A missing entry comes back as null, because the value is read as a nullable double.
        var result = await LocalStorageService
            .GetItemAsync<double?>(ZoomLocalStorageKey);

        return result;
    }

    private async Task SaveZoomToLocalStorageAsync(double zoom)
    {
        // This matches the null guard in ApplySavedZoomAsync.
        if (WorkflowSchemaId is not null)
        {
            await LocalStorageService.SetItemAsync(ZoomLocalStorageKey, zoom);
        }
    }
    #endregion

    #region Rendering
    /// <summary>
    /// Blazor's diffing relies on sequence numbers that are fixed per source position and skip some
    /// values, so edits should add new numbers rather than renumber.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row justify-content-between");

        // Undo / redo group
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "col-auto");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "workflow-buttons-bar btn-group");

        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", ButtonCss);
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUndoClick));
        builder.AddAttribute(12, "title", Localizer["Undo"].Value);
        builder.OpenElement(14, "img");
        // Adds the active modifier only when undo is available; otherwise the class string ends
        // with a trailing space.
        builder.AddAttribute(15, "class", "workflow-buttons-bar__icon object-fit-contain " + (CanUndo ? "workflow-buttons-bar__btn-active" : ""));
        // AddAutoVersion appends a content-based version query string to the static file path, so
        // browsers fetch the icon again when it changes.
        builder.AddAttribute(16, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/ButtonsBar/Undo.svg"));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(18, " <div class=\"vr\"></div> ");

        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", ButtonCss);
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRedoClick));
        builder.AddAttribute(22, "title", Localizer["Redo"].Value);
        builder.OpenElement(24, "img");
        builder.AddAttribute(25, "class", "workflow-buttons-bar__icon object-fit-contain " + (CanRedo ? "workflow-buttons-bar__btn-active" : ""));
        builder.AddAttribute(26, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/ButtonsBar/Redo.svg"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(28, " ");

        // Zoom, navigation and help groups
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "col-auto");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "workflow-buttons-bar btn-group");

        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "class", ButtonCss);
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnZoomInClick));
        builder.AddAttribute(38, "title", Localizer["ZoomIn"].Value);
        builder.OpenElement(40, "img");
        builder.AddAttribute(41, "class", "workflow-buttons-bar__icon-small object-fit-contain");
        builder.AddAttribute(42, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/ButtonsBar/ZoomIn.svg"));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(44, " <div class=\"vr\"></div> ");

        builder.OpenElement(45, "button");
        builder.AddAttribute(46, "class", ButtonCss);
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnZoomOutClick));
        builder.AddAttribute(48, "title", Localizer["ZoomOut"].Value);
        builder.OpenElement(50, "img");
        builder.AddAttribute(51, "class", "workflow-buttons-bar__icon-small object-fit-contain");
        builder.AddAttribute(52, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/ButtonsBar/ZoomOut.svg"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(54, " ");

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "workflow-buttons-bar btn-group");

        builder.OpenElement(58, "button");
        builder.AddAttribute(59, "type", "button");
        builder.AddAttribute(60, "class", "workflow-buttons-bar__btn workflow-buttons-bar__btn-long btn flex-grow-1 d-flex align-items-center justify-content-center gap-2");
        // A display-only button with no click handler that shows the zoom as a whole percentage;
        // for example, 0.35 renders as 35 %.
        builder.AddContent(62, $"{ZoomValue * 100:f0} %");
        builder.CloseElement();

        builder.AddMarkupContent(63, " <div class=\"vr\"></div> ");

        builder.OpenElement(64, "button");
        builder.AddAttribute(65, "type", "button");
        builder.AddAttribute(66, "class", ButtonCss);
        builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoToStartClick));
        builder.AddAttribute(68, "title", Localizer["GoToStart"].Value);
        builder.OpenElement(70, "img");
        builder.AddAttribute(71, "class", "workflow-buttons-bar__icon object-fit-contain");
        builder.AddAttribute(72, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/ButtonsBar/Navigate.svg"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(74, " ");

        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "workflow-buttons-bar btn-group");

        builder.OpenElement(78, "a");
        builder.AddAttribute(79, "class", "workflow-buttons-bar__btn btn rounded-2 flex-grow-1 d-flex align-items-center justify-content-center gap-2");
        builder.AddAttribute(80, "href", UserHintHelperNew.GetKnowledgeBasePageUrl("processes_v3"));
        builder.AddAttribute(81, "target", "_blank");
        builder.AddAttribute(82, "title", Localizer["Workflows"].Value);
        builder.OpenElement(84, "img");
        builder.AddAttribute(85, "class", "workflow-buttons-bar__icon object-fit-contain");
        builder.AddAttribute(86, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/ButtonsBar/Help.svg"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }
    #endregion
}
