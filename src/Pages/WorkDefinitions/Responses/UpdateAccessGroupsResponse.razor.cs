/*
 * Builds and renders the htmx response sent after the access group selection changes. Compose
 * turns AccessGroupChangeData and the current work definition state into a view model of dropdown
 * lists with their current selections, plus the parameter rows. BuildRenderTree renders the access
 * group fieldset as the main content, which replaces the fieldset that fired the request. It
 * renders the agent group, project and work queue fieldsets and each parameter row with SwapOob
 * set, so they update their own parts of the page. The view model's properties correspond one to
 * one with this component's parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Pages.WorkDefinitions.Components;
using static Master.Pages.WorkDefinitions.Components.Parameter;
using Master.Services.Extensions;
using Master.Services.Htmx;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;

namespace Master.Pages.WorkDefinitions.Responses;

public class UpdateAccessGroupsResponse : ComponentBase
{
    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = default!;

    [Parameter, EditorRequired]
    public bool IsRepeatable { get; set; }

    [Parameter, EditorRequired]
    public bool CreateSession { get; set; }

    [Parameter, EditorRequired]
    public List<SelectListItem> AccessGroupsList { get; set; } = [];

    [Parameter, EditorRequired]
    public List<AccessGroupSelectListItem> AgentGroupsSelectList { get; set; } = [];

    [Parameter, EditorRequired]
    public List<AccessGroupSelectListItem> ProjectsSelectList { get; set; } = [];

    [Parameter, EditorRequired]
    public List<AccessGroupSelectListItem> ProjectVersionsSelectList { get; set; } = [];

    [Parameter, EditorRequired]
    public List<AccessGroupSelectListItem> WorkQueueSelectList { get; set; } = [];

    [Parameter, EditorRequired]
    public List<ParameterPayload> ParameterPayloads { get; set; } = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // SwapOob is left unset here because this fieldset is the request's direct target and is
        // swapped through its own hx-swap outerHTML.
        builder.OpenComponent<AccessGroupsConfigurationFieldset>(0);
        builder.AddComponentParameter(1, "AccessGroupsList", AccessGroupsList);
        builder.CloseComponent();
        // Blank lines between the fieldsets only separate the markup and carry no meaning for the
        // swaps.
        builder.AddMarkupContent(2, "\r\n\r\n");

        builder.OpenComponent<AgentGroupsConfigurationFieldset>(3);
        builder.AddComponentParameter(4, "AgentGroupsSelectList", AgentGroupsSelectList);
        // SwapOob is true for every section after the first, because none of them is the element
        // that made the request.
        builder.AddComponentParameter(5, "SwapOob", true);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenComponent<ProjectConfigurationFieldSet>(7);
        builder.AddComponentParameter(8, "Projects", ProjectsSelectList);
        builder.AddComponentParameter(9, "ProjectVersions", ProjectVersionsSelectList);
        builder.AddComponentParameter(10, "SwapOob", true);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n\r\n");

        builder.OpenComponent<WorkDefinitionQueueFieldSet>(12);
        builder.AddComponentParameter(13, "WorkQueueSelectList", WorkQueueSelectList);
        // The queue fieldset also receives the two flags, which Compose copies unchanged from the
        // current state.
        builder.AddComponentParameter(14, "IsRepeatable", IsRepeatable);
        builder.AddComponentParameter(15, "CreateSession", CreateSession);
        builder.AddComponentParameter(16, "SwapOob", true);
        builder.CloseComponent();

        foreach (var payload in ParameterPayloads)
        {
            // Each row is wrapped in a template element so that its markup still parses when it is
            // an element valid only inside a table or list. Sequence numbers 17 to 24 stay literal
            // constants across iterations, as Blazor diffing expects, rather than following the
            // loop index.
            builder.OpenElement(17, "template");
            // Each Parameter component gets the row's position as Index and the names of the
            // controller and form it belongs to, so its rendered markup matches the parameter row
            // already on the page.
            builder.OpenComponent<Parameter>(18);
            builder.AddComponentParameter(19, "RpaParametersSelectList", payload.RpaParametersSelectList);
            builder.AddComponentParameter(20, "ParameterViewModel", payload.ViewModel);
            builder.AddComponentParameter(21, "Index", payload.Index);
            builder.AddComponentParameter(22, "SwapOob", true);
            builder.AddComponentParameter(23, "ControllerName", "WorkDefinitions");
            builder.AddComponentParameter(24, "ParametersFormName", "WorkDefinitionParams");
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Composes the response view model from the htmx access group change data.
    /// </summary>
    /// <param name="data">AccessGroupChangeData with agent groups, projects, projectVersions, workQueues, and parameter data</param>
    /// <param name="currentState">The current work definition state</param>
    /// <param name="accessGroupsList">The access groups dropdown list</param>
    /// <returns>UpdateAccessGroupsResponseViewModel with all composed data</returns>
    public static UpdateAccessGroupsResponseViewModel Compose(
        AccessGroupChangeData data,
        WorkDefinitionViewModel currentState,
        List<SelectListItem> accessGroupsList)
    {
        // For an agent group named Bots with AgentCount 3 and AccessGroupIds 1 and 4, this builds
        // Text "Bots (3)" and AccessGroups "1,4". Selected is true only when the current
        // AgentGroupIds contain the id, and false when that list is null.
        var agentGroupsSelectList = data.AgentGroups
            .Select(ag => new AccessGroupSelectListItem
            {
                Value = ag.Id.ToString(),
                Text = $"{ag.Name} ({ag.AgentCount})",
                AccessGroups = string.Join(",", ag.AccessGroupIds),
                Selected = currentState.AgentGroupIds?.Contains(ag.Id) ?? false
            })
            .ToList();

        // A project without an access group gets a null AccessGroups value. Exactly the project
        // whose id equals the current ProjectId is marked selected.
        var projectsSelectList = data.Projects
            .Select(p => new AccessGroupSelectListItem
            {
                Value = p.Id.ToString(),
                Text = p.Name,
                AccessGroups = p.AccessGroupId?.ToString(),
                Selected = p.Id == currentState.ProjectId
            })
            .ToList();

        // Version items carry no AccessGroups value. The current version id is cast to long? so it
        // can be compared with each version id.
        var projectVersionsSelectList = data.ProjectVersions
            .Select(v => new AccessGroupSelectListItem
            {
                Value = v.Id.ToString(),
                Text = v.Version,
                Selected = v.Id == (long?)currentState.UsedProjectVersionId
            })
            .ToList();

        // Queues follow the same pattern as projects, with the current WorkQueueId deciding which
        // entry is selected.
        var workQueueSelectList = data.WorkQueues
            .Select(q => new AccessGroupSelectListItem
            {
                Value = q.Id.ToString(),
                Text = q.Name,
                AccessGroups = q.AccessGroupId?.ToString(),
                Selected = q.Id == (long?)currentState.WorkQueueId
            })
            .ToList();

        // Build parameter payloads
        var rpaParameterSelectList = data.ParameterData.AvailableParameters.ToDropdownValues();
        // Rows keep the order of WorkDefinitionParams, and the position i becomes each row's
        // Index. A single dropdown list instance is shared by every payload.
        var parameterPayloads = currentState.WorkDefinitionParams
            .Select((p, i) =>
            {
                // Each stored parameter is hydrated against the newly loaded available parameters
                // and HydratedValues from the change data, so its options reflect the new access
                // group.
                var hydratedParam = p.ToHydrated(rpaParameterSelectList, data.ParameterData.HydratedValues);
                return new ParameterPayload(hydratedParam, i, rpaParameterSelectList);
            })
            .ToList();

        // Only the lists are rebuilt from the change data. IsRepeatable and CreateSession pass
        // through from the current state unchanged.
        return new UpdateAccessGroupsResponseViewModel
        {
            AccessGroupsList = accessGroupsList,
            AgentGroupsSelectList = agentGroupsSelectList,
            ProjectsSelectList = projectsSelectList,
            ProjectVersionsSelectList = projectVersionsSelectList,
            WorkQueueSelectList = workQueueSelectList,
            IsRepeatable = currentState.IsRepeatable,
            CreateSession = currentState.CreateSession,
            ParameterPayloads = parameterPayloads
        };
    }

    /// <summary>
    /// Every property is required, so Compose must set all eight when it creates an instance.
    /// </summary>
    public record UpdateAccessGroupsResponseViewModel
    {
        public required List<SelectListItem> AccessGroupsList { get; init; }
        public required List<AccessGroupSelectListItem> AgentGroupsSelectList { get; init; }
        public required List<AccessGroupSelectListItem> ProjectsSelectList { get; init; }
        public required List<AccessGroupSelectListItem> ProjectVersionsSelectList { get; init; }
        public required List<AccessGroupSelectListItem> WorkQueueSelectList { get; init; }
        public required bool IsRepeatable { get; init; }
        public required bool CreateSession { get; init; }
        public required List<ParameterPayload> ParameterPayloads { get; init; }
    }
}
