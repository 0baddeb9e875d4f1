/*
 * Renders the workflow canvas toolbar, with undo/redo, zoom in/out, a zoom percentage readout,
 * go-to-start and a help link, and keeps its zoom in step with the canvas through Fluxor actions.
 * Clicks dispatch canvas actions, while subscriptions set up in OnInitialized pull history flags
 * and scroll-driven zoom changes back into the component. The zoom is stored in browser local
 * storage under a key per workflow schema. The stored zoom is read back and dispatched only once
 * the diagram reports that its initialization has finished. Nothing is stored or restored when no
 * schema id cascades in.
 */
using Blazored.LocalStorage;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.HtmlHelpers;
using Master.Shared;
using Master.Store.WorkflowCanvasUseCase;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Workflows.Components.Canvas;

public class WorkflowButtonsBar : FluxorComponent
{

    [Inject]
    private IStringLocalizer<SharedResource> Localizer { get; set; }

    [CascadingParameter]
    public long? WorkflowSchemaId { get; set; }

    #region private fields

    /// <summary>
    /// Null until a zoom is first set, so ZoomValue reads as ZoomDefault before any scroll, click
    /// or restore.
    /// </summary>
    private double? _zoomValue;

    #endregion private fields

    #region Private servicies properties

    [Inject]
    private IDispatcher Dispatcher { get; set; }

    [Inject]
    private ILocalStorageService LocalStorageService { get; set; }

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; }
    #endregion

    #region private properties

    /// <summary>
    /// The setter clamps into [ZoomMin, ZoomMax], so steps past either end stop at the bound: 2.0 +
    /// 0.25 stores 2.0, and 0.1 - 0.25 stores 0.1.
    /// </summary>
    private double ZoomValue
    {
        get => _zoomValue ?? ZoomDefault;
        set => _zoomValue = Math.Max(Math.Min(ZoomMax, value), ZoomMin);
    }

    /// <summary>
    /// For schema id 42 this yields "workflow-schema-zoom-42", so each schema keeps its own zoom.
    /// </summary>
    private string ZoomLocalStorageKey => $"{LocalStorageZoomKeyPrefix}{WorkflowSchemaId}";

    private bool CanUndo { get; set; }

    private bool CanRedo { get; set; }

    #endregion

    #region Event handlers

    private const double ZoomStep = 0.25;
    private const double ZoomDefault = 1.0;
    private const double ZoomMin = 0.1;
    private const double ZoomMax = 2.0;
    /// <summary>
    /// Zoom changes coming from the canvas are only stored, not dispatched again, while zoom
    /// changes from the buttons or from a restore are dispatched as UpdateWorkflowZoomAction.
    /// </summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();

        SubscribeToAction<WorkflowCanvasActions.UpdateWorkflowZoomScrollAction>(p =>
        {
            ZoomValue = p.NewZoom;
            SaveZoomToLocalStorageAsync(ZoomValue);
        });

        SubscribeToAction<WorkflowCanvasActions.WorkflowCanvasStateHistoryUpdateAction>(p =>
        {
            CanUndo = p.CanUndo;
            CanRedo = p.CanRedo;
        });

        // The saved zoom is applied only after this action arrives, and the returned task is not
        // awaited here.
        SubscribeToAction<WorkflowCanvasActions.DiagramInitializationFinishedAction>(p =>
        {
            ApplySavedZoomAsync();
        });
    }

    private void OnUndoClick()
    {
        Dispatcher.Dispatch(new WorkflowCanvasActions.WorkflowCanvasStateUndoAction());
    }

    private void OnRedoClick()
    {
        Dispatcher.Dispatch(new WorkflowCanvasActions.WorkflowCanvasStateRedoAction());
    }

    /// <summary>
    /// Snaps to 100% when the next step would cross it from below: 0.85 gives 1.0 rather than 1.10,
    /// while 1.0 gives 1.25.
    /// </summary>
    private void OnZoomInClick()
    {
        ZoomValue = ZoomValue < 1.0 && (1.0 - ZoomValue) < ZoomStep
            ? 1.0
            : ZoomValue + ZoomStep;
        SetZoom();
    }

    /// <summary>
    /// Mirror of zoom in: 1.1 gives 1.0 rather than 0.85, while 1.0 gives 0.75.
    /// </summary>
    private void OnZoomOutClick()
    {
        ZoomValue = ZoomValue > 1.0 && (ZoomValue - 1.0) < ZoomStep
            ? 1.0
            : ZoomValue - ZoomStep;
        SetZoom();
    }

    private async Task ApplySavedZoomAsync()
    {
        if (!WorkflowSchemaId.HasValue)
            return;

        // A stored value goes through the ZoomValue setter, so it is clamped before it is
        // dispatched.
        var savedZoom = await LoadZoomFromLocalStorageAsync();
        if (savedZoom.HasValue)
        {
            ZoomValue = savedZoom.Value;
            Dispatcher.Dispatch(new WorkflowCanvasActions.UpdateWorkflowZoomAction(ZoomValue));
            // The await above may resume outside the renderer's context, so the re-render is
            // marshalled through InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Shared by both zoom buttons: the canvas is told the new zoom, then the value is stored
    /// without awaiting the write.
    /// </summary>
    private void SetZoom()
    {
        Dispatcher.Dispatch(new WorkflowCanvasActions.UpdateWorkflowZoomAction(ZoomValue));
        SaveZoomToLocalStorageAsync(ZoomValue);
    }

    private void OnGoToStartClick()
    {
        Dispatcher.Dispatch(new WorkflowCanvasActions.UpdateWorkflowGoToStartAction());
    }

    #endregion

    #region private methods

    /// <summary>
    /// With double? as the type argument, a missing key comes back as null rather than 0, which
    /// lets ApplySavedZoomAsync skip restoring.
    /// </summary>
    private async Task<double?> LoadZoomFromLocalStorageAsync()
    {
        // Use nullable type inside generic argument
        var storedZoom = await LocalStorageService.GetItemAsync<double?>(ZoomLocalStorageKey);
        return storedZoom;
    }

    private async Task SaveZoomToLocalStorageAsync(double zoom)
    {
        if (WorkflowSchemaId.HasValue)
            await LocalStorageService.SetItemAsync(ZoomLocalStorageKey, zoom);
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Builds the markup by hand. Each helper wraps its output in a region, so the helpers can
    /// number their own frames from 0 without clashing with the sequence numbers here. Every
    /// element carries ScopeAttribute so the component's scoped styles match it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row justify-content-between");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "col-auto");
        builder.AddAttribute(5, ScopeAttribute);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", ButtonGroupCss);
        builder.AddAttribute(8, ScopeAttribute);
        // The active class is appended only while the canvas history reports that undo (or redo)
        // is possible, which is how the enabled state is shown.
        RenderIconButton(builder, 9, null, OnUndoClick, "Undo",
            DefaultIconCss + " " + (CanUndo ? ActiveIconCss : ""),
            "/Images/Workflows/ButtonsBar/Undo.svg");
        RenderDivider(builder, 10);
        RenderIconButton(builder, 11, null, OnRedoClick, "Redo",
            DefaultIconCss + " " + (CanRedo ? ActiveIconCss : ""),
            "/Images/Workflows/ButtonsBar/Redo.svg");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "col-auto");
        builder.AddAttribute(14, ScopeAttribute);

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", ButtonGroupCss);
        builder.AddAttribute(17, ScopeAttribute);
        RenderIconButton(builder, 18, null, OnZoomInClick, "ZoomIn", SmallIconCss,
            "/Images/Workflows/ButtonsBar/ZoomIn.svg");
        RenderDivider(builder, 19);
        RenderIconButton(builder, 20, null, OnZoomOutClick, "ZoomOut", SmallIconCss,
            "/Images/Workflows/ButtonsBar/ZoomOut.svg");
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", ButtonGroupCss);
        builder.AddAttribute(23, ScopeAttribute);
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "class", "workflow-buttons-bar__btn workflow-buttons-bar__btn-long btn flex-grow-1 d-flex align-items-center justify-content-center gap-2");
        builder.AddAttribute(27, ScopeAttribute);
        // Shows the zoom as a whole percentage, e.g. 1.25 renders "125 %" and 0.1 renders "10 %".
        builder.AddContent(28, $"{ZoomValue * 100:f0} %");
        builder.CloseElement();
        RenderDivider(builder, 29);
        RenderIconButton(builder, 30, "button", OnGoToStartClick, "GoToStart", DefaultIconCss,
            "/Images/Workflows/ButtonsBar/Navigate.svg");
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", ButtonGroupCss);
        builder.AddAttribute(33, ScopeAttribute);
        builder.OpenElement(34, "a");
        builder.AddAttribute(35, "class", "workflow-buttons-bar__btn btn rounded-2 flex-grow-1 d-flex align-items-center justify-content-center gap-2");
        // Opens the knowledge base page in a new browser tab.
        builder.AddAttribute(36, "href", UserHintHelperNew.GetKnowledgeBasePageUrl("processes_v3"));
        builder.AddAttribute(37, "target", "_blank");
        builder.AddAttribute(38, "title", Localizer["Workflows"].Value);
        builder.AddAttribute(39, ScopeAttribute);
        RenderIcon(builder, 40, DefaultIconCss, "/Images/Workflows/ButtonsBar/Help.svg");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// A null type leaves the type attribute off. The click handler is bound with this component as
    /// receiver, so the component re-renders after each click and the zoom readout updates.
    /// </summary>
    private void RenderIconButton(RenderTreeBuilder builder, int sequence, string? type, Action onClick,
        string titleKey, string iconCss, string iconPath)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        if (type != null)
            builder.AddAttribute(1, "type", type);
        builder.AddAttribute(2, "class", ButtonCss);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(4, "title", Localizer[titleKey].Value);
        builder.AddAttribute(5, ScopeAttribute);
        RenderIcon(builder, 6, iconCss, iconPath);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderIcon(RenderTreeBuilder builder, int sequence, string iconCss, string iconPath)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "class", iconCss);
        // The icon path gets a version query appended by the file version provider, so browsers
        // refetch the image when the file changes.
        builder.AddAttribute(2, "src", FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, iconPath));
        builder.AddAttribute(3, ScopeAttribute);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderDivider(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vr");
        builder.AddAttribute(2, ScopeAttribute);
        builder.CloseElement();
        builder.CloseRegion();
    }

    #endregion

    #region private const

    private const string LocalStorageZoomKeyPrefix = "workflow-schema-zoom-";

    private const string ScopeAttribute = "b-yza1ojhtnt";
    private const string ButtonGroupCss = "workflow-buttons-bar btn-group";
    private const string ButtonCss = "workflow-buttons-bar__btn btn flex-grow-1 d-flex align-items-center justify-content-center gap-2";
    private const string DefaultIconCss = "workflow-buttons-bar__icon object-fit-contain";
    private const string SmallIconCss = "workflow-buttons-bar__icon-small object-fit-contain";
    private const string ActiveIconCss = "workflow-buttons-bar__btn-active";

    #endregion
}
