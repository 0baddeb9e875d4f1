using Master.Pages.WorkDefinitions.Components;
using static Master.Pages.WorkDefinitions.Components.Parameter;
using Master.Services.Htmx;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Workflows.Contracts.Parameters;
using Master.Services.Extensions;

namespace Master.Pages.WorkDefinitions.Responses;

/// <summary>
/// Razor Component that renders the AccessGroup Select List and updates the other lists.
/// </summary>
public class UpdateAccessGroupsResponse : ComponentBase
{
  /// <summary>
  /// Builds the view model for the response from the lists re-fetched for the new access group and
  /// the form's current values. Each item is marked selected only if its id still appears in the
  /// new data, so a selection that falls outside the group is dropped rather than kept.
  /// </summary>
  public static UpdateAccessGroupsResponseViewModel Compose(AccessGroupChangeData data,
    WorkDefinitionViewModel currentState, List<SelectListItem> accessGroupsList)
  {
    // Agent groups allow several selections, so Selected checks membership in AgentGroupIds; a
    // null id list leaves every item unselected. The text shows the agent count, e.g. "Group A
    // (3)", and AccessGroups joins all owning group ids with commas, e.g. "4,7".
    var agentGroupsSelectList = data.AgentGroups.Select(ag => new AccessGroupSelectListItem
        {
          Value = ag.Id.ToString(), Text = $"{ag.Name} ({ag.AgentCount})",
          AccessGroups = string.Join(",", ag.AccessGroupIds),
          Selected = currentState.AgentGroupIds?.Contains(ag.Id) ?? false,
        })
        .ToList();

    // 3. ProjectsSelectList
    var projectsSelectList = data.Projects.Select(p => new AccessGroupSelectListItem
    {
      Value = p.Id.ToString(),
      Text = p.Name,
      AccessGroups = p.AccessGroupId?.ToString(),
      Selected = p.Id == currentState.ProjectId,
    }).ToList();

    // 4. ProjectVersionsSelectList
    var projectVersionsSelectList = data.ProjectVersions.Select(v => new AccessGroupSelectListItem
    {
      Value = v.Id.ToString(),
      Text = v.Version,
      Selected = v.Id == currentState.UsedProjectVersionId,
    }).ToList();

    // 5. WorkQueueSelectList
    var workQueueSelectList = data.WorkQueues.Select(q => new AccessGroupSelectListItem
      {
        Value = q.Id.ToString(), Text = q.Name, AccessGroups = q.AccessGroupId?.ToString(),
        Selected = q.Id == currentState.WorkQueueId,
      })
      .ToList();

    // 7. RpaParametersSelectList (Static/Shared)
    var rpaParameterSelectList = data.ParameterData.AvailableParameters.ToDropdownValues();

    // 8. ParameterPayloads (The "Hydrated" Parameters)
    var parameterPayloads = currentState.WorkDefinitionParams
        .Select((p, i) =>
        {
          // Parameters keep their order from the current state, and the position i becomes the
          // Index of each payload so the swapped fragments line up with the parameter rows already
          // in the form. Every payload shares the same dropdown list instance.
          var hydratedViewModel = p.ToHydrated(rpaParameterSelectList, data.ParameterData.HydratedValues);
          return new ParameterPayload(hydratedViewModel, i, rpaParameterSelectList);
        })
        .ToList();

    // IsRepeatable and CreateSession are copied unchanged from the current state because the queue
    // fieldset is re-rendered as a whole and would otherwise reset them.
    return new UpdateAccessGroupsResponseViewModel()
    {
      AccessGroupsList = accessGroupsList,
      AgentGroupsSelectList = agentGroupsSelectList,
      ProjectsSelectList = projectsSelectList,
      ProjectVersionsSelectList = projectVersionsSelectList,
      WorkQueueSelectList = workQueueSelectList,
      IsRepeatable = currentState.IsRepeatable,
      CreateSession = currentState.CreateSession,
      ParameterPayloads = parameterPayloads,
    };
  }

  /// <summary>
  /// Gets or sets a value indicating whether this component is repeatable.
  /// </summary>
  [Parameter, EditorRequired]
  public bool IsRepeatable { get; set; }

  /// <summary>
  /// Gets or sets a value indicating whether a session should be created.
  /// </summary>
  [Parameter, EditorRequired]
  public bool CreateSession { get; set; }

  /// <summary>
  /// Injected here but not read in this render.
  /// </summary>
  [Inject]
  private IFileVersionProvider FileVersionProvider { get; set; } = null!;

  /// <summary>
  /// Gets or sets the list of access groups.
  /// </summary>
  [Parameter, EditorRequired]
  public List<SelectListItem> AccessGroupsList { get; set; } = [];

  /// <summary>
  /// Gets or sets the agent groups select list.
  /// </summary>
  [Parameter, EditorRequired]
  public List<AccessGroupSelectListItem> AgentGroupsSelectList { get; set; } = [];

  /// <summary>
  /// Gets or sets the projects select list.
  /// </summary>
  [Parameter, EditorRequired]
  public List<AccessGroupSelectListItem> ProjectsSelectList { get; set; } = [];

  /// <summary>
  /// Gets or sets the project versions select list.
  /// </summary>
  [Parameter, EditorRequired]
  public List<AccessGroupSelectListItem> ProjectVersionsSelectList { get; set; } = [];

  /// <summary>
  /// Gets or sets the work queue select list.
  /// </summary>
  [Parameter, EditorRequired]
  public List<AccessGroupSelectListItem> WorkQueueSelectList { get; set; } = [];

  /// <summary>
  /// Gets or sets the parameter payloads.
  /// </summary>
  [Parameter, EditorRequired]
  public List<ParameterPayload> ParameterPayloads { get; set; } = [];


  /// <summary>
  /// Emits several sibling fragments in one response. The access group fieldset is the main swap
  /// target, and every other fragment passes SwapOob=true so it replaces its own element in the
  /// form out of band.
  /// </summary>
  protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
  {
    // The first fragment carries no SwapOob, so it is the one that replaces the element that made
    // the request.
    __builder.OpenComponent<AccessGroupsConfigurationFieldset>(0);
    __builder.AddComponentParameter(1, "AccessGroupsList", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.List<global::Microsoft.AspNetCore.Mvc.Rendering.SelectListItem>>(
AccessGroupsList));
    __builder.CloseComponent();
    __builder.AddMarkupContent(2, "\n\n");
    // The markup strings between components only add whitespace between fragments; they carry no
    // content.
    __builder.OpenComponent<AgentGroupsConfigurationFieldset>(3);
    __builder.AddComponentParameter(4, "AgentGroupsSelectList", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.List<global::Master.ViewModels.Utils.AccessGroupSelectListItem>>(
AgentGroupsSelectList));
    __builder.AddComponentParameter(5, "SwapOob", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
true));
    __builder.CloseComponent();
    __builder.AddMarkupContent(6, "\n\n");
    __builder.OpenComponent<ProjectConfigurationFieldSet>(7);
    __builder.AddComponentParameter(8, "Projects", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.List<global::Master.ViewModels.Utils.AccessGroupSelectListItem>>(
ProjectsSelectList));
    __builder.AddComponentParameter(9, "ProjectVersions", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.List<global::Master.ViewModels.Utils.AccessGroupSelectListItem>>(
ProjectVersionsSelectList));
    __builder.AddComponentParameter(10, "SwapOob", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
true));
    __builder.CloseComponent();
    __builder.AddMarkupContent(11, "\n\n");
    // The repeatable and create-session flags go into the queue fieldset together with the queue
    // list, so that part of the form renders consistent with the current state.
    __builder.OpenComponent<WorkDefinitionQueueFieldSet>(12);
    __builder.AddComponentParameter(13, "WorkQueueSelectList", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.List<global::Master.ViewModels.Utils.AccessGroupSelectListItem>>(
WorkQueueSelectList));
    __builder.AddComponentParameter(14, "IsRepeatable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
IsRepeatable));
    __builder.AddComponentParameter(15, "CreateSession", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
CreateSession));
    __builder.AddComponentParameter(16, "SwapOob", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
true));
    __builder.CloseComponent();
    // Each parameter is wrapped in a template element so that a row fragment can be parsed outside
    // its table or list context and still be swapped out of band. No parameters means no parameter
    // fragments.
    foreach (var item in ParameterPayloads)
    {
      // The sequence numbers 17 to 24 repeat on each pass, which is the loop form the render tree
      // expects for repeated content.
      __builder.OpenElement(17, "template");
      __builder.OpenComponent<Parameter>(18);
      __builder.AddComponentParameter(19, "RpaParametersSelectList", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.List<global::Master.ViewModels.Utils.AccessGroupSelectListItem>>(
item.RpaParametersSelectList));
      __builder.AddComponentParameter(20, "ParameterViewModel", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Master.ViewModels.WorkDefinitions.WorkDefinitionParamViewModel>(
item.ViewModel));
      __builder.AddComponentParameter(21, "Index", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(
item.Index));
      __builder.AddComponentParameter(22, "SwapOob", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
true));
      __builder.AddComponentParameter(23, "ControllerName", "WorkDefinitions");
      __builder.AddComponentParameter(24, "ParametersFormName", "WorkDefinitionParams");
      __builder.CloseComponent();
      __builder.CloseElement();
    }
  }

  /// <summary>
  /// Represents the view model for updating access groups response.
  /// </summary>
  public record UpdateAccessGroupsResponseViewModel
  {
    /// <summary>
    /// Gets the list of access groups.
    /// </summary>
    public required List<SelectListItem> AccessGroupsList { get; init; }

    /// <summary>
    /// Gets the agent groups select list.
    /// </summary>
    public required List<AccessGroupSelectListItem> AgentGroupsSelectList { get; init; }

    /// <summary>
    /// Gets the projects select list.
    /// </summary>
    public required List<AccessGroupSelectListItem> ProjectsSelectList { get; init; }

    /// <summary>
    /// Gets the project versions select list.
    /// </summary>
    public required List<AccessGroupSelectListItem> ProjectVersionsSelectList { get; init; }

    /// <summary>
    /// Gets the work queue select list.
    /// </summary>
    public required List<AccessGroupSelectListItem> WorkQueueSelectList { get; init; }

    /// <summary>
    /// Gets a value indicating whether this instance is repeatable.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is repeatable; otherwise, <c>false</c>.
    /// </value>
    public required bool IsRepeatable { get; init; }

    /// <summary>
    /// Gets a value indicating whether to create a session.
    /// </summary>
    /// <value>
    ///   <c>true</c> if a session should be created; otherwise, <c>false</c>.
    /// </value>
    public required bool CreateSession { get; init; }

    /// <summary>
    /// Gets the parameter payloads.
    /// </summary>
    public required List<ParameterPayload> ParameterPayloads { get; init; }
  }
}
