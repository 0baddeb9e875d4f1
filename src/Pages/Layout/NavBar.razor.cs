/*
 * Builds the application's side navigation bar: it reads the signed-in user, turns role
 * permissions into per-section rights, and builds a menu tree filtered by those rights and by
 * feature flags. OnInitializedAsync only captures the user and current page path and leaves the
 * menu empty, so the first render shows no menu items. The first OnAfterRenderAsync fills Rights
 * and NavMenuItems, restores the collapsed flag and per-user settings from IAppState, then runs
 * LoadNavMenuItems to mark active and expanded items. LoadNavMenuItems runs again whenever
 * IAppState raises a settings change. BuildRenderTree emits the markup by hand from NavMenuItems
 * and NavBarCollapsed.
 */
using Master.Extensions;
using Master.HtmlHelpers;
using Master.Models.Admin;
using Master.Models.Layout;
using Master.Pages.Common.GlobalFilter;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using AuthenticationState = Microsoft.AspNetCore.Components.Authorization.AuthenticationState;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Infrastructure;
using EVVIVIO.Master.Infrastructure.UserAuth;
using EVVIVIO.Master.IDP.Core.Models.Configuration;
using Microsoft.FeatureManagement;
using System.Net;
using System.Security.Claims;

namespace Master.Pages.Layout;

public class NavBar : OwningComponentBase<IMasterUser>
{
    /// <summary>
    /// Empty until the first render fills it. GetMenuItemsAsync reads it with the indexer, which
    /// throws KeyNotFoundException for a missing key, so the returned dictionary must hold every
    /// section that method reads.
    /// </summary>
    private Dictionary<NavbarSections, bool> Rights = new();
    /// <summary>
    /// Drives the "collapsed" CSS class and the Collapsed/NavBarCollapsed parameters passed to
    /// child components; IAppState keeps it between sessions.
    /// </summary>
    private bool NavBarCollapsed { get; set; }
    /// <summary>
    /// Base-relative path with a leading slash, captured once at initialization and compared by
    /// exact string equality with each item's Url.
    /// </summary>
    private string? _pagePath;
    private string? _userId;
    private ClaimsPrincipal? User { get; set; }
    /// <summary>
    /// Starts as an empty list, so LoadNavMenuItems loops over nothing for users who are not
    /// application-authenticated.
    /// </summary>
    private List<MenuItem> NavMenuItems { get; set; }

    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] private IMasterUser MasterUser { get; set; } = null!;
    [Inject] private IFeatureManager FeatureManager { get; set; } = null!;
    [Inject] private IdpConfiguration IdpConfiguration { get; set; } = null!;
    [Inject] private IAppState AppState { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; }
    [Inject] private IConfiguration Configuration { get; set; } = null!;
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; }
    [Inject] private IUserGroupsService UserGroupsService { get; set; } = null!;

    /// <summary>
    /// The EventCallback is created with this component as receiver, so Blazor re-renders after the
    /// handler and the new flag reaches the CSS classes; the flag is flipped before it is saved so
    /// the stored value matches the new state.
    /// </summary>
    private async Task ToggleNavMenuAsync()
    {
        NavBarCollapsed = !NavBarCollapsed;
        await AppState.SetNavBarCollapsedStateAsync(NavBarCollapsed);
    }

    /// <summary>
    /// Supplied by an ancestor cascading value; awaiting it while it is still null throws.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        var state = await AuthenticationStateTask;
        User = state.User;
        NavMenuItems = new List<MenuItem>();
        _pagePath = $"/{NavigationManager.ToBaseRelativePath(NavigationManager.Uri)}";
    }

    /// <summary>
    /// The per-user work runs only once, after the first render, so the menu shows up one render
    /// later than the empty bar.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // This is the standard name-identifier claim type, the same value as
            // ClaimTypes.NameIdentifier; the result is null when the user or the claim is absent.
            _userId = User?.FindFirst(
                    "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
                ?.Value;
            if (User.IsApplicationAuthenticated())
            {
                // Service is the IMasterUser that OwningComponentBase resolves from the
                // component's own DI scope, not the injected MasterUser property.
                var role = await Service.GetRolePermissionsAsync();
                Rights = User.GetNavBarSectionRights(role);
                // The menu has to be built before LoadNavMenuItems runs below, because that method
                // only marks items that are already in the list.
                NavMenuItems = await GetMenuItemsAsync();
            }

            // Guid.Parse throws FormatException if the claim value is not a GUID; without a user
            // id, IAppState is initialized with null.
            await AppState.Initialize(_userId != null ? Guid.Parse(_userId) : null);
            NavBarCollapsed = await AppState.GetNavBarCollapsedStateAsync();
            // From now on, every settings change recomputes active and expanded items without
            // rebuilding the menu or rereading rights.
            AppState.OnNavBarSettingsChange += async () => await LoadNavMenuItems();
            LoadNavMenuItems();
        }
        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// For each top-level item, sets IsActive on the item and its children by comparing their Url
    /// with _pagePath, then collapses the item only if it has no active part and no configured
    /// expansion. Example: on "/WorkItems", Tasks_history is active, so its Tasks parent stays
    /// open.
    /// </summary>
    private async Task LoadNavMenuItems()
    {
        var settings = await AppState.GetNavBarSettings();
        var expandedUrls = GetExpandedUrls(settings);

        foreach (var listItem in NavMenuItems)
        {
            listItem.IsActive = _pagePath == listItem.Url;
            foreach (var subListItem in listItem.SubMenuItems) subListItem.IsActive = _pagePath == subListItem.Url;
            // An expansion token opens an item when its Url contains the token, ignoring case.
            // Example: ShowTaskSubmenu adds "workdefinitions", which "/WorkDefinitions" contains,
            // so Tasks stays open on any page.
            listItem.ItemCollapsed = !listItem.IsActive
                                     && listItem.SubMenuItems.All(p => !p.IsActive)
                                     && !expandedUrls.Exists(p =>
                                         listItem.Url.Contains(p, StringComparison.OrdinalIgnoreCase)
                                     );
        }

        // Needed because this method runs from OnAfterRenderAsync and from the IAppState event,
        // and neither triggers a render by itself.
        StateHasChanged();
    }

    /// <summary>
    /// Maps each submenu flag to a lowercase fragment of its parent item's Url. Null settings give
    /// an empty list, so only active items stay open.
    /// </summary>
    private static List<string> GetExpandedUrls(UserNavBarSettings settings)
    {
        var expandedUrls = new List<string>();
        if (settings == null)
        {
            return expandedUrls;
        }

        if (settings.ShowAgentSubmenu)
        {
            expandedUrls.Add("agentfacades");
        }

        if (settings.ShowTaskSubmenu)
        {
            expandedUrls.Add("workdefinitions");
        }

        if (settings.ShowBpmSubmenu)
        {
            expandedUrls.Add("workflowschemas");
        }

        if (settings.ShowIdpSubmenu)
        {
            expandedUrls.Add("idpprocesses");
        }

        if (settings.ShowRobotLicenseSubmenu)
        {
            expandedUrls.Add("robotlicenses");
        }

        return expandedUrls;
    }

    /// <summary>
    /// Builds the top-level list in a fixed order with Home always first. Each group collects its
    /// children by their own rights; if the parent right is granted, the children become the
    /// parent's SubMenuItems, otherwise they are promoted to top level. Example: WorkItem and
    /// WorkQueue rights without WorkDefinition put Tasks_history and TaskQueues directly in the
    /// main list.
    /// </summary>
    private async Task<List<MenuItem>> GetMenuItemsAsync()
    {
        var menuItems = new List<MenuItem>
        {
            Home
        };

        var hostMenuItems = Rights[NavbarSections.Host]
            ? [Hosts]
            : new List<MenuItem>();

        if (Rights[NavbarSections.Agent])
        {
            // SubMenuItems is set on an instance field, so repeated calls overwrite it rather than
            // append.
            Agents.SubMenuItems = hostMenuItems;
            menuItems.Add(Agents);
        }
        else if (hostMenuItems.Any())
        {
            menuItems.AddRange(hostMenuItems);
        }

        // The && short-circuits, so the AgentsMonitoring right is not read while the feature is
        // off.
        if (MasterFeatureManager.IsAgentMonitoring() && Rights[NavbarSections.AgentsMonitoring])
        {
            menuItems.Add(AgentsMonitoring);
        }

        if (Rights[NavbarSections.Project])
        {
            menuItems.Add(Projects);
        }

        if (Rights[NavbarSections.ProjectTemplate])
        {
            menuItems.Add(ProjectTempaltes);
        }

        if (Rights[NavbarSections.Dependency])
        {
            // The child is attached unconditionally; no separate right is checked for it.
            Dependencies.SubMenuItems = [NewDependency];
            menuItems.Add(Dependencies);
        }

        var taskMenuItems = new List<MenuItem>();
        if (Rights[NavbarSections.WorkItem])
        {
            // Each spread builds a new list, keeping the order WorkItems, WorkLogs, WorkQueues.
            taskMenuItems = [.. taskMenuItems, WorkItems];
        }

        if (Rights[NavbarSections.WorkItemLog])
        {
            taskMenuItems = [.. taskMenuItems, WorkLogs];
        }

        if (Rights[NavbarSections.WorkQueue])
        {
            taskMenuItems = [.. taskMenuItems, WorkQueues];
        }

        if (Rights[NavbarSections.WorkDefinition])
        {
            WorkDefinitions.SubMenuItems = taskMenuItems;
            menuItems.Add(WorkDefinitions);
        }
        else if (taskMenuItems.Any())
        {
            menuItems.AddRange(taskMenuItems);
        }

        var workflowMenuItems = new List<MenuItem>();
        if (Rights[NavbarSections.WorkflowHistory])
        {
            workflowMenuItems = [.. workflowMenuItems, WorkflowHistories];
        }

        if (Rights[NavbarSections.WorkflowLog])
        {
            workflowMenuItems = [.. workflowMenuItems, WorkflowLogs];
        }

        if (Rights[NavbarSections.Workflow])
        {
            WorkFlows.SubMenuItems = workflowMenuItems;
            menuItems.Add(WorkFlows);
        }
        else if (workflowMenuItems.Any())
        {
            menuItems.AddRange(workflowMenuItems);
        }

        if (Rights[NavbarSections.Scheduler])
        {
            menuItems.Add(Schedulers);
        }

        if (Rights[NavbarSections.ScheduleType])
        {
            menuItems.Add(ScheduleTypes);
        }

        if (Rights[NavbarSections.RpaParameter])
        {
            menuItems.Add(RpaParameters);
        }

        if (Rights[NavbarSections.DataQueue])
        {
            menuItems.Add(DataQueue);
        }

        // While the "Idp" flag is off, neither IDP right is read and no IDP item appears, even as
        // a promoted child.
        var idpEnabled = await FeatureManager.IsEnabledAsync("Idp");
        if (idpEnabled)
        {
            var idpMenuItems = new List<MenuItem>();
            if (Rights[NavbarSections.IdpTemplate])
            {
                idpMenuItems = [.. idpMenuItems, IdpTemplate];
            }

            if (Rights[NavbarSections.IdpProcess])
            {
                IdpProcess.SubMenuItems = idpMenuItems;
                menuItems.Add(IdpProcess);
            }
            else if (idpMenuItems.Any())
            {
                menuItems.AddRange(idpMenuItems);
            }
        }

        var robotLicenseMenuItems = new List<MenuItem>();
        if (Rights[NavbarSections.LicenseUtilization])
        {
            robotLicenseMenuItems = [.. robotLicenseMenuItems, LicenseUtilization];
        }

        if (Rights[NavbarSections.RobotLicense])
        {
            RobotLicense.SubMenuItems = robotLicenseMenuItems;
            menuItems.Add(RobotLicense);
        }
        else if (robotLicenseMenuItems.Any())
        {
            menuItems.AddRange(robotLicenseMenuItems);
        }

        if (Rights[NavbarSections.Audit])
        {
            menuItems.Add(Audit);
        }

        if (Rights[NavbarSections.UserGroupsFacade])
        {
            menuItems.Add(UserGroupFacades);
        }

        // This group is gated by MasterFeatureManager, unlike the IDP group, which asks the
        // injected IFeatureManager.
        if (MasterFeatureManager.EventSubscriptions())
        {
            var eventSubscriptionMenuItems = new List<MenuItem>();
            if (Rights[NavbarSections.CustomEventType])
            {
                eventSubscriptionMenuItems = [.. eventSubscriptionMenuItems, EventTypes];
            }

            if (Rights[NavbarSections.EventLog])
            {
                eventSubscriptionMenuItems = [.. eventSubscriptionMenuItems, EventLogs];
            }

            if (Rights[NavbarSections.EventSubscription])
            {
                EventSubscriptions.SubMenuItems = eventSubscriptionMenuItems;
                menuItems.Add(EventSubscriptions);
            }
            else if (eventSubscriptionMenuItems.Any())
            {
                menuItems.AddRange(eventSubscriptionMenuItems);
            }

        }

        // Every top-level item starts collapsed; LoadNavMenuItems later reopens active or
        // configured ones. Child items are not touched here.
        foreach (var menuItem in menuItems)
        {
            menuItem.ItemCollapsed = true;
        }

        return menuItems;
    }

    /// <summary>
    /// The render tree is written by hand, so each sequence number must stay fixed for its source
    /// position; Blazor's diffing relies on this, and new frames need new unique numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var collapsedClass = NavBarCollapsed ? "collapsed" : "";

        // The background div is a sibling closed immediately, so it holds no content and only
        // carries the collapsed class.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nav-bar-background " + collapsedClass);
        builder.CloseElement();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "nav-bar-container " + collapsedClass);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "nav-bar");

        builder.OpenComponent<EvvivioLogo>(6);
        builder.CloseComponent();

        // Shows the serving machine's host name only to admins when the configuration reports a
        // cluster.
        if (User.IsAdmin() && Configuration.IsCluster())
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "logo-cluster-container");
            builder.AddContent(9, "Node: " + Dns.GetHostName());
            builder.CloseElement();
        }

        builder.OpenComponent<AuthorizeView>(10);
        // The filter is rendered only inside AuthorizeView's authorized content; the
        // authentication context argument is unused.
        builder.AddAttribute(11, "ChildContent", (RenderFragment<AuthenticationState>)(context => filterBuilder =>
        {
            filterBuilder.OpenComponent<AccessGroupGlobalFilter>(12);
            filterBuilder.AddComponentParameter(13, "Collapsed", NavBarCollapsed);
            filterBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "nav-main");
        builder.OpenComponent<NavItems>(16);
        // The list instance is passed directly, so NavItems sees the flags LoadNavMenuItems sets
        // on it once this component re-renders.
        builder.AddComponentParameter(17, "Items", NavMenuItems);
        builder.AddComponentParameter(18, "NavBarCollapsed", NavBarCollapsed);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "nav-bar-footer");

        builder.OpenComponent<NavAdmin>(21);
        builder.AddComponentParameter(22, "NavBarCollapsed", NavBarCollapsed);
        builder.CloseComponent();

        builder.OpenComponent<NavLink>(23);
        // The javascript void href keeps the link from navigating, so a click only runs the toggle
        // callback.
        builder.AddComponentParameter(24, "href", "javascript: void(0);");
        builder.AddComponentParameter(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNavMenuAsync));
        builder.AddComponentParameter(26, "class", "nav-item-toggle-button");
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(toggleBuilder =>
        {
            toggleBuilder.OpenElement(28, "img");
            // AddAutoVersion adds a content-based version query string to the image path, so
            // browsers fetch a new copy when the file changes.
            toggleBuilder.AddAttribute(29, "src", FileVersionProvider.AddAutoVersion("/Images/MainMenu/Collapse.svg"));
            toggleBuilder.AddAttribute(30, "class", "nav-bar-toggle-button");
            // This overload adds a value-less alt attribute, which marks the icon as decorative.
            toggleBuilder.AddAttribute(31, "alt");
            toggleBuilder.CloseElement();
        }));
        builder.CloseComponent();

        // These close nav-bar-footer, nav-bar and nav-bar-container, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The menu items are per-instance fields that the methods above mutate (SubMenuItems,
    /// IsActive, ItemCollapsed), so each NavBar keeps its own menu state.
    /// </summary>
    private readonly MenuItem Home = new("Home", "/", "/Images/MainMenu/Home.svg");

    private readonly MenuItem Agents = new("Agents", "/AgentFacades",
        "/Images/MainMenu/Agent.svg");

    private readonly MenuItem AgentsMonitoring = new("AgentsMonitoring", "/AgentsMonitoring",
        "/Images/MainMenu/Monitor.svg");

    private readonly MenuItem Hosts = new("Hosts", "/HostFacades",
        "/Images/MainMenu/Host.svg");

    private readonly MenuItem Projects = new("Projects", "/Projects",
        "/Images/MainMenu/Project.svg");

    private readonly MenuItem ProjectTempaltes = new("ProjectTemplates", "/ProjectTemplates",
        "/Images/MainMenu/ProjectTemplate.svg");

    private readonly MenuItem Dependencies =
        new("Dependencies", "/Dependencies", "/Images/MainMenu/Dependencies.svg");

    /// <summary>
    /// Used only as the child of Dependencies, never at top level.
    /// </summary>
    private readonly MenuItem NewDependency =
        new("NugetDependencies", "/NugetDependencies", "/Images/MainMenu/Dependencies.svg");

    private readonly MenuItem WorkDefinitions =
        new("Tasks", "/WorkDefinitions", "/Images/MainMenu/Task.svg");

    private readonly MenuItem WorkItems =
        new("Tasks_history", "/WorkItems", "/Images/MainMenu/Task_History.svg");

    private readonly MenuItem WorkLogs =
        new("TaskLogs", "/WorkItemLogs", "/Images/MainMenu/Task_Log.svg");

    private readonly MenuItem WorkQueues =
        new("TaskQueues", "/WorkQueues", "/Images/MainMenu/Task_Queue.svg");

    private readonly MenuItem WorkFlows =
        new("Workflows", "/WorkflowSchemas", "/Images/MainMenu/Process.svg");

    private readonly MenuItem WorkflowHistories =
        new("WorkflowHistories", "/WorkflowHistories", "/Images/MainMenu/Process_History.svg");

    private readonly MenuItem WorkflowLogs =
        new("WorkflowLogs", "/WorkflowLogs", "/Images/MainMenu/Process_Log.svg");

    private readonly MenuItem Schedulers =
        new("Schedulers", "/Schedulers", "/Images/MainMenu/Scheduler.svg");

    private readonly MenuItem ScheduleTypes =
        new("ScheduleTypes", "/ScheduleTypes", "/Images/MainMenu/Schedule_Type.svg");

    private readonly MenuItem RpaParameters =
        new("Data", "/RpaParameters", "/Images/MainMenu/Data.svg");

    private readonly MenuItem DataQueue =
        new("DataQueues", "/Queues", "/Images/MainMenu/Data_Queue.svg");

    private readonly MenuItem IdpProcess =
        new("IdpProcesses", "/IdpProcesses", "/Images/MainMenu/IDP.svg");

    private readonly MenuItem IdpTemplate =
        new("IdpTemplates", "/IdpTemplates", "/Images/MainMenu/IDP_Template.svg");

    private readonly MenuItem RobotLicense =
        new("RobotLicenses", "/RobotLicenses", "/Images/MainMenu/License.svg");

    private readonly MenuItem LicenseUtilization =
        new("LicenseUtilization", "/LicenseUtilization", "/Images/MainMenu/License_Utilization.svg");

    private readonly MenuItem Audit =
        new("Audit", "/Audit", "/Images/MainMenu/Audit.svg");

    private readonly MenuItem UserGroupFacades =
        new("UserGroupFacades", "/UserGroupFacades", "/Images/MainMenu/UserGroups.svg");

    private readonly MenuItem EventSubscriptions =
        new("EventSubscriptions", "/EventSubscriptions", "/Images/MainMenu/EventSubscriptions.svg");

    private readonly MenuItem EventTypes =
        new("EventTypes", "/EventTypes", "/Images/MainMenu/EventSubscriptions.svg");

    private readonly MenuItem EventLogs =
        new("EventLogs", "/EventLogs", "/Images/MainMenu/EventLogs.svg");
}
