/*
 * Registers the application's FluentValidation validators in the dependency injection container,
 * all with a scoped lifetime so each request scope gets its own instances. Most are bound to
 * IValidator<T> for the model they check, which lets consumers resolve a validator by model type.
 * A few are registered only as their concrete class and can be obtained only by asking for that
 * class. Calling this once at startup is enough; a second call adds duplicate entries, and a
 * single resolve then returns the last one.
 */
using Master.Models.IdentityModel;
using Master.Models.Validators;
using Master.Models.Validators.RpaParameters;
using Master.ViewModels;
using Master.ViewModels.Agents;
using Master.ViewModels.Data;
using Master.ViewModels.WorkDefinitions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using Master.ApiModels;
using Master.ApiModels.QueuesApi;
using Master.ViewModels.DataQueues;
using DataQueueModelCreate = EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues.DataQueueModelCreate;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;
using Master.Models.ApiModels.Tasks.Request;
using Microsoft.Extensions.DependencyInjection;
using FluentValidation;
using Master.Models.InputModels;
using Master.ViewModels.WorkQueues;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.EventHandling.Contracts.Models;
using EVVIVIO.RPA.Contracts.SignalR.Model.AgentHub.Request;
using Master.Models.EventHandling.Request;
using EVVIVIO.Master.Contracts.Requests.V2.DataQueueItems;
using Master.Hubs.Validators;

namespace Master.Services.Extensions
{
    public static class ValidationServicesExtension
    {
        /// <summary>
        /// Add validation services
        /// </summary>
        public static void AddValidationServices(
            this IServiceCollection services)
        {
            // Registered without an interface, so code must request MailValidator itself.
            services.AddScoped<MailValidator>();

            // Create and edit variants of a model are distinct types, each with its own validator,
            // so create and edit rules can differ.
            services.AddScoped<IValidator<AgentViewModelCreate>, AgentViewModelCreateValidator>();
            services.AddScoped<IValidator<AgentViewModelEdit>, AgentViewModelEditValidator>();

            services.AddScoped<IValidator<ProjectViewModelCreate>, ProjectViewModelCreateValidator>();

            services.AddScoped<IValidator<ProjectVersionViewModelCreate>, ProjectVersionViewModelCreateValidator>();

            services.AddScoped<IValidator<ProjectTemplateViewModelCreate>, ProjectTemplateViewModelCreateValidator>();
            services.AddScoped<IValidator<ProjectTemplateVersionModel>, ProjectTemplateVersionModelValidator>();

            services.AddScoped<IValidator<RpaParameterViewModel>, RpaParameterViewModelValidator>();
            services.AddScoped<IValidator<RpaParameterViewModelCreate>, RpaParameterViewModelCreateValidator>();
            services.AddScoped<IValidator<RpaParameterViewModelEdit>, RpaParameterViewModelEditValidator>();

            // DataQueueModelCreate resolves to the business-logic model named by the using alias
            // at the top of the file, so validators for other types with the same name are not
            // affected.
            services.AddScoped<IValidator<DataQueueModelCreate>, DataQueueModelCreateValidator>();
            services.AddScoped<IValidator<RobotLicenseBatchInputModel>, RobotLicenseBatchInputModelValidator>();
            
            services.AddScoped<IValidator<DependencyModelNew>, DependencyModelValidator>();
            services.AddScoped<IValidator<DependencyVersionModelNew>, DependencyVersionValidator>();

            services.AddScoped<IValidator<WarehouseSettingViewModelCreate>, WarehouseSettingViewModelCreateValidator>();
            // Generic validators are closed over the concrete view model here, so an IValidator
            // request for any other model type will not find this registration.
            services.AddScoped<IValidator<WorkDefinitionViewModel>, WorkDefinitionViewModelValidator<WorkDefinitionViewModel>>();
            services.AddScoped<IValidator<WorkDefinitionViewModelDelete>, WorkDefinitionViewModelDeleteValidator>();
            
            services.AddScoped<IValidator<WorkQueueViewModel>, WorkQueueModelValidator<WorkQueueViewModel>>();
            
            // Password change input gets its own validator, separate from the user create and edit
            // validators registered further down.
            services.AddScoped<IValidator<ChangePasswordModel>, ChangePasswordModelValidator>();

            services.AddScoped<IValidator<AttachExsistFileToQueueItemRequest>, AttachExsistFileToQueueItemRequestValidator>();
            services.AddScoped<IValidator<DeleteAttachmentFileRequest>, DeleteAttachmentFileRequestValidator>();

            // These mail settings validators, like the Api.Validators ones below that have no
            // interface, are registered by concrete type only, so callers must request the class
            // itself.
            services.AddScoped<MailAccessSettingsModelValidator>();
            services.AddScoped<MailProtocolSettingsModelValidator>();
            services.AddScoped<MailProtocolCredentialsSettingsModelValidator>();
            services.AddScoped<Office365SettingsModelValidator>();

            services.AddScoped<IValidator<MailAccountSettingsViewModel>, MailAccountSettingsViewModelValidator>();
            services.AddScoped<Api.Validators.MailAccountSettingsProtocolValidator>();
            services.AddScoped<Api.Validators.MailProtocolApiModelCredentialsValidator>();
            services.AddScoped<Api.Validators.MailAccountApiModelCredentialsValidator>();
            services.AddScoped<Api.Validators.ExtendedSettingsApiModelValidator>();
            services.AddScoped<IValidator<MailAccountApiModel>, Api.Validators.MailAccountApiModelValidator>();

            services.AddScoped<IValidator<SetMaintenanceModeRequest>, SetMaintenanceModeRequestValidator>();
            services.AddScoped<IValidator<TaskParametersRequest>, TaskParametersRequestValidator>();

            services.AddScoped<IValidator<ActiveDirectorySettingsViewModel>, ActiveDirectorySettingsViewModelValidator>();

            services.AddScoped<IValidator<ScheduleDefinitionApiModel>, Api.Validators.ScheduleDefinitionValidator>();
                        
            services.AddScoped<IValidator<WorkDefinitionApiModel>, Api.Validators.WorkDefinitionValidator>();

            services.AddScoped<IValidator<RpaParameterApiModel>, Api.Validators.RpaParameterApiModelValidator>();
            services.AddScoped<IValidator<ProjectModelNew>, Api.Validators.ProjectModelNewValidator>();
            services.AddScoped<IValidator<ProjectModelEdit>, Api.Validators.ProjectModelEditValidator>();

            services.AddScoped<IValidator<EventTypeCreateRequest>, Api.Validators.EventTypeCreateRequestValidator>();
            services.AddScoped<IValidator<EventTypeUpdateRequest>, Api.Validators.EventTypeUpdateRequestValidator>();
            services.AddScoped<IValidator<EventEmitRequest>, Api.Validators.EventEmitRequestValidator>();
            services.AddScoped<IValidator<EventSubscriptionCreateRequest>, Api.Validators.EventSubscriptionCreateRequestValidator>();
            services.AddScoped<IValidator<EventSubscriptionUpdateRequest>, Api.Validators.EventSubscriptionUpdateRequestValidator>();

            // Bound to the IUserModel interface, so only a request for IValidator<IUserModel>
            // finds it; the edit models below have their own registrations.
            services.AddScoped<IValidator<IUserModel>, UserInputModelValidator>();
            services.AddScoped<IValidator<UserEditModel>, UserEditModelValidator>();
            services.AddScoped<IValidator<UserEditFromProfileModel>, UserEditFromProfileModelValidator>();

            // The activity state type is written fully qualified because its namespace is not
            // among the usings.
            services.AddScoped<IValidator<Store.WorkflowCanvasUseCase.Models.ActivityState>, WorkflowActivityCommonValidator>();

            // The API and hub clone requests are separate model types, so each needs its own
            // validator registration.
            services.AddScoped<IValidator<DataQueueItemCloneRequest>, Master.Api.Validators.DataQueueItemCloneRequestValidator>();
            services.AddScoped<IValidator<DataQueueItemCloneHubRequest>, DataQueueItemCloneHubRequestValidator>();

            // Role model validation in all scenarios
            services.AddScoped<IValidator<RoleInputModel>, RoleInputModelValidator>();
        }
    }
}
