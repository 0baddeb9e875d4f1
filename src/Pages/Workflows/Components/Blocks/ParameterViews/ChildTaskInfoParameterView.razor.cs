/*
 * Shows a child-task parameter of a parent activity as a small card with an icon, a remove button,
 * the linked activity's localized type and name, and the value of its WorkId parameter.
 * OnInitialized sets up a Fluxor state selection that resolves the parameter's ChildTaskGuid to a
 * run-work activity in the sequence state, or to an undefined activity otherwise, and rendering
 * reads that selection. Double-clicking the card or clicking the work-id value opens the activity
 * settings modal for the linked activity. The close button dispatches one action that removes the
 * parameter and another that detaches its id from the parent activity.
 */
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.Pages.Workflows.Components.Modal;
using Master.Shared;
using Master.Store.ModalUseCase;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using static Master.HtmlHelpers.FileVersionProviderExtensions;
using EVVIVIO.Master.Workflows.Activities;

namespace Master.Pages.Workflows.Components.Blocks.ParameterViews;

public class ChildTaskInfoParameterView : FluxorComponent
{
    /// <summary>
    /// Tracks pointer hover over the card; its only effect is adding the hovered modifier class to
    /// the controls row.
    /// </summary>
    private bool _isHovered;

    /// <summary>
    /// Set once by the parent component; its Id is what gets removed from the parent activity, and
    /// its ChildTaskGuid picks the linked activity.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public ActivityParameterState.ChildTaskInfo ParameterState { get; init; } = null!;

    /// <summary>
    /// The activity that owns this parameter, supplied by an ancestor as a cascading value; the
    /// remove handler dispatches an updated copy of it.
    /// </summary>
    [CascadingParameter]
    public ActivityState ParentActivity { get; set; } = null!;

    [Inject]
    protected IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

    /// <summary>
    /// Its projection is configured in OnInitialized, before the first render reads Value.
    /// </summary>
    [Inject]
    private IStateSelection<WorkflowSequenceState, ActivityState> AssociatedActivityState { get; set; } = null!;

    [Inject]
    private IState<WorkflowSequenceState> WorkflowSequenceState { get; set; } = null!;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;


    protected override void OnInitialized()
    {
        // The Fluxor base initializes first, and the selection is configured right after it,
        // before any render reads it.
        base.OnInitialized();

        AssociatedActivityState.Select(
            s =>
            {
                // The stored activity is used only when the id exists, the entry is non-null and
                // its UniqueName equals RunWorkActivity's full type name; a missing id, a null
                // entry or an activity of another type all become ActivityState.CreateUndefined().
                return s.ActivitiesContainer.ById.TryGetValue(ParameterState.ChildTaskGuid, out var activityState)
                    ? (activityState?.UniqueName == typeof(RunWorkActivity).FullName
                        ? activityState
                        : ActivityState.CreateUndefined())
                    : ActivityState.CreateUndefined();

            });
    }

    private void OnConfigureChildWorkItemClicked()
    {
        // The modal model is built at click time from the linked activity's id and the current
        // sequence state, not from values captured at render.
        var workActivity = WorkflowModal.ActivityModel.SaturateFromState(AssociatedActivityState.Value.Id, WorkflowSequenceState.Value);
        Dispatcher.Dispatch(new ActivitySettingsModalActions.ShowModalAction(workActivity));
    }

    private void OnRemoveChildTaskClicked()
    {
        // The parameter removal is dispatched first; the parent is then updated separately so that
        // its ParameterIds no longer lists the removed id.
        Dispatcher.Dispatch(new WorkflowCanvasActions.RemoveParameterAction(ParentActivity.Id, ParameterState));
        // The with-expression produces a copy, so the cascaded ParentActivity itself is left as it
        // is and only the dispatched copy carries the shortened id list.
        var updatedParentActivity = ParentActivity with
        {
            ParameterIds = ParentActivity.ParameterIds.Remove(ParameterState.Id),
        };
        Dispatcher.Dispatch(new WorkflowCanvasActions.FullUpdateActivityAction(updatedParentActivity, false));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "activity-node row-gap-1");
        builder.AddAttribute(2, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfigureChildWorkItemClicked));
        // EventCallbacks bound to this component re-render it after the handler runs, so setting
        // the flag is enough to update the controls row's class.
        builder.AddAttribute(3, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isHovered = true; }));
        builder.AddAttribute(4, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isHovered = false; }));
        builder.AddAttribute(5, "b-wwbs6wqzyj");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "activity-icon");
        builder.AddAttribute(8, "b-wwbs6wqzyj");
        builder.OpenElement(9, "img");
        builder.AddAttribute(10, "class", "activity-icon__activity-svg");
        builder.AddAttribute(11, "alt", "Block icon");
        builder.AddAttribute(12, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/Blocks/work_item.svg"));
        builder.AddAttribute(13, "b-wwbs6wqzyj");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n\r\n    ");
        builder.OpenElement(15, "div");
        // The hovered modifier is appended only while the pointer is over the card; otherwise the
        // class list ends with a trailing space.
        builder.AddAttribute(16, "class", "activity-controls d-flex justify-content-end " + (_isHovered ? "activity-controls_hovered" : ""));
        builder.AddAttribute(17, "b-wwbs6wqzyj");
        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "class", "activity-controls__close-btn btn btn-close");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRemoveChildTaskClicked));
        builder.AddAttribute(21, "b-wwbs6wqzyj");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n\r\n    ");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "activity-header");
        builder.AddAttribute(25, "b-wwbs6wqzyj");
        builder.OpenElement(26, "p");
        builder.AddAttribute(27, "class", "activity-header__block-type");
        builder.AddAttribute(28, "b-wwbs6wqzyj");
        builder.AddContent(29, Localizer[AssociatedActivityState.Value.LocalizedTypeKey]);
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n        ");
        builder.OpenElement(31, "p");
        builder.AddAttribute(32, "class", "activity-header__block-name");
        builder.AddAttribute(33, "b-wwbs6wqzyj");
        var isNameNull = string.IsNullOrEmpty(AssociatedActivityState.Value.Name);
        // The default-name test compares against the runtime type name of the state object,
        // ignoring case under the current culture.
        var isNameEqualType = string.Equals(AssociatedActivityState.Value.Name, AssociatedActivityState.Value.GetType().Name, StringComparison.CurrentCultureIgnoreCase);
        // An empty or default name is replaced by the localized type label, so the header can show
        // that label on both lines.
        string renderedName = isNameNull || isNameEqualType
            ? Localizer[AssociatedActivityState.Value.LocalizedTypeKey].Value
            : AssociatedActivityState.Value.Name;
        // Truncation runs after the fallback, so long localized labels are cut too: a 23-character
        // name becomes its first 20 characters plus "...", 23 characters in all.
        renderedName = renderedName.Length > 20 ? renderedName[..20] + "..." : renderedName;
        builder.AddContent(34, renderedName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n\r\n    ");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "activity-body d-flex flex-row flex-wrap align-items-center");
        builder.AddAttribute(38, "b-wwbs6wqzyj");
        builder.OpenElement(39, "p");
        builder.AddAttribute(40, "class", "activity-body__block-parameter");
        builder.AddAttribute(41, "b-wwbs6wqzyj");
        builder.AddContent(42, Localizer["ParameterView_ChildTaskParameterView_WorkId"]);
        builder.AddContent(43, ": ");
        builder.OpenElement(44, "span");
        builder.AddAttribute(45, "class", "activity-body__parameter-value");
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfigureChildWorkItemClicked));
        builder.AddAttribute(47, "b-wwbs6wqzyj");
        // Searches the linked activity's parameters, resolved through the sequence state, for the
        // first one named exactly "WorkId"; ids that resolve to null are skipped.
        var workIdParameter = AssociatedActivityState.Value.ParameterIds
            .Select(pId => WorkflowSequenceState.Value.ParametersContainer.GetByKey(pId))
            .FirstOrDefault(p => p != null && p.Name == "WorkId");
        // Without such a parameter, or when its DisplayValue is null, the localized no-value label
        // is shown instead.
        builder.AddContent(48, workIdParameter?.DisplayValue ?? Localizer["NoParameterValue_Label"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
