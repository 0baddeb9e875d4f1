/*
 * Shows a child-task parameter of a workflow activity as a small card that describes the run-work
 * activity it points to. On initialization, a Fluxor state selection is set up to resolve the
 * parameter's child task id to that activity, falling back to an undefined placeholder when the id
 * is unknown or the activity is of another kind. Rendering then reads the selected activity for
 * the type label, the display name and its WorkId parameter value. Double-clicking the card or
 * clicking the WorkId value opens the settings modal for the linked activity. The close button
 * dispatches actions that detach the parameter from the parent activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fluxor.Blazor.Web.Components;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Master.Store.WorkflowCanvasUseCase.WorkflowSequenceAction;
using Master.Models.Workflows;
using Master.Pages.Workflows.Components.Modal;
using Master.Shared;

using static Master.Store.ModalUseCase.ActivitySettingsModalActions;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Workflows.Activities;
namespace Master.Pages.Workflows.Components.Blocks.ParameterViews;

public class ChildTaskInfoParameterView : Fluxor.Blazor.Web.Components.FluxorComponent
{
    /// <summary>
    /// Set by mouse enter and cleared by mouse leave. Its value only toggles the hovered class on
    /// the controls row.
    /// </summary>
    private bool _isHovered;
    [Microsoft.AspNetCore.Components.Parameter, Microsoft.AspNetCore.Components.EditorRequired]
    public ActivityParameterState.ChildTaskInfo ParameterState { get; init; }
    [Microsoft.AspNetCore.Components.CascadingParameter]
    public ActivityState ParentActivity { get; set; }
    [Microsoft.AspNetCore.Components.InjectAttribute()]
    private Microsoft.AspNetCore.Mvc.ViewFeatures.IFileVersionProvider FileVersionProvider { get; set; }
    [Microsoft.AspNetCore.Components.Inject]
    protected Microsoft.Extensions.Localization.IStringLocalizer<Master.Shared.SharedResource> Localizer { get; set; }
    [Microsoft.AspNetCore.Components.Inject]
    private Fluxor.IStateSelection<global::Master.Store.WorkflowCanvasUseCase.WorkflowSequenceState, global::Master.Store.WorkflowCanvasUseCase.Models.ActivityState> AssociatedActivityState { get; set; }
    [Microsoft.AspNetCore.Components.Inject]
    private Fluxor.IState<global::Master.Store.WorkflowCanvasUseCase.WorkflowSequenceState> WorkflowSequenceState { get; set; }
    [Microsoft.AspNetCore.Components.Inject]
    private Fluxor.IDispatcher Dispatcher { get; set; }
    protected override void OnInitialized()
    {
        base.OnInitialized();
        // The selector runs against the whole sequence state and returns the activity only when it
        // exists and its unique name equals RunWorkActivity's full type name. A missing id or an
        // activity of another kind yields ActivityState.CreateUndefined(), so Value is never null
        // for the render code. The default equality and change-callback arguments are passed
        // explicitly.
        this.AssociatedActivityState.Select(s =>
        {
            bool result;
            global::Master.Store.WorkflowCanvasUseCase.Models.ActivityState activityState;
            result = s.ActivitiesContainer.ById.TryGetValue(this.ParameterState.ChildTaskGuid, out activityState);
            if (!result)
            {
                return global::Master.Store.WorkflowCanvasUseCase.Models.ActivityState.CreateUndefined();
            }

            // A null activity gives a null unique name, which falls through to the undefined
            // placeholder.
            return (activityState?.UniqueName) switch
            {
                string item when item == typeof(RunWorkActivity).FullName => activityState,
                _ => global::Master.Store.WorkflowCanvasUseCase.Models.ActivityState.CreateUndefined(),
            };
        }, default(System.Func<Master.Store.WorkflowCanvasUseCase.Models.ActivityState, Master.Store.WorkflowCanvasUseCase.Models.ActivityState, bool>), default(System.Action<Master.Store.WorkflowCanvasUseCase.Models.ActivityState>));
    }
    private void OnConfigureChildWorkItemClicked()
    {
        // The modal model is built from the selected activity's id and the current sequence state,
        // so it reflects the state at click time.
        var workItemActivityModel = WorkflowModal.ActivityModel.SaturateFromState(AssociatedActivityState.Value.Id, this.WorkflowSequenceState.Value);
        Dispatcher.Dispatch(new ShowModalAction(workItemActivityModel));
    }
    private void OnRemoveChildTaskClicked()
    {
        // The parameter is removed first. A full update of the parent follows, with the
        // parameter's id taken out of its ParameterIds list, so the parent no longer refers to the
        // removed parameter.
        this.Dispatcher.Dispatch(new RemoveParameterAction(activityId: ParentActivity.Id, parameterState: ParameterState));
        // The with expression leaves the cascaded ParentActivity untouched and builds the updated
        // state from its values at click time.
        var updatedActivityState = ParentActivity with
        {
            ParameterIds = ParentActivity.ParameterIds.Remove(ParameterState.Id),
        };
        // skipDatabaseCall is false, so this update is not marked to skip persistence.
        Dispatcher.Dispatch(new FullUpdateActivityAction(updatedActivityState, skipDatabaseCall: false));
    }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "activity-node row-gap-1");
        // A double-click anywhere on the card opens the same modal as clicking the WorkId value
        // below.
        __builder.AddAttribute(2, "ondblclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnConfigureChildWorkItemClicked));
        __builder.AddAttribute(3, "onmouseenter", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => 
                { 
                    _isHovered = true; 
                    
                }));
        __builder.AddAttribute(4, "onmouseleave", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => 
                { 
                    _isHovered = false; 
                    
                }));
        __builder.AddAttribute(5, "b-xl78qbhcmr");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "activity-icon");
        __builder.AddAttribute(8, "b-xl78qbhcmr");
        __builder.OpenElement(9, "img");
        __builder.AddAttribute(10, "class", "activity-icon__activity-svg");
        __builder.AddAttribute(11, "alt", "Block icon");
        __builder.AddAttribute(12, "src", (FileVersionProvider.AddAutoVersion("/Images/Workflows/Blocks/work_item.svg")));
        __builder.AddAttribute(13, "b-xl78qbhcmr");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\n\n    ");
        __builder.OpenElement(15, "div");
        // The hovered class is added only while the pointer is over the card. Without it the class
        // attribute ends with a trailing space.
        __builder.AddAttribute(16, "class", "activity-controls d-flex justify-content-end " + (_isHovered ? "activity-controls_hovered" : ""));
        __builder.AddAttribute(17, "b-xl78qbhcmr");
        __builder.OpenElement(18, "button");
        __builder.AddAttribute(19, "class", "activity-controls__close-btn btn btn-close");
        __builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnRemoveChildTaskClicked));
        __builder.AddAttribute(21, "b-xl78qbhcmr");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(22, "\n\n    ");
        __builder.OpenElement(23, "div");
        __builder.AddAttribute(24, "class", "activity-header");
        __builder.AddAttribute(25, "b-xl78qbhcmr");
        __builder.OpenElement(26, "p");
        __builder.AddAttribute(27, "class", "activity-header__block-type");
        __builder.AddAttribute(28, "b-xl78qbhcmr");
        __builder.AddContent(29, ((object)Localizer[AssociatedActivityState.Value.LocalizedTypeKey]));
        __builder.CloseElement();
        __builder.AddMarkupContent(30, "\n        ");
        __builder.OpenElement(31, "p");
        __builder.AddAttribute(32, "class", "activity-header__block-name");
        __builder.AddAttribute(33, "b-xl78qbhcmr");
        var isNameEmpty = string.IsNullOrEmpty(AssociatedActivityState.Value.Name);
        // A name equal to the runtime type name of the state object (case-insensitive, current
        // culture) counts as a default name and is replaced by the localized type label.
        var isTypeName = string.Equals(a: AssociatedActivityState.Value.Name, b: AssociatedActivityState.Value.GetType().Name, comparisonType: StringComparison.CurrentCultureIgnoreCase);
        var value = isNameEmpty || isTypeName == true ? Localizer[AssociatedActivityState.Value.LocalizedTypeKey] : AssociatedActivityState.Value.Name;
                    // Truncation applies to whichever text was chosen, including the localized
                    // label. A 25-character value shows its first 20 characters followed by "...",
                    // and a value of exactly 20 characters is shown whole.
                    value = value.Length > 20
                        ? value[..20] + "..."
                        : value;
        __builder.AddContent(34, value);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(35, "\n\n    ");
        __builder.OpenElement(36, "div");
        __builder.AddAttribute(37, "class", "activity-body d-flex flex-row flex-wrap align-items-center");
        __builder.AddAttribute(38, "b-xl78qbhcmr");
        __builder.OpenElement(39, "p");
        __builder.AddAttribute(40, "class", "activity-body__block-parameter");
        __builder.AddAttribute(41, "b-xl78qbhcmr");
        __builder.AddContent(42, ((object)Localizer["ParameterView_ChildTaskParameterView_WorkId"]));
        __builder.AddContent(43, ": ");
        __builder.OpenElement(44, "span");
        __builder.AddAttribute(45, "class", "activity-body__parameter-value");
        __builder.AddAttribute(46, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnConfigureChildWorkItemClicked));
        __builder.AddAttribute(47, "b-xl78qbhcmr");
        // Parameters are resolved through the sequence state's container. Unresolved ids are
        // skipped, and the first one named exactly "WorkId" (case-sensitive) is used.
        var workIdParameter = (from p in AssociatedActivityState.Value.ParameterIds
                            select WorkflowSequenceState.Value.ParametersContainer.GetByKey(p)).FirstOrDefault((ActivityParameterState p) => p != null && p.Name == "WorkId");
        // When no WorkId parameter exists or its display value is null, the localized no-value
        // label is shown instead.
        __builder.AddContent(48, workIdParameter?.DisplayValue ?? (string)Localizer["NoParameterValue_Label"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
