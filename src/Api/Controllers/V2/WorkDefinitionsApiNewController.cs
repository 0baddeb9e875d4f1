/*
 * Serves the version 2.0 HTTP endpoints under api/v2/works for listing, reading, creating,
 * updating and deleting work definitions, and for starting and stopping them. Request bodies and
 * queries are mapped with AutoMapper into service models, passed to the definition list service or
 * the user works service, and the results are mapped back into response types. Create and update
 * check access groups and validate before anything is written. The three start and stop actions
 * first go through one shared check that loads the definition and authorizes the caller against
 * that definition object.
 */
using Asp.Versioning;
using AutoMapper;
using FluentValidation;
using Master.Api.Extensions;
using Master.Attributes;
using Master.Models.ApiModels.Tasks.Request;
using Master.Models.ApiModels.TasksApi;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.SerializationTypes;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.Works;
using EVVIVIO.Master.Contracts.Responses.V2.Works;
using System.Threading;

namespace Master.Api.Controllers.V2;

/// <summary>
/// API controller for Task management (V2)
/// </summary>
[ApiVersion("2.0")]
[ApiController]
[AuditDisplayName(Sections.DashboardWorks)]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<WorkDefinitionsApiNewController>))]
[ApiAudit(Sections.WorkDefinitions)]
[Route("api/v{version:apiVersion}/works")]
public class WorkDefinitionsApiNewController : AbstractApiController, IMasterTaskService
{
    /// <summary>
    /// Handles every lookup and every create, update and delete of definitions. The start and stop
    /// calls go to the works service below instead.
    /// </summary>
    private readonly IWorkDefinitionListService _workDefinitionListService;
    private readonly IUserWorksService _workService;
    private readonly IAuthorizationService _authorizationService;
    private readonly IMapper _mapper;
    /// <summary>
    /// One validator checks both the create and the update bodies.
    /// </summary>
    private readonly IValidator<WorkDefinitionApiModel> _validator;
    /// <summary>
    /// Used only by StartWithParameters, which reports failures in its own shape rather than
    /// through the audited bad-request helper.
    /// </summary>
    private readonly IValidator<TaskParametersRequest> _taskParametersValidator;
    private readonly ILogger<WorkDefinitionsApiNewController> _logger;

    protected override Sections Section => Sections.DashboardWorks;

    /// <summary>
    /// The access group, audit, user and feature manager services go only to the base class; this
    /// class keeps none of them.
    /// </summary>
    public WorkDefinitionsApiNewController(
        IWorkDefinitionListService workDefinitionListService,
        IUserWorksService workService,
        IAccessGroupsService accessGroupsService,
        IAuthorizationService authorizationService,
        IAuditService auditService,
        IMasterUser user,
        IFeatureManager featureManager,
        IMapper mapper,
        IValidator<WorkDefinitionApiModel> validator,
        IValidator<TaskParametersRequest> taskParametersValidator,
        ILogger<WorkDefinitionsApiNewController> logger)
        : base(auditService, accessGroupsService, user, featureManager)
    {
        _workDefinitionListService = workDefinitionListService;
        _workService = workService;
        _authorizationService = authorizationService;
        _mapper = mapper;
        _validator = validator;
        _taskParametersValidator = taskParametersValidator;
        _logger = logger;
    }

    /// <summary>
    /// List work definitions
    /// </summary>
    [HttpGet]
    [PermissionAuthorize(PermissionEnum.ReadWorks)]
    [ProducesResponseType(typeof(WorkListResponse), 200)]
    public async Task<IActionResult> List([FromQuery] WorkDefinitionListRequest request)
    {
        // Binding errors are returned through the audited bad-request path, recorded under the
        // action name "List".
        if (!ModelState.IsValid)
        {
            return await ReturnBadRequestAuditAsync(nameof(List), GetValidationErrors());
        }

        var filter = _mapper.Map<WorkDefinitionListFilter>(request);
        
        // The list service gets an empty collection and fixed bounds of 0 and int.MaxValue rather
        // than values from the request. The response wraps only result.Items.
        var result = await _workDefinitionListService.ListAsync(filter, [], 0, int.MaxValue, hasOverridenSorting: false);
        
        var response = _mapper.Map<List<WorkListResponseItem>>(result.Items);
        
        return Ok(new WorkListResponse(response));
    }

    /// <summary>
    /// Get work definition by ID
    /// </summary>
    [HttpGet("{id}")]
    [PermissionAuthorize(PermissionEnum.ReadWorks)]
    [ProducesResponseType(typeof(WorkDetailsResponse), 200)]
    public async Task<IActionResult> GetById([BindRequired] long id)
    {
        var workDefinition = await _workDefinitionListService.GetModelByIdAsync(id);
        var response = _mapper.Map<WorkDetailsResponse>(workDefinition);
        
        return Ok(response);
    }


    /// <summary>
    /// Create new work definition
    /// </summary>
    [HttpPost]
    [PermissionAuthorize(PermissionEnum.CreateWorks)]
    [ApiAudit(changedObjectTemplate: "{Locals[\"createdId\"]}")]
    public async Task<IActionResult> Create([FromBody] WorkDefinitionCreateRequest request, string? fields)
    {
        // The access group named in the body is checked before anything else, so a caller without
        // rights never reaches validation.
        await BaseRequestValidationAsync(PermissionEnum.CreateWorks, LoggableAction.Create, request.AccessGroupId);
        
        // A ProjectId of 0 is the numeric default when the field is omitted, so it is treated as
        // not set.
        if (request.ProjectId == 0)
        {
            return await ReturnBadRequestAuditAsync(LoggableAction.Create, "ProjectId is not defined");
        }

        var validationResult = await _validator.ValidateAsync(request);
        if (!validationResult.IsValid)
        {
            // All validator messages are joined into one string, for example "Name is required,
            // Code is too long".
            return await ReturnBadRequestAuditAsync(LoggableAction.Create, string.Join(", ", validationResult.Errors.Select(x => x.ErrorMessage)));
        }
        
        var model = _mapper.Map<WorkDefinitionModel>(request);
        var createdId = await _workDefinitionListService.CreateAsync(model);
        
        // The new record is read back by its id so the response shows the stored state rather than
        // the request.
        var createdWorkDefinition = await _workDefinitionListService.GetModelByIdAsync(createdId.Value);
        var response = _mapper.Map<WorkDetailsResponse>(createdWorkDefinition);
        
        SetCreatedLocations(createdId, "works", "workDefinitions");
        // The key "createdId" must match the Locals entry in this action's ApiAudit template for
        // the audit record to get the new id.
        AuditVar(createdId, "createdId");
        
        return response.CreatedResponse(fields);
    }

    /// <summary>
    /// Update existing work definition
    /// </summary>
    [HttpPut("{id}")]
    [PermissionAuthorize(PermissionEnum.UpdateWorks)]
    public async Task<IActionResult> Update([BindRequired] long id, [FromBody] WorkDefinitionUpdateRequest request)
    {
        // The access group stored under id and the one from the body are both checked, so the
        // caller needs rights to the group being written and the group the definition belongs to.
        var existing = await _workDefinitionListService.GetModelByIdAsync(id);
        await BaseRequestValidationAsync(PermissionEnum.UpdateWorks, LoggableAction.Update, existing.AccessGroupId);
        await BaseRequestValidationAsync(PermissionEnum.UpdateWorks, LoggableAction.Update, request.AccessGroupId);
        
        // Both access-group checks run before this check, so an unauthorized caller gets the
        // permission failure, not a validation message.
        if (request.ProjectId == 0)
        {
            return await ReturnBadRequestAuditAsync(LoggableAction.Update, "ProjectId is not defined");
        }

        var validationResult = await _validator.ValidateAsync(request);
        if (!validationResult.IsValid)
        {
            return await ReturnBadRequestAuditAsync(LoggableAction.Update, string.Join(", ", validationResult.Errors.Select(x => x.ErrorMessage)));
        }
        
        var model = _mapper.Map<WorkDefinitionModel>(request);
        // The route id overwrites any id produced by the mapping, so the body cannot redirect the
        // update to another record.
        model.Id = id;
        await _workDefinitionListService.UpdateAsync(model);
        
        return Ok();
    }

    /// <summary>
    /// Delete work definition
    /// </summary>
    [HttpDelete("{id}")]
    [PermissionAuthorize(PermissionEnum.DeleteWorks)]
    [ApiAudit(changedObjectNameTemplate: "{Locals[\"objName\"]}")]
    public async Task<IActionResult> Delete([BindRequired] long id)
    {
        // The name is read before the record is deleted further down and is stored under
        // "objName", the key this action's ApiAudit template reads.
        AuditVar(await GetObjectNameByIdAsync(id.ToString()), "objName");
        var existing = await _workDefinitionListService.GetModelByIdAsync(id);
        // Permission is checked against the access group stored on the existing definition, not
        // against anything the caller sends.
        await CheckPermissionAsync(existing.AccessGroupId, PermissionEnum.DeleteWorks, LoggableAction.Delete);

        var res = await _workDefinitionListService.DeleteByIdAsync(id);
        // When the delete result reports dependencies, the method throws instead of returning a
        // status code.
        if (res.HasAnyDependencies)
        {
            throw new ReferencesFoundException();
        }
        return Ok();
    }

    [HttpPost("start/{id}")]
    [ProducesResponseType(typeof(StartTaskResponse), 200)]
    [PermissionAuthorize(PermissionEnum.DispatcherStartWork)]
    [ApiAudit(action: LoggableAction.Start)]
    public async Task<IActionResult> Start([BindRequired] long id)
    {
        // Throws before any work is launched if the definition is missing or the caller lacks
        // execute rights on it.
        await CheckExecutePermissionsAsync(id);
        
        // The definition is loaded again here only to put its WorkQueueId in the response.
        var workDefinition = await _workDefinitionListService.GetDefinitionByIdAsync(id);
        // CancellationToken.None is passed, so an aborted HTTP request does not cancel the launch.
        // StartWithParameters passes the request token instead.
        var start = await _workService.StartWorkAsync(new WorkLaunchModel
        {
            WorkDefinitionId = id,
            StartType = StartType.Manual,
            ValidateResources = true,
        }, CancellationToken.None);

        var status = start.WorkItemStartStatus;
        // The response carries the start status, that status's description text, the definition's
        // queue id and the new work item id.
        var response = new StartWorkItemResponse(status, status.GetDescription(), workDefinition.WorkQueueId, start.WorkItemId);
        return Ok(response);
    }

    /// <summary>
    /// Start work definition with parameters (sendParams)
    /// </summary>
    [HttpPost("start/{id}/with-parameters")]
    [ProducesResponseType(typeof(StartWorkItemResponse), 200)]
    [ProducesResponseType(404)] // When WorkDefinition not found
    [ProducesResponseType(400)] // When validation fails
    [PermissionAuthorize(PermissionEnum.DispatcherStartWork)]
    [ApiAudit(action: LoggableAction.Start)]
    public async Task<IActionResult> StartWithParameters(
        [BindRequired] long id,
        [FromBody] TaskParametersRequest request,
        CancellationToken cancellationToken = default)
    {
        // 1. Model validation
        if (!ModelState.IsValid)
        {
            // Binding errors are joined with "; " and logged together with the request object.
            _logger.LogWarning("Validation error: {Errors}. Request: {@Request}", 
                string.Join("; ", ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage)), 
                request);
            
            // Unlike List, this returns ModelState directly and does not go through the audited
            // bad-request helper.
            return BadRequest(ModelState);
        }

        // 2. Explicit validation through FluentValidation
        var validationResult = await _taskParametersValidator.ValidateAsync(request, cancellationToken);
        if (!validationResult.IsValid)
        {
            _logger.LogWarning("TaskParameters validation failed: {Errors}. Request: {@Request}", 
                string.Join("; ", validationResult.Errors.Select(x => x.ErrorMessage)), 
                request);
            
            // Each failure is returned as a property name and message pair, so the client can tell
            // which field failed.
            return BadRequest(validationResult.Errors.Select(x => new { PropertyName = x.PropertyName, ErrorMessage = x.ErrorMessage }));
        }

        // 3. Permission check
        await CheckExecutePermissionsAsync(id);
        
        // 4. Get WorkDefinition
        var workDefinition = await _workDefinitionListService.GetByIdAsync(id);

        // 5. Map parameters
        var paramsToSend = _mapper.Map<ParamsForSend>(request);

        // 6. Start work with parameters
        var start = await _workService.StartWorkAsync(new WorkLaunchModel
        {
            WorkDefinitionId = id,
            StartType = StartType.Manual,
            ValidateResources = true,
            SentParameters = paramsToSend,
        }, cancellationToken);

        var status = start.WorkItemStartStatus;
        var response = new StartWorkItemResponse(
            status, 
            status.GetDescription(), 
            workDefinition.WorkQueueId, 
            start.WorkItemId);

        // Logged only after a start call that returned, with the definition id, the work item id
        // and the status as structured values.
        _logger.LogInformation(
            "Work definition {WorkDefinitionId} started with parameters. WorkItem: {WorkItemId}, Status: {Status}",
            id, start.WorkItemId, status);

        return Ok(response);
    }

    /// <summary>
    /// Stop work item by definition ID
    /// </summary>
    [HttpPost("stop/{id}")]
    [ProducesResponseType(typeof(StartTaskResponse), 200)]
    [PermissionAuthorize(PermissionEnum.DispatcherStartWork)]
    [ApiAudit(action: LoggableAction.Stop)]
    public async Task<IActionResult> Stop([BindRequired] long id)
    {
        // The same execute check as Start, after which the definition id itself is handed to
        // StopAsync.
        await CheckExecutePermissionsAsync(id);
        await _workService.StopAsync(id);
        return Ok();
    }

    /// <summary>
    /// Checks the caller before a definition is executed. A missing definition raises
    /// ItemNotFoundException. Otherwise it runs resource-based authorization on the loaded
    /// definition with a requirement named by the enum text "DispatcherStartWork", and raises
    /// NotAuthorizedException on failure. This runs in addition to the PermissionAuthorize
    /// attribute on each action, so the caller must also hold the right for this particular
    /// definition.
    /// </summary>
    private async Task CheckExecutePermissionsAsync(long workDefinitionId)
    {
        var workDefinition = await _workDefinitionListService.GetDefinitionByIdAsync(workDefinitionId)
                             ?? throw new ItemNotFoundException($"Could not find any work by Id: {workDefinitionId}");

        var authorization = await _authorizationService.AuthorizeAsync(User, workDefinition,
            new PermissionRequirement(PermissionEnum.DispatcherStartWork.ToString()));

        if (!authorization.Succeeded)
        {
            throw new NotAuthorizedException("A user has no permission to execute the WorkDefinition");
        }
    }

    /// <summary>
    /// Gives the audit layer an object name. A null, empty or whitespace id returns null, and a
    /// definition that cannot be found also yields null. The id is parsed with long.Parse, so text
    /// that is not a number throws. The only call in this class passes id.ToString() of a long,
    /// which always parses.
    /// </summary>
    public override async Task<string> GetObjectNameByIdAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }
        
        var definition = await _workDefinitionListService.GetByIdAsync(long.Parse(id), true);
        return definition?.Name;
    }
}
