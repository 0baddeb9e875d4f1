/*
 * Registers the back end's business and presentation services with the dependency-injection
 * container. The public AddRobotServices runs a fixed chain of private extension helpers. Each
 * helper adds a group of interface-to-implementation mappings to the same IServiceCollection and
 * returns it, so the next call can continue the chain. Most mappings are scoped, a smaller set is
 * singleton, and the Identity password hasher is transient. Only the agent-locker step reads
 * configuration, to pick between two implementations. Nothing is created here; instances are built
 * later, when the container resolves them.
 */
using Asp.Versioning;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Identity;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;
using EVVIVIO.Master.BusinessLogic.Services.ClientInfoService;
using EVVIVIO.Master.BusinessLogic.Services.ZipService;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.UserAuth;
using static Master.Services.Presentation.DependencyInjection;

namespace Master.Services.Extensions;

using Presentation = EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// Coverage tools skip this class, which holds only registration calls and no branching logic apart
/// from the locker choice.
/// </summary>
[ExcludeFromCodeCoverage]
public static class MasterServicesExtensions
{
    /// <summary>
    /// Returns the collection it was given, so the caller can keep chaining registrations. Every
    /// helper uses Add rather than TryAdd, so a service type that is registered more than once
    /// keeps all of its entries. Resolving a single instance yields the last one added, while
    /// IEnumerable of that type yields all of them in order. The order of this chain therefore
    /// decides which implementation wins. The configuration argument is used only by
    /// AddLockerService.
    /// </summary>
    public static IServiceCollection AddRobotServices(this IServiceCollection service, IConfiguration configuration)
    {
        // Singletons in this chain must not take a scoped service from this chain in their
        // constructors. This applies to the password hashing, user read/write, claims, filter,
        // select list, background process, employee card, agent locker, image creator, PDF reader
        // and role read services. Otherwise the container would keep that scoped instance for the
        // life of the app, and with scope validation turned on, resolution throws.
        return
        service
            .AddProjectsService()
            .AddProjectTemplatesService()
            .AddProjectTemplateVersionService()
            .AddWorkService()
            .AddTaskLogsService()
            .AddAdminService()
            .AddAdminHistoryService()
            .AddRobotLicensesServices()
            .AddWorkSoftStopService()
            .AddWorkServices()
            .AddLogsService()
            .AddAgentsService()
            .AddAgentFacadesService()
            .AddAgentHubService()
            .AddDataEventHubService()
            .AddHostHubService()
            .AddHostFacadesService()
            .AddSchedulerService()
            .AddScheduleService()
            .AddScheduleTypeService()
            .AddUsersService()
            .AddQueuesService()
            .AddNotificationService()
            .AddMailingService()
            .AddMailServerConnectivityService()
            .AddDataService()
            .AddTaskHistoryCleanerService()
            .AddBackgroundProcessService()
            .AddRobotLicenseService()
            .AddMailSettingsService()
            .AddFilterServices()
            .AddMonitoringServices()
            .AddTableSettingsService()
            .AddTemplateService()
            .AddDependenciesService()
            .AddDictionaryService()
            .AddLockerService(configuration)
            .AddQueueItemsService()
            .AddSystemService()
            .AddPresentationServices()
            .AddGroupsService()
            .AddEmployeeCardService()
            .AddUserSettingsService()
            .AddSelectListService()
            .AddAccessGroupsListService()
            .AddAgentManagementServices();
    }

    private static IServiceCollection AddProjectsService(this IServiceCollection service)
    {
        // All four project mappings are scoped: within one scope, each resolves to a single shared
        // instance. The zip service is registered only here, so removing this helper also removes
        // IZipService.
        service.AddScoped<IProjectService, ProjectService>();
        service.AddScoped<IProjectVersionService, ProjectVersionService>();
        service.AddScoped<IZipService, ZipService>();
        service.AddScoped<IEvvivioProjectService, EvvivioProjectService>();
        return service;
    }

    private static IServiceCollection AddProjectTemplatesService(this IServiceCollection service)
    {
        // Project templates and their versions are added by two separate helpers that run one
        // after the other in the chain.
        service.AddScoped<IProjectTemplateService, ProjectTemplateService>();
        return service;
    }

    private static IServiceCollection AddProjectTemplateVersionService(this IServiceCollection service)
    {
        service.AddScoped<IProjectTemplateVersionService, ProjectTemplateVersionService>();
        return service;
    }

    private static IServiceCollection AddWorkService(this IServiceCollection service)
    {
        // Work definitions, per-user works and work item resources are grouped here. The work item
        // services come from AddWorkServices, which runs later.
        service.AddScoped<IWorkService, WorkService>();
        service.AddScoped<IUserWorksService, UserWorksService>();
        service.AddScoped<IWorkItemResourcesManager, WorkItemResourcesManager>();
        return service;
    }

    private static IServiceCollection AddWorkSoftStopService(this IServiceCollection service)
    {
        // AddScoped returns the same collection instance it was called on, so returning its result
        // directly keeps the chain intact, just like an explicit return service.
        return service.AddScoped<IWorkSoftStopRecordService, WorkSoftStopRecordService>();
    }

    private static IServiceCollection AddTaskLogsService(this IServiceCollection service)
    {
        return service.AddScoped<IWorkItemLogListService, WorkItemLogListService>();
    }

    private static IServiceCollection AddAdminService(this IServiceCollection service)
    {
        return service.AddScoped<IAdminService, AdminService>();
    }

    private static IServiceCollection AddRobotLicensesServices(this IServiceCollection service)
    {
        // Two mappings are made here, and the return value of the second call is passed back as
        // the collection.
        service.AddScoped<ILicenseUtilizationListService, LicenseUtilizationListService>();
        return service.AddScoped<IRobotService, RobotService>();
    }

    private static IServiceCollection AddAdminHistoryService(this IServiceCollection service)
    {
        return service.AddScoped<IAdminHistoryListService, AdminHistoryListService>();
    }

    private static IServiceCollection AddWorkServices(this IServiceCollection service)
    {
        service.AddScoped<IWorkItemsService, WorkItemsService>();
        service.AddScoped<IWorkItemsListService, WorkItemsListService>();
        service.AddScoped<IWorkQueuesService, WorkQueuesService>();
        return service;
    }

    private static IServiceCollection AddLogsService(this IServiceCollection service)
    {
        return service.AddScoped<IWorkItemLogsService, WorkItemLogsService>();
    }

    private static IServiceCollection AddAgentsService(this IServiceCollection service)
    {
        // Five agent-side services share one scope lifetime. Within one scope, a consumer of any
        // of them gets the same instance as every other consumer in that scope.
        service.AddScoped<IAgentsService, AgentsService>();
        // The implementation is written with its full namespace, so this exact type is bound no
        // matter which other types with that name the usings bring into scope.
        service.AddScoped<IHostAgentsService, EVVIVIO.Master.BusinessLogic.Services.HostAgentsService>();
        service.AddScoped<IAgentNotificationsService, AgentNotificationsService>();
        service.AddScoped<IAgentDiagnosticsService, AgentDiagnosticsService>();
        service.AddScoped<IAgentConnectionsService, AgentConnectionsService>();
        return service;
    }

    private static IServiceCollection AddAgentFacadesService(this IServiceCollection service)
    {
        return service.AddScoped<IAgentFacadesService, AgentFacadesService>();
    }

    private static IServiceCollection AddHostFacadesService(this IServiceCollection service)
    {
        return service.AddScoped<IHostFacadesService, HostFacadesService>();
    }

    private static IServiceCollection AddAgentHubService(this IServiceCollection service)
    {
        // The agent, data event and host hub services are each registered by their own helper, all
        // scoped.
        return service.AddScoped<IAgentHubService, AgentHubService>();
    }
    
    private static IServiceCollection AddDataEventHubService(this IServiceCollection service)
    {
        return service.AddScoped<IDataEventHubService, DataEventHubService>();
    }

    private static IServiceCollection AddHostHubService(this IServiceCollection service)
    {
        return service.AddScoped<IHostHubService, HostHubService>();
    }

    private static IServiceCollection AddSchedulerService(this IServiceCollection service)
    {
        // The scheduler, its list service and schedule types are registered by three separate
        // consecutive helpers.
        return service.AddScoped<ISchedulerService, SchedulerService>();
    }

    private static IServiceCollection AddScheduleService(this IServiceCollection service)
    {
        return service.AddScoped<ISchedulerListService, SchedulerListService>();
    }
    
    private static IServiceCollection AddScheduleTypeService(this IServiceCollection service)
    {
        return service.AddScoped<IScheduleTypeService, ScheduleTypeService>();
    }

    private static IServiceCollection AddUsersService(this IServiceCollection service)
    {
        // The user services mix lifetimes. Hashing, read, write, claims and both error describers
        // are singletons, the Identity hasher is transient, and the two user-facing services are
        // scoped.
        service.AddSingleton<IPasswordHashingService, PasswordHashingService>();
        // Transient, so every resolution of IPasswordHasher for MasterAppUser creates a new
        // PasswordHasher.
        service.AddTransient<IPasswordHasher<MasterAppUser>, PasswordHasher<MasterAppUser>>();
        // Identity code that resolves IdentityErrorDescriber from the container gets the
        // multilingual subclass from Resources, as one shared instance.
        service.AddSingleton<IdentityErrorDescriber, Resources.MultilanguageIdentityErrorDescriber>();
        service.AddSingleton<IMasterUserIdentityErrorDescriber, Resources.MasterUserIdentityErrorDescriber>();
        service.AddSingleton<IUserReadService, UserReadService>();
        service.AddSingleton<IUserWriteService, UserWriteService>();
        service.AddSingleton<IClaimService, ClaimService>();
        // These scoped services may depend on the singleton read, write and claim services above.
        // A singleton depending on them would not be allowed.
        service.AddScoped<IUsersService, UsersService>();
        service.AddScoped<IUserListService, UserListService>();
        return service;
    }

    private static IServiceCollection AddQueuesService(this IServiceCollection service)
    {
        service.AddScoped<IQueueItemAttachmentFileService, QueueItemAttachmentFileService>();
        // This data queue group covers the base, hub, workflow, statistics and list services.
        // Queue items have their own helper, AddQueueItemsService, near the end of the chain.
        service.AddScoped<IDataQueuesService, DataQueuesService>();
        service.AddScoped<IDataQueueListService, DataQueueListService>();
        service.AddScoped<IDataQueueBaseService, DataQueueBaseService>();
        service.AddScoped<IDataQueueHubService, DataQueueHubService>();
        service.AddScoped<IDataQueuesWorkflowService, DataQueuesWorkflowService>();
        service.AddScoped<IDataQueueStatisticsService, DataQueueStatisticsService>();
        service.AddScoped<IQueueItemAttachmentFileService, QueueItemAttachmentFileService>();
        return service;
    }

    private static IServiceCollection AddQueueItemsService(this IServiceCollection service)
    {
        return service.AddScoped<IDataQueueItemsService, DataQueueItemsService>();
    }


    private static IServiceCollection AddNotificationService(this IServiceCollection service)
    {
        // The MailKit, System.Net.Mail and Office 365 providers each get their own interface, so
        // none of these registrations replaces another. A consumer asks for a specific provider
        // instead of resolving one shared abstraction.
        service.AddScoped<IEmailMonitoringService, EmailMonitoringService>();
        service.AddScoped<IMailKitProviderService, MailKitProviderService>();
        service.AddScoped<ISystemNetMailProviderService, SystemNetMailProviderService>();
        service.AddScoped<IOffice365MailProviderService, Office365MailProviderService>();
        service.AddScoped<IRobotNotificationService, RobotNotificationService>();
        service.AddScoped<IConfirmationService, ConfirmationService>();
        service.AddScoped<IUserNotificationService, UserNotificationService>();
        return service;
    }

    private static IServiceCollection AddMailingService(this IServiceCollection service)
    {
        // Mailing and mail server connectivity are separate scoped registrations, each added by
        // its own helper.
        return service.AddScoped<IMasterMailService, MasterMailService>();
    }

    private static IServiceCollection AddMailServerConnectivityService(this IServiceCollection service)
    {
        return service.AddScoped<IMailServerConnectivityService, MailServerConnectivityService>();
    }

    private static IServiceCollection AddDataService(this IServiceCollection service)
    {
        // The Presentation prefix goes through the namespace alias declared above the class. So
        // the list service comes from BusinessLogic.Services.Presentation, while the other
        // parameter services come from the plain usings.
        service.AddScoped<IRpaParameterListService, Presentation.ParameterListService>();
        service.AddScoped<IRpaParameterService, RpaParameterService>();
        service.AddScoped<IRpaParameterBaseService, RpaParameterBaseService>();
        service.AddScoped<IRpaParameterHubService, RpaParameterHubService>();
        service.AddScoped<IRpaParameterWorkflowService, RpaParameterWorkflowService>();
        return service;
    }

    private static IServiceCollection AddMailSettingsService(this IServiceCollection service)
    {
        // Both mail account services are scoped. The list and the entity service are registered
        // together here.
        service.AddScoped<IMailAccountListService, MailAccountListService>();
        service.AddScoped<IMailAccountsService, MailAccountsService>();
        return service;
    }

    private static IServiceCollection AddTaskHistoryCleanerService(this IServiceCollection service)
    {
        // The scoped log cleaner is registered separately from the log list and log services added
        // earlier.
        return service.AddScoped<IWorkItemLogCleanerService, WorkItemLogCleanerService>();
    }

    private static IServiceCollection AddBackgroundProcessService(this IServiceCollection service)
    {
        // A singleton, so one instance lives for the whole application. Any state it keeps is
        // shared by every scope and request.
        return service.AddSingleton<IBackgroundProcessService, BackgroundProcessService>();
    }

    private static IServiceCollection AddRobotLicenseService(this IServiceCollection service)
    {
        return service.AddScoped<IRobotLicenseService, RobotLicenseService>();
    }

    private static IServiceCollection AddEmployeeCardService(this IServiceCollection services)
    {
        // The parameter is named services instead of service, but it behaves the same way. The
        // single employee card instance is shared by all scopes.
        return services.AddSingleton<IEmployeeCardService, EmployeeCardService>();
    }

    private static IServiceCollection AddMonitoringServices(this IServiceCollection service)
    {
        // Each dashboard widget has its own scoped service, eleven in all. Within one scope,
        // widgets that resolve the same service share that service's instance.
        service.AddScoped<IAgentsWidgetService, AgentsWidgetService>();
        service.AddScoped<IHostsWidgetService, HostsWidgetService>();
        service.AddScoped<IFinishedTasksStripeWidgetService, FinishedTasksStripeWidgetService>();
        service.AddScoped<ITasksDonutWidgetService, TasksDonutWidgetService>();
        service.AddScoped<IWorkDefinitionsStripeWidgetService, WorkDefinitionsStripeWidgetService>();
        service.AddScoped<IWorkQueuesStripeWidgetService, WorkQueuesStripeWidgetService>();
        service.AddScoped<IDataWidgetService, DataWidgetService>();
        service.AddScoped<IProcessesWidgetService, ProcessesWidgetService>();
        service.AddScoped<ILicensesWidgetService, LicensesWidgetService>();
        service.AddScoped<ITopTasksWidgetService, TopTasksWidgetService>();
        service.AddScoped<IActiveUserWidgetService, ActiveUserWidgetService>();
        return service;
    }

    private static IServiceCollection AddFilterServices(this IServiceCollection service)
    {
        // Both filter services live for the application lifetime and are shared across all scopes.
        service.AddSingleton<IStoredFiltersService, StoredFiltersService>();
        service.AddSingleton<IFiltersService, FiltersService>();
        service.RegisterFilterFieldDefinitions();
        return service;
    }

    private static IServiceCollection AddSelectListService(this IServiceCollection service)
    {
        // Select list data is served by one instance shared across the whole application.
        service.AddSingleton<ISelectListService, SelectListService>();
        return service;
    }

    private static IServiceCollection AddTableSettingsService(this IServiceCollection service)
    {
        // Table settings, templates, dependencies and dictionaries each get their own scoped
        // helper.
        return service.AddScoped<ITableSettingsService, TableSettingsService>();
    }

    private static IServiceCollection AddTemplateService(this IServiceCollection service)
    {
        return service.AddScoped<ITemplateService, TemplateService>();
    }

    private static IServiceCollection AddDependenciesService(this IServiceCollection service)
    {
        return service.AddScoped<IDependenciesService, DependenciesService>();
    }

    private static IServiceCollection AddDictionaryService(this IServiceCollection service)
    {
        return service.AddScoped<IDictionaryService, DictionaryService>();
    }
    private static IServiceCollection AddLockerService(this IServiceCollection services, IConfiguration configuration)
    {
        // The choice is made once, at registration time, from the configuration passed into
        // AddRobotServices. If IsCluster is true, RedisAgentLocker is bound; otherwise
        // LocalAgentLocker is. A changed configuration value has no effect until the container is
        // rebuilt. Either way there is one singleton, so any lock state it holds is shared by all
        // scopes.
        if (configuration.IsCluster())
            services.AddSingleton<IAgentLocker, RedisAgentLocker>();
        else
            services.AddSingleton<IAgentLocker, LocalAgentLocker>();
        return services;
    }

    private static IServiceCollection AddSystemService(this IServiceCollection services)
    {
        // ISystemService and ISettingsService are added together; both are scoped.
        services.AddScoped<ISystemService, SystemService>();
        // The global qualifier starts the lookup at the root namespace. This binds
        // Master.Services.SettingsService instead of any same-named type that the enclosing
        // namespace or the usings could match.
        services.AddScoped<ISettingsService, global::Master.Services.SettingsService>();
        return services;
    }

    private static IServiceCollection AddPresentationServices(this IServiceCollection service)
    {
        // This is the largest group. It maps list and entity services for work definitions,
        // agents, hosts, projects, IDP templates and processes, roles, workflows, access groups,
        // external data and events. Most implementations here come from the Presentation alias
        // namespace.
        service.AddScoped<IWorkDefinitionListService, WorkDefinitionListService>();
        service.AddScoped<IWorkDefinitionsService, WorkDefinitionsService>();
        service.AddScoped<IAgentListService, Presentation.AgentListService>();
        service.AddScoped<IAgentFacadeListService, Presentation.AgentFacadeListService>();
        service.AddScoped<IHostListService, Presentation.HostListService>();
        service.AddScoped<IHostFacadeListService, Presentation.HostFacadeListService>();
        service.AddScoped<IProjectListService, Presentation.ProjectListService>();
        service.AddScoped<IProjectTemplateListService, Presentation.ProjectTemplateListService>();
        service.AddScoped<IIdpTemplateListService, Presentation.IdpTemplateListService>();
        service.AddScoped<IIdpProcessListService, Presentation.IdpProcessListService>();
        service.AddScoped<IIdpTemplatesEntityService, IdpTemplatesEntityService>();
        service.AddScoped<IIdpTemplateSampleService, IdpTemplateSampleService>();
        service.AddScoped<IIdpTemplatesService, IdpTemplatesService>();
        service.AddScoped<IIdpProcessesService, IdpProcessesService>();
        service.AddScoped<IIdpQueueService, IdpQueueService>();
        service.AddScoped<IIdpStorageService, IdpStorageService>();
        // The image creator and the PDF reader are the only singletons in this helper, so each one
        // is shared by all scopes.
        service.AddSingleton<IImageCreator, ImageCreator>();
        // The interface is written with its full namespace, so the mapping targets the IPdfReader
        // from EVVIVIO.Master.IDP.Core.Interfaces.
        service.AddSingleton<EVVIVIO.Master.IDP.Core.Interfaces.IPdfReader, PdfReader>();
        service.AddScoped<IRoleListService, Presentation.RoleListService>();
        service.AddScoped<IRolesService, RolesService>();
        service.AddScoped<IWorkflowListService, Presentation.WorkflowListService>();
        service.AddScoped<IWorkflowHistoryListService, Presentation.WorkflowHistoryListService>();
        service.AddScoped<IWorkflowLogListService, Presentation.WorkflowLogListService>();
        service.AddScoped<IWorkParameterListService, Presentation.WorkParameterListService>();
        service.AddScoped<IAccessGroupSelectListsService, AccessGroupSelectListsService>();
        service.AddScoped<IExternalDataAccessService, Presentation.ExternalDataAccessService>();
        service.AddScoped<IUserGroupsFacadeListService, Presentation.UserGroupsFacadeListService>();
        service.AddScoped<ICustomEventTypeListService, Presentation.CustomEventTypeListService>();
        service.AddScoped<IEventLogListService, Presentation.EventLogListService>();
        service.AddScoped<IEventSubscriptionListService, Presentation.EventSubscriptionListService>();
        // Filter field definitions are registered at the end of this helper, after all
        // presentation list services have been added.
        service.RegisterFilterFieldDefinitions();
        return service;
    }

    private static IServiceCollection AddGroupsService(this IServiceCollection service)
    {
        // Role reads are a singleton. The group and access services after it are scoped and may
        // depend on it.
        service.AddSingleton<IRoleReadService, RoleReadService>();
        service.AddScoped<IAccessGroupsService, AccessGroupsService>();
        service.AddScoped<IUserGroupsService, UserGroupsService>();
        service.AddScoped<IAgentGroupsService, AgentGroupsService>();
        service.AddScoped<IAccessGroupsService, AccessGroupsService>();
        // Executing agent access is grouped with the access group services here. The executing
        // hosts, agents and groups come from AddAgentManagementServices at the end of the chain.
        service.AddScoped<IExecutingAgentAccessService, ExecutingAgentAccessService>();
        return service;
    }

    private static IServiceCollection AddUserSettingsService(this IServiceCollection service)
    {
        // User settings and the access group list are added by two of the last helpers in the
        // chain.
        return service.AddScoped<IUserSettingsService, UserSettingsService>();
    }

    private static IServiceCollection AddAccessGroupsListService(this IServiceCollection service)
    {
        return service.AddScoped<IAccessGroupsListService, AccessGroupsListService>();
    }
    private static IServiceCollection AddAgentManagementServices(this IServiceCollection service)
    {
        // This is the last helper in the chain. Its four scoped services each resolve to one
        // instance per scope, so within a scope the manager and the executing hosts, agents and
        // groups services each share a single instance with every other consumer in that scope.
        service.AddScoped<IExecutingHostsService, ExecutingHostsService>();
        service.AddScoped<IExecutingAgentsService, ExecutingAgentsService>();
        service.AddScoped<IExecutingAgentGroupsService, ExecutingAgentGroupsService>();
        service.AddScoped<IExecutingAgentManager, ExecutingAgentManager>();
        return service;
    }
}
