using System.Globalization;
using AutoMapper;
using Fluxor;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.IDP.Core.Models.Configuration;
using Master.Attributes;
using Master.Filters;
using Master.Resources;
using Master.Services.WorkflowsUI.Diagram;
using Master.Services.WorkflowsUI.DragAndDrop;
using Master.Shared;
using Master.Store.Middleware;
using Master.Store.WorkflowCanvasUseCase;
using Master.UserAuth;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Master.Services.Extensions;

/// <summary>
/// The web parts of the program that Startup registers: MVC and Razor Pages, localization, SignalR,
/// Swagger, the API filters, the Blazor state and the per-request user.
/// </summary>
public static class AppServiceCollectionExtensions
{
    /// <summary>
    /// The cultures a user can pick (the language switch of the sign-in page); "en" by default.
    /// </summary>
    public static readonly string[] SupportedCultures = ["en", "es", "pt", "ru"];

    /// <summary>
    /// Controllers with views and Razor Pages (localized views and data annotations), AutoMapper
    /// with every profile of this assembly, and Fluxor with the workflow stores.
    /// </summary>
    public static IServiceCollection AddAppMvc(this IServiceCollection services)
    {
        services.AddControllersWithViews(options => options.ModelMetadataDetailsProviders.Add(new LocalizedValidationMetadataProvider()))
            .AddViewLocalization()
            .AddDataAnnotationsLocalization(options =>
                options.DataAnnotationLocalizerProvider = (_, factory) => factory.Create(typeof(SharedResource)))
            // Views/RpaParameters/Index.cshtml is the other version's grid (left out): the main list stands in Main/.
            .AddRazorOptions(options => options.ViewLocationFormats.Add("/Views/{1}/Main/{0}.cshtml"));
        services.AddRazorPages();
        // The projects screen keeps per-user page choices in the session.
        services.AddSession();

        // Some profiles take services (credential manager, encryption, users) in their constructor,
        // so the profiles are built by the container.
        var profileTypes = typeof(AppServiceCollectionExtensions).Assembly.GetTypes()
            .Where(type => typeof(Profile).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
            .ToList();
        services.AddSingleton<IMapper>(provider => new MapperConfiguration(config =>
        {
            foreach (var profileType in profileTypes)
            {
                config.AddProfile((Profile)ActivatorUtilities.CreateInstance(provider, profileType));
            }
        }).CreateMapper());

        services.AddFluxor(options => options
            .ScanAssemblies(typeof(AppServiceCollectionExtensions).Assembly)
            .AddMiddleware<AuthorizationMiddleware>());
        return services;
    }

    /// <summary>
    /// Localizers (resources under Resources/) and the request cultures, taken from the culture
    /// cookie the language switch writes.
    /// </summary>
    public static IServiceCollection AddAppLocalization(this IServiceCollection services)
    {
        services.AddLocalization(options => options.ResourcesPath = "Resources");
        services.Configure<RequestLocalizationOptions>(options =>
        {
            var cultures = SupportedCultures.Select(name => new CultureInfo(name)).ToList();
            options.DefaultRequestCulture = new RequestCulture(SupportedCultures[0]);
            options.SupportedCultures = cultures;
            options.SupportedUICultures = cultures;
        });
        return services;
    }

    /// <summary>
    /// SignalR for the hubs, with detailed errors in development. Users are addressed by name
    /// (UserIdProvider, registered with the authorization).
    /// </summary>
    public static IServiceCollection AddAppSignalR(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSignalR(options =>
        {
            options.EnableDetailedErrors = configuration.GetValue<bool>("SignalR:DetailedErrors");
            options.MaximumReceiveMessageSize = configuration.GetValue<long?>("SignalR:MaximumReceiveMessageSize") ?? 1024 * 1024;
        });
        return services;
    }

    /// <summary>
    /// One OpenAPI document per API version and one for the NuGet feed, with the filters of
    /// Master.Filters.
    /// </summary>
    public static IServiceCollection AddAppSwagger(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddTransient<IConfigureOptions<SwaggerGenOptions>, ConfigureSwaggerOptions>();
        services.AddSwaggerGen(options =>
        {
            options.OperationFilter<CustomHeaderFilter>();
            options.OperationFilter<LocalizeDescriptionsFilter>();
            options.SchemaFilter<LocalizeSchemaFilter>();
            options.SchemaFilter<NuGetVersionSchemaFilter>();
            options.SchemaFilter<SwaggerEnumFilter>();
            options.DocumentFilter<NugetApiPathDocumentFilter>();
            options.DocumentFilter<ReplaceVersionWithExactValueInPath>();
            options.DocumentFilter<SwaggerFeatureFilter>();
            options.CustomSchemaIds(type => type.FullName);
        });
        return services;
    }

    /// <summary>
    /// The exception filter the V2 API controllers name with ServiceFilter, for any controller type.
    /// </summary>
    public static IServiceCollection AddApiExceptionFilter(this IServiceCollection services)
    {
        services.AddScoped(typeof(ApiExceptionFilterAttribute<>));
        return services;
    }

    /// <summary>
    /// The audit filter of the auditable API controllers (active with the "AuditAPI" flag).
    /// </summary>
    public static IServiceCollection AddApiAuditFilter(this IServiceCollection services)
    {
        services.AddScoped<ApiAuditFilterAttribute>();
        return services;
    }

    /// <summary>
    /// The designer's services, one set per circuit.
    /// </summary>
    public static IServiceCollection AddWorkflowUiServices(this IServiceCollection services)
    {
        services.AddScoped(typeof(IDragAndDropService<>), typeof(DragAndDropService<>));
        services.AddScoped<IWorkflowStateHistory, WorkflowStateHistory>();
        services.AddScoped<IWorkflowStateHistoryManager, WorkflowStateHistoryManager>();
        services.AddScoped<IWorkflowSequenceInitializer, WorkflowSequenceInitializer>();
        services.AddScoped<IWorkflowDiagramService, WorkflowDiagramService>();
        services.AddScoped<Master.Services.WorkflowsUI.Dropdowns.IDropdownLookupService, Master.Services.WorkflowsUI.Dropdowns.DropdownLookupService>();
        services.AddScoped<Master.Services.WorkflowsUI.Dropdowns.WorkflowParametersBuffer>();
        services.AddScoped<Master.Services.Htmx.IWorkDefinitionHtmxDataService, Master.Services.Htmx.WorkDefinitionHtmxDataService>();
        return services;
    }

    /// <summary>
    /// The current user of a request or circuit (its principal is set once the request is
    /// authenticated, or by the layout in a circuit), the audit, the program preferences and the
    /// IDP settings.
    /// </summary>
    public static IServiceCollection AddAppComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IIdentityProvider, IdentityProvider>();
        services.AddScoped<IMasterUser, MasterUser>();
        services.AddScoped<Master.Interfaces.IProjectsService, EVVIVIO.Master.BusinessLogic.Services.ProjectsService>();
        services.AddScoped<Master.Services.Abstractions.IUtilitiesService, Master.Services.UtilitiesService>();
        services.AddScoped(typeof(EVVIVIO.Master.BusinessLogic.Abstractions.FeaturesServices.IWorkDefinitionFeaturesService<>),
            typeof(EVVIVIO.Master.BusinessLogic.Services.WorkDefinitionFeaturesService<>));
        services.AddScoped<IAuditService, EVVIVIO.Master.BusinessLogic.Services.AuditService>();
        services.AddScoped<IMasterPreferencesService, MasterPreferencesService>();
        services.AddScoped<IRoleWriteService, RoleWriteService>();
        services.AddSingleton(configuration.GetSection("Idp").Get<IdpConfiguration>() ?? new IdpConfiguration());
        services.AddSingleton<EVVIVIO.Master.BusinessLogic.RuntimeContext>();
        return services;
    }
}
