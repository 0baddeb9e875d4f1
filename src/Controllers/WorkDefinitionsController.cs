/*
 * Serves the work definition pages, which the audit texts call tasks: a grid with paged JSON rows
 * and CSV export, create, details, edit and delete forms, manual start and stop, and htmx
 * endpoints that return Razor components to redraw parts of the form. Every form view is filled by
 * PrepareSelectListData before rendering, including when a failed post re-renders the form. That
 * helper and the htmx endpoints draw their lookup data from the same htmx data service. Posted
 * forms follow one order: run the FluentValidation validator, clear ModelState, copy in the
 * validator errors, then map to a WorkDefinitionModel and persist. Most actions write an audit
 * record through the base class, and queue cancellation gets an extra record written directly.
 */
using AutoMapper;
using FluentValidation;
using Master.Filters;
using Master.Models.WorkDefinitions.Request;
using Master.Models.WorkDefinitions.Response;
using Master.Pages.WorkDefinitions.Components;
using Master.Pages.WorkDefinitions.Responses;
using Master.Services;
using Master.Services.Extensions;
using Master.Services.Htmx;
using Master.Services.Presentation;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Master.ViewModels.Data;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.SerializationTypes;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using WorkDefinition = EVVIVIO.Master.Common.Models.Entities.WorkDefinition;
using StatusLog = EVVIVIO.Master.Common.Enums.StatusLog;
using DataType = EVVIVIO.Master.Common.Models.Enums.DataType;

namespace Master.Controllers;

/// <summary>
/// Exceptions not handled inside an action reach this filter, such as those rethrown by List,
/// ExportToCsv and the concurrency branch of Edit. TypeFilter builds the filter with its
/// constructor dependencies resolved from dependency injection.
/// </summary>
[TypeFilter(typeof(CommonExceptionFilter<WorkDefinitionsController>))]
public class WorkDefinitionsController : AbstractTabulatorController, IPresentationController
{
    /// <summary>
    /// Index also uses this value, through ToString(), as the key for the stored table settings.
    /// </summary>
    protected override Sections Section => Sections.WorkDefinitions;

    private readonly ILogger<WorkDefinitionsController> _logger;
    private readonly IWorkDefinitionListService _workDefinitionListService;
    private readonly IUserWorksService _workService;
    private readonly IRpaParameterService _rpaParameterService;
    private readonly IProjectService _projectService;
    private readonly IEvvivioProjectService _evvivioProjectService;
    private readonly IAccessGroupsService _accessGroupsService;
    private readonly IAccessGroupSelectListsService _accessGroupSelectListsService;
    /// <summary>
    /// Supplies the lookup data that PrepareSelectListData and the htmx component endpoints both
    /// use, so the full form and its partial redraws list the same options.
    /// </summary>
    private readonly IWorkDefinitionHtmxDataService _htmxDataService;
    private readonly ITableSettingsService _tableSettingsService;
    /// <summary>
    /// Gives the localized CSV column text and the labels of the logging mode dropdown.
    /// </summary>
    private readonly IStringLocalizer<Shared.SharedResource> _sharedLocalizer;
    /// <summary>
    /// Used on both the create model and the edit model, since both are validated as
    /// WorkDefinitionViewModel.
    /// </summary>
    private readonly IValidator<WorkDefinitionViewModel> _validator;

    /// <summary>
    /// Several dependencies, including the access groups service, go to the base class as well as
    /// into fields here, because base helpers such as AddAuditRecord and
    /// IsDisableEditViewModelAsync rely on them.
    /// </summary>
    public WorkDefinitionsController(
        IStringLocalizer<WorkDefinitionsController> localizer,
        ILogger<WorkDefinitionsController> logger,
        IAuditService auditService,
        ISettingsService settingsService,
        IMasterUser user,
        IWorkDefinitionListService workDefinitionListService,
        IUserWorksService workService,
        IRpaParameterService rpaParameterService,
        IProjectService projectService,
        IEvvivioProjectService evvivioProjectService,
        IMapper mapper,
        IValidator<WorkDefinitionViewModel> validator,
        IAccessGroupsService accessGroupsService,
        IAccessGroupSelectListsService accessGroupSelectListsService,
        IWorkDefinitionHtmxDataService htmxDataService,
        ITableSettingsService tableSettingsService,
        IAuthorizationService authorizationService,
        IStringLocalizer<Shared.SharedResource> sharedLocalizer) 
        : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService, authorizationService)
    {
        _logger = logger;
        _workDefinitionListService = workDefinitionListService;
        _workService = workService;
        _rpaParameterService = rpaParameterService;
        _projectService = projectService;
        _evvivioProjectService = evvivioProjectService;
        _validator = validator;
        _accessGroupsService = accessGroupsService;
        _accessGroupSelectListsService = accessGroupSelectListsService;
        _htmxDataService = htmxDataService;
        _tableSettingsService = tableSettingsService;
        _sharedLocalizer = sharedLocalizer;
    }

    [PermissionAuthorize(PermissionEnum.TasksIndex)]
    public async Task<IActionResult> Index()
    {
        // The read is audited before anything is loaded, so opening the page is logged even if a
        // later step throws.
        await AddAuditRecord(LoggableAction.Read);
        
        // PrepareVM gets an empty sequence, so the page is rendered with no rows; List returns the
        // rows.
        var viewModel = PrepareVM(new List<IndexViewModel>().AsQueryable());
        // If no table settings are stored, the null-conditional leaves SuccessPeriod null rather
        // than throwing.
        viewModel.SuccessPeriod = (await _tableSettingsService.ListTableSettingsAsync(Section.ToString()))?.SuccessPeriod;
        
        return View(viewModel);
    }
    
    /// <summary>
    /// Passes the grid's filters, sorters and Skip/Take window to the list service and wraps the
    /// page with the requested Size and the maintenance flag. showDefault is false unless the
    /// request binds it.
    /// </summary>
    [HttpPost]
    [PermissionAuthorize(PermissionEnum.TasksIndex)]
    public async Task<WorkDefinitionListResponse> List(WorkDefinitionListRequest request, bool showDefault = false)
    {
        try
        {
            var workDefinitionListResult = await _workDefinitionListService.UiListAsync(
                request.FiltersSet,
                request.Sorters,
                request.Skip,
                request.Take,
                showDefault);

            // Maintenance mode is read on every call, so each grid refresh shows the current
            // setting.
            var maintenanceMode = await _settingsService.GetMaintenanceModeAsync();
            
            return new WorkDefinitionListResponse(workDefinitionListResult, request.Size,
                maintenanceMode.IsMaintenanceModeActivated());
        }
        catch (Exception e)
        {
            // The error is logged here and rethrown with `throw;`, which keeps the original stack
            // trace for the exception filter.
            _logger.LogError(e, "WorkDefinitionList error");
            throw;
        }
    }

    /// <summary>
    /// The int:min(1) constraint means an id of 0, a negative id or a non-number never matches this
    /// route, so the action never runs for them.
    /// </summary>
    [HttpGet("{controller}/GetWorkDefinitionAgents/{id:int:min(1)}")]
    [PermissionAuthorize(PermissionEnum.TasksIndex)]
    public async Task<IActionResult> GetWorkDefinitionAgents(long id)
    {
        var agents = await _workDefinitionListService.GetWorkDefinitionAgents(id);

        return new JsonResult(agents);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.TasksIndex)]
    public async Task<IActionResult> ExportToCsv(
        WorkDefinitionListRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // The limit is read before any headers are written, so a failure here still lets a
            // normal error response go out.
            var csvExportLimit = await GetEffectiveCsvExportLimitAsync();
            await AddAuditRecord(LoggableAction.Read, null, "WorkDefinitions - export to CSV");
            // Headers are set before streaming starts, because the body is written straight to
            // Response and headers can no longer change once it begins.
            Response.Headers.Append("Content-Disposition", "attachment; filename=" + "WorkDefinitions.csv");
            Response.Headers.Append("Content-Type", "text/csv");

            // One column per selector, in this order. Line endings are stripped from Description
            // so each record stays on one CSV line. The agent group count goes into the localized
            // format string as an argument. A null Queue, Status, StatusTime or AccessGroup
            // becomes an empty string.
            await StreamCsvResponseAsync(
                _workDefinitionListService.StreamAsync(request.FiltersSet, request.Sorters, false), 
                cancellationToken, 
                csvExportLimit,
                w => w.Name,
                w => w.Description?.ReplaceLineEndings("") ?? string.Empty,
                w => _sharedLocalizer["WorkDefinition_AgentGroupsCount", w.RelatedAgentGroupCount],
                w => w.Project.Name,
                w => w.Queue is not null ? w.Queue.Name : string.Empty,
                w => w.Success.ToString(),
                w => w.Status?.ToString() ?? string.Empty,
                w => w.StatusTime?.ToString() ?? string.Empty,
                w => w.AccessGroup?.Name ?? string.Empty);
            
            // The CSV body has already been written, so an EmptyResult keeps MVC from writing
            // anything after it.
            return new EmptyResult();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "WorkDefinitionList error");
            throw;
        }
    }
   
    [PermissionAuthorize(PermissionEnum.TasksNew)]
    public async Task<IActionResult> Create()
    {
        var model = new WorkDefinitionViewModelCreate();
        // The dropdowns are built for the TasksNew permission, so the access groups offered are
        // those the user may create in.
        await PrepareSelectListData(model, PermissionEnum.TasksNew);
        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.TasksNew)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(WorkDefinitionViewModelCreate model)
    {
        // The opening brace after this line only scopes the block; the validation and save steps
        // sit inside it.
        var validationResult = await _validator.ValidateAsync(model);
        {
            // Clearing ModelState drops model-binding errors, so from here on only the validator's
            // errors decide ModelState.IsValid.
            ModelState.Clear();
            if (!validationResult.IsValid)
            {
                validationResult.Errors.ForEach(p => ModelState.AddModelError(p.PropertyName, p.ErrorMessage));
            }

            if (ModelState.IsValid)
            {
                try
                {
                    var workDefinitionModel = Mapper.Map<WorkDefinitionModel>(model);

                    // CreateAsync returns the new id, which the audit record then uses.
                    var newTaskId = await _workDefinitionListService.CreateAsync(workDefinitionModel);
                    
                    // The access group is looked up only when one was chosen. With none, null goes
                    // to GetSelectedGroupString for the audit text.
                    var accessGroup = workDefinitionModel.AccessGroupId.HasValue
                        ? await _accessGroupsService.FindAsync(workDefinitionModel.AccessGroupId.Value)
                        : null;
                    
                    await AddAuditRecord(
                        LoggableAction.Add, 
                        newTaskId, 
                        $"Task was created successfully. {GetSelectedGroupString(accessGroup)}",
                        workDefinitionModel.Name);
                    
                    // Redirecting after a successful post means a browser refresh does not submit
                    // the form again.
                    return RedirectToAction(nameof(Index));
                }
                catch (DbUpdateException)
                {
                    // A database failure becomes a form-level error, and control falls through to
                    // re-render the form with the user's input.
                    ModelState.AddModelError(string.Empty, Localizer["DbUpdateExceptionMessage"]);
                }
            }
        }

        // Reached on validation failure and on a database error. The collected error messages are
        // audited with a null id because nothing was created.
        await AddAuditRecord(LoggableAction.Add, null, CollectStateErrorMessages());

        // Select lists are not posted back, so they must be rebuilt before the form is shown
        // again.
        await PrepareSelectListData(model, PermissionEnum.TasksNew);

        return View(model);
    }

    [HttpGet]
    [PermissionAuthorize(PermissionEnum.TasksIndex)]
    public async Task<IActionResult> Details(int id)
    {
        WorkDefinitionViewModelDetails model;

        try
        {
            var workDefinition = await _workDefinitionListService.GetByIdAsync(id);

            // A soft-deleted record is treated like a missing one. The catch below also covers a
            // service that throws ItemNotFoundException instead of returning null.
            if (workDefinition is null || workDefinition.IsDeleted)
            {
                return NotFound();
            }

            // The view uses this flag to decide whether fields are disabled, checked against the
            // record's access group and TasksIndex.
            ViewBag.IsDisabled = await IsDisableEditViewModelAsync(
                workDefinition.AccessGroupId, PermissionEnum.TasksIndex);

            model = Mapper.Map<WorkDefinitionViewModelDetails>(workDefinition);
            await PrepareSelectListData(model, PermissionEnum.TasksIndex);
        }
        catch (NotAuthorizedException)
        {
            return Forbid();
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }

        // The read is audited after the try block, so only views that were actually shown are
        // logged.
        await AddAuditRecord(LoggableAction.Read, model.Id, $"WorkDefinition \"{model.Name}\" was read", model.Name);

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.TasksIndex)]
    public async Task<IActionResult> Edit(int id)
    {
        WorkDefinitionViewModelEdit model;

        try
        {
            var workDefinition = await _workDefinitionListService.GetByIdAsync(id);

            if (workDefinition is null || workDefinition.IsDeleted)
            {
                return NotFound();
            }

            // Same flow as Details, but the disabled state is checked against TasksEdit, so a user
            // who can only view gets the form in its disabled state.
            ViewBag.IsDisabled = await IsDisableEditViewModelAsync(
                workDefinition.AccessGroupId, PermissionEnum.TasksEdit);

            model = Mapper.Map<WorkDefinitionViewModelEdit>(workDefinition);
            await PrepareSelectListData(model, PermissionEnum.TasksEdit);
        }
        catch (NotAuthorizedException)
        {
            return Forbid();
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }

        await AddAuditRecord(LoggableAction.Read, model.Id, $"WorkDefinition \"{model.Name}\" was read", model.Name);

        return View(model);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.TasksEdit)]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(int id, WorkDefinitionViewModelEdit model)
    {
        // id check here because id can be changed by postman request, for example
        if (id != model.Id || model.IsDeleted)
        {
            // A posted model that says it is deleted is also refused before validation or any
            // database work.
            return NotFound();
        }

        {
            // Same validate, clear and copy order as in Create, so only validator errors decide
            // whether the update proceeds.
            var validationResult = await _validator.ValidateAsync(model);
            ModelState.Clear();

            if (!validationResult.IsValid)
            {
                validationResult.Errors.ForEach(p => ModelState.AddModelError(p.PropertyName, p.ErrorMessage));
            }

            if (ModelState.IsValid)
            {
                {
                    // Mapping happens before the try, so a mapping failure is not turned into a
                    // form error by the catches below.
                    var workDefinitionModel = Mapper.Map<WorkDefinitionModel>(model);

                    try
                    {
                        // The stored record is loaded before UpdateAsync so the audit text can
                        // compare the old access group with the new one. After the update this
                        // comparison would be lost.
                        var workDefinition = await _workDefinitionListService.GetByIdAsync(model.Id);
                        var accessGroupAfter = model.AccessGroupId.HasValue
                            ? await _accessGroupsService.FindAsync(model.AccessGroupId.Value)
                            : null;
                        var message = "Task was edited successfully. "
                            + GetChangesString(workDefinition.AccessGroup, accessGroupAfter) 
                            + GetSelectedGroupString(accessGroupAfter);

                        // UpdateAsync reports through HasQueue whether queue items were cancelled
                        // by the change. In that case a separate audit record is added for them.
                        var result = await _workDefinitionListService.UpdateAsync(workDefinitionModel);

                        if (result.HasQueue)
                        {
                            // Written straight to AuditService with the current login, because the
                            // base helper's record is tied to this task, not to the queue items.
                            await AuditService.AddAuditRecord(
                                new AuditRecord(
                                    _currentUser.Login,
                                    LoggableAction.Delete,
                                    "TaskQueueItems",
                                    "TaskQueue items were canceled by changing Task",
                                    string.Empty,
                                    string.Empty,
                                    string.Empty,
                                    string.Empty,
                                    string.Empty,
                                    string.Empty,
                                    string.Empty,
                                    string.Empty,
                                    string.Empty));
                        }

                        await AddAuditRecord(LoggableAction.Update, model.Id, message, model.Name);
                        
                        // A successful edit goes to Details, not Index, so the user sees the saved
                        // record.
                        return RedirectToAction(
                            nameof(Details), 
                            new
                            {
                                id=model.Id
                            });
                    }
                    catch (DbUpdateConcurrencyException exception)
                    {
                        await AddAuditRecord(LoggableAction.Update, model.Id, exception.Message);

                        _logger.LogError(exception, "Task edit error");

                        throw;
                    }
                    catch (DbUpdateException)
                    {
                        ModelState.AddModelError(string.Empty, Localizer["DbUpdateExceptionMessage"]);
                    }
                    catch (RunningTaskEditException)
                    {
                        // Editing a task that is running is refused with a localized form message,
                        // and the form is re-rendered.
                        ModelState.AddModelError(string.Empty, Localizer["RunningTaskEditErrorMessage"].Value);
                    }
                }
            }
        }

        // Reached on every failure path that does not rethrow. The collected ModelState messages
        // go into the audit record.
        await AddAuditRecord(LoggableAction.Update, model.Id, CollectStateErrorMessages());

        // The disabled flag is computed again from the posted AccessGroupId, because ViewBag does
        // not survive the post.
        ViewBag.IsDisabled = await IsDisableEditViewModelAsync(model.AccessGroupId, PermissionEnum.TasksEdit);
        await PrepareSelectListData(model, PermissionEnum.TasksEdit);

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.TasksDelete)]
    [HttpGet]
    public async Task<IActionResult> Delete(int id)
    {
        // Only ItemNotFoundException is handled here, and the model is mapped from whatever the
        // service returns.
        try
        {
            var workDefinition = await _workDefinitionListService.GetByIdAsync(id);
            var model = Mapper.Map<WorkDefinitionViewModelDelete>(workDefinition);

            return View(model);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
    }

    /// <summary>
    /// ActionName("Delete") lets this post share the Delete URL with the confirmation page. The
    /// parameter type tells the two overloads apart.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.TasksDelete)]
    [HttpPost]
    [ActionName("Delete")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(WorkDefinitionViewModelDelete model)
    {
        try
        {
            // The record is loaded first so a missing id returns 404, and so the confirmation
            // model can be rebuilt if deletion is blocked.
            var workDefinition = await _workDefinitionListService.GetByIdAsync(model.Id);

            if (workDefinition is null)
            {
                return NotFound();
            }

            var result = await _workDefinitionListService.DeleteByIdAsync(model.Id);

            // When the service reports dependent workflow schemas, schedulers or event
            // subscriptions, the confirmation page is shown again listing them. No deletion audit
            // record is written in that case.
            if (result.HasAnyDependencies)
            {
                var resModel = Mapper.Map<WorkDefinitionViewModelDelete>(workDefinition);
                resModel.DependentProcesses = result.WorkflowSchemas;
                resModel.DependentSchedulers = result.Schedulers;
                resModel.DependentSubscriptions = result.EventSubscriptions;
                resModel.ErrorMessage = Localizer["DeleteTask"];

                return View("Delete", resModel);
            }

            // The deletion is audited only after the service has reported no dependencies.
            await AddAuditRecord(LoggableAction.Delete, model.Id, "Task was deleted successfully", model.Name);
            
            // As in Edit, cancelled queue items get their own audit record.
            if (result.HasQueue)
            {
                await AuditService.AddAuditRecord(
                    new AuditRecord(
                        _currentUser.Login,
                        LoggableAction.Delete,
                        "TaskQueueItems",
                        "TaskQueue items were canceled by delete Task",
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        string.Empty));
            }
            
            return RedirectToAction(nameof(Index));
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
        catch (DbUpdateException exception)
        {
            _logger.LogError(exception, "Task delete error");

            // On a database error the user is sent back to the GET confirmation page, with Id and
            // ErrorMessage passed as route values.
            return RedirectToAction(nameof(Delete), new { model.Id, ErrorMessage = Localizer["DeleteTask"] });
        }
    }

    /// <summary>
    /// Fills every dropdown of the form model. It is called by Create, Details and Edit on GET and
    /// again on failed posts, so each view always gets complete lists.
    /// </summary>
    private async Task PrepareSelectListData(WorkDefinitionViewModel workDefinitionModel, PermissionEnum permission)
    {
        // All six lookups start before any is awaited. After Task.WhenAll, reading .Result below
        // does not block.
        var accessGroupsTask = GetAvailableAccessGroupsAsync(permission, workDefinitionModel.AccessGroupId);
        var agentGroupsTask = _htmxDataService.GetAgentGroupsAsync();
        var projectsTask = _htmxDataService.GetProjectsAsync();
        var projectVersionsTask = _htmxDataService.GetProjectVersionsAsync(workDefinitionModel.ProjectId);
        var parameterDataTask = _htmxDataService.GetParameterTableDataAsync();
        var workQueuesTask = _htmxDataService.GetWorkQueuesAsync();
    
        await Task.WhenAll(accessGroupsTask, agentGroupsTask, projectsTask, projectVersionsTask, parameterDataTask, workQueuesTask);
    
        workDefinitionModel.AccessGroupsList = accessGroupsTask.Result;
    
        // Each agent group shows as name plus agent count, for example "Build (3)". Its access
        // group ids are comma-joined, for example "1,4". A null AgentGroupIds selects none.
        workDefinitionModel.AgentGroupsSelectList = agentGroupsTask.Result.Select(ag => new AccessGroupSelectListItem
        {
            Value = ag.Id.ToString(),
            Text = $"{ag.Name} ({ag.AgentCount})",
            AccessGroups = string.Join(",", ag.AccessGroupIds),
            Selected = workDefinitionModel.AgentGroupIds?.Contains(ag.Id) ?? false
        }).ToList();

        // AccessGroups is null for a project without an access group.
        workDefinitionModel.ProjectsSelectList = projectsTask.Result.Select(p => new AccessGroupSelectListItem
        {
            Value = p.Id.ToString(),
            Text = p.Name,
            AccessGroups = p.AccessGroupId?.ToString(),
            Selected = p.Id == workDefinitionModel.ProjectId
        }).ToList();

        // The selected version is the one the definition uses, matched on UsedProjectVersionId.
        workDefinitionModel.ProjectVersionsSelectList = projectVersionsTask.Result.Select(v => new AccessGroupSelectListItem
        {
            Value = v.Id.ToString(),
            Text = v.Version,
            Selected = v.Id == workDefinitionModel.UsedProjectVersionId
        }).ToList();

        // The dropdown values are built once and reused, both as the parameter select list and to
        // hydrate each existing parameter row.
        var rpaSelectParameters = parameterDataTask.Result.AvailableParameters.ToDropdownValues();

        workDefinitionModel.RpaParameterSelectList = rpaSelectParameters;

        // Each stored parameter is replaced by a hydrated copy built from the dropdown values and
        // the service's HydratedValues, so the rows show resolved values.
        workDefinitionModel.WorkDefinitionParams = workDefinitionModel.WorkDefinitionParams
            .Select(p => p.ToHydrated(rpaSelectParameters, parameterDataTask.Result.HydratedValues)).ToList();

        workDefinitionModel.WorkQueueSelectList = workQueuesTask.Result.Select(q => new AccessGroupSelectListItem
        {
            Value = q.Id.ToString(),
            Text = q.Name,
            AccessGroups = q.AccessGroupId?.ToString(),
            Selected = q.Id == workDefinitionModel.WorkQueueId
        }).ToList();

        // The current LoggingMode decides which of the three entries is marked selected.
        workDefinitionModel.LoggingMods = CreateLoggingModeSelectList(workDefinitionModel.LoggingMode);
    }

    [PermissionAuthorize(PermissionEnum.TasksIndex)]
    [HttpGet]
    public async Task<IActionResult> GetProjectVersions(int projectId)
    {
        var versions = await _projectService.GetVersionsAsync(projectId);

        // With no versions the action returns JSON null rather than an empty array.
        if (versions.Any())
        {
            return Json(versions.Select(pv => new {Id = pv.Id, Version = pv.Version, ProjectId = pv.ProjectId}).ToList());
        }

        return Json(null);
    }

    /// <summary>
    /// With MVC's default options the Async suffix is dropped from the action name.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.TasksIndex)]
    [HttpGet]
    public async Task<JsonResult> GetProjectParametersAsync(long projectId, long? projectVersionId)
    {
        var project = await _projectService.GetByIdAsync(projectId);

        // A missing version id or 0 means the project's active version is used.
        if (!projectVersionId.HasValue || projectVersionId.Value == 0L)
        {
            projectVersionId = project.ActiveVersion?.Id;
        }

        if (!projectVersionId.HasValue)
        {
            // A 404 with a null body is returned only when no version was given and the project
            // has no active version.
            return new JsonResult(null)
            {
                StatusCode = 404
            };
        }

        var projectVersion = await _projectService.GetVersionAsync(projectVersionId.Value);
        var projectParameters = new EVVIVIO.Master.BusinessLogic.Abstractions.Models.ProjectParametersModel();

        // If the version lookup returns null, an empty ProjectParametersModel is returned with
        // status 200.
        if (projectVersion != null)
        {
            // `await using` disposes the project file once GetParametersAsync has read it.
            await using var file = await _projectService.GetFileAsync(projectVersion);

            projectParameters = await _evvivioProjectService.GetParametersAsync(file, projectVersion.EntryPoint);
        }

        // Returns both the version actually read and the project's active version, so they can be
        // compared.
        return new JsonResult(new
        {
            CurrentProjectVersionId = projectVersionId.Value,
            UsedProjectVersionId = project.ActiveVersion?.Id,
            ProjectParameters = projectParameters
        });
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.TasksStart)]
    public async Task<IActionResult> StartWork(long id)
    {
        // The access-group check runs before the audit record, so a refused start is not logged as
        // initiated.
        await ThrowExceptionIfNotHasExecutePermission(id);

        await AddAuditRecord(LoggableAction.Launched, id, "Task launch was initiated (manually)");
            
        // Manual launches are marked StartType.Manual.
        var launchModel = new WorkLaunchModel
        {
            WorkDefinitionId = id,
            StartType = StartType.Manual
        };
            
        var startResult = await _workService.StartWorkAsync(launchModel);

        // The raw start status, its description text and the new work item id are returned as
        // JSON.
        return new JsonResult(
            new
            {
                startResult.WorkItemStartStatus, 
                startResult.WorkItemId,
                ShowWorkItemStartStatus = startResult.WorkItemStartStatus.GetDescription()
            });
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.TasksStart)]
    public async Task<IActionResult> StopWork(long id)
    {
        // Same check-then-audit order as StartWork, followed by a stop.
        await ThrowExceptionIfNotHasExecutePermission(id);

        await AddAuditRecord(LoggableAction.Stopped, id, "Task stop was initiated (manually)");
            
        await _workService.StopAsync(id);
            
        return Ok();
    }
    
    [HttpPost]
    [PermissionAuthorize(PermissionEnum.TasksStart)]
    public async Task<IActionResult> SoftStopWork(long id)
    {
        await ThrowExceptionIfNotHasExecutePermission(id);

        await AddAuditRecord(LoggableAction.Stopped, id, "Task soft stop was initiated (manually)");
            
        await _workService.SoftStopWorkAsync(id);
            
        // A soft stop returns a localized confirmation text instead of an empty 200.
        return Ok(Localizer["TaskSoftStopWasInitiated"].ToString());
    }

    [HttpPost]
    public async Task<RazorComponentResult> AddParameterRow(
        [FromForm(Name = "AccessGroupId")] long? accessGroupId,
        [FromForm(Name = "WorkDefinitionParams")] List<WorkDefinitionParamViewModel> parameters)
    {
        // Model binding rebuilds the rows from the posted form. An empty row is appended and the
        // whole table is re-rendered, so existing input is kept.
        parameters.Add(WorkDefinitionParamExtensions.CreateEmpty());

        var tableData = await _htmxDataService.GetParameterTableDataAsync();
        var componentModel = ParametersTable.Compose(tableData, parameters, ControllerName, "WorkDefinitionParams", true);
        
        return new RazorComponentResult<ParametersTable>(componentModel);
    }
    
    [HttpPost]
    public async Task<RazorComponentResult> LoadProjectParameters(
        [FromForm(Name = "ProjectId")] long? projectId,
        [FromForm(Name = "UsedProjectVersionId")] long? usedVersionId,
        [FromForm(Name = "AccessGroupId")] long? accessGroupId)
    {
        // With no project selected an empty parameters table is returned.
        if (!projectId.HasValue)
        {
            var fallback = await _htmxDataService.GetParameterTableDataAsync();
            return new RazorComponentResult<ParametersTable>(
                ParametersTable.Compose(fallback, [], ControllerName, "WorkDefinitionParams", true));
        }

        var versionId = usedVersionId;
        var project = await _projectService.GetByIdAsync(projectId.Value);

        // As in GetProjectParametersAsync, a missing or zero version id means the active version
        // is used.
        if (!versionId.HasValue || versionId == 0)
        {
            versionId = project.ActiveVersion?.Id;
        }

        // When the project has no active version, an empty table is rendered rather than an error.
        if (versionId is null)
        {
            var fallback = await _htmxDataService.GetParameterTableDataAsync();
            return new RazorComponentResult<ParametersTable>(
                ParametersTable.Compose(fallback, [], ControllerName, "WorkDefinitionParams", true));
        }

        var projectVersion = await _projectService.GetVersionAsync(versionId.Value);

        // When the version lookup returns null, an empty table is rendered as well.
        if (projectVersion is null)
        {
            var fallback = await _htmxDataService.GetParameterTableDataAsync();
            return new RazorComponentResult<ParametersTable>(
                ParametersTable.Compose(fallback, [], ControllerName, "WorkDefinitionParams", true));
        }

        List<WorkDefinitionParamViewModel> parameters;

        await using (var file = await _projectService.GetFileAsync(projectVersion))
        {
            var projectParameters = await _evvivioProjectService.GetParametersAsync(file, projectVersion.EntryPoint);

            // Each parameter declared by the project becomes an editable row: a String data type,
            // type "custom", and its default value expression as the value. A null model or
            // parameter list gives an empty table.
            parameters = projectParameters?.Parameters?
                .Select(p => new WorkDefinitionParamViewModel
                {
                    Name = p.Name,
                    DataType = DataType.String,
                    Type = "custom",
                    ParameterValue = p.DefaultValueExpression,
                    Description = p.Description
                })
                .ToList() ?? [];
        }

        // The table data is fetched after the file block ends, so the project file is already
        // disposed.
        var tableData = await _htmxDataService.GetParameterTableDataAsync();

        return new RazorComponentResult<ParametersTable>(
            ParametersTable.Compose(tableData, parameters, ControllerName, "WorkDefinitionParams", true));
    }

    [HttpPost]
    public async Task<RazorComponentResult> UpdateParameter(
        [FromQuery(Name = "parameterIndex")] int parameterIndex,
        [FromForm(Name = "AccessGroupId")] long? accessGroupId,
        [FromForm(Name = "WorkDefinitionParams")] List<WorkDefinitionParamViewModel> parameters)
    {
        // parameterIndex comes from the query string and indexes the posted rows. A value outside
        // the list makes the indexer throw ArgumentOutOfRangeException.
        var parameter = parameters[parameterIndex];
        
        var tableData = await _htmxDataService.GetParameterTableDataAsync();
        var parameterSelectList = tableData.AvailableParameters.ToDropdownValues();
        // Only this one row is hydrated and re-rendered, using the same dropdown values the full
        // table would use.
        var hydratedParameter = parameter.ToHydrated(parameterSelectList, tableData.HydratedValues);
        var componentModel = Parameter.Compose(
            hydratedParameter, parameterSelectList, "WorkDefinitions", parameterIndex, "WorkDefinitionParams");
        
        return new RazorComponentResult<Parameter>(componentModel);
    }

    [HttpPost]
    public async Task<RazorComponentResult> RemoveParameterRow(
        [FromQuery(Name = "parameterIndex")] int parameterIndex,
        [FromForm(Name = "AccessGroupId")] long? accessGroupId,
        [FromForm(Name = "WorkDefinitionParams")] List<WorkDefinitionParamViewModel> parameters)
    {
        // The remaining rows shift down one place: removing index 1 of three rows makes the old
        // row 2 the new row 1. The whole table is then re-rendered from the shortened list.
        parameters.RemoveAt(parameterIndex);

        var tableData = await _htmxDataService.GetParameterTableDataAsync();
        var componentModel = ParametersTable.Compose(tableData, parameters, ControllerName, "WorkDefinitionParams", true);
        
        return new RazorComponentResult<ParametersTable>(componentModel);
    }
    
    [HttpPost]
    public async Task<RazorComponentResult> UpdateProjectInfoFields(
        [FromForm] ProjectConfigurationFieldSet.ProjectConfigurationModel vm)
    {
        // Both lookups start together, and the versions follow the posted ProjectId.
        var projectsTask = _htmxDataService.GetProjectsAsync();
        var versionsTask = _htmxDataService.GetProjectVersionsAsync(vm.ProjectId);

        await Task.WhenAll(projectsTask, versionsTask);

        var viewModel = ProjectConfigurationFieldSet.Compose(
            projectsTask.Result, 
            versionsTask.Result,
            vm.ProjectId, 
            vm.UsedProjectVersionId);
        
        return new RazorComponentResult<ProjectConfigurationFieldSet>(viewModel);
    }

    [HttpPost]
    public async Task<RazorComponentResult> UpdateWorkDefinitionQueueFields(
        [FromForm] WorkDefinitionQueueFieldSet.WorkDefinitionQueueConfigurationModel vm)
    {
        var workQueues = await _htmxDataService.GetWorkQueuesAsync();

        // A missing max-unhandled count or start timeout is passed as 0.
        var viewModel = WorkDefinitionQueueFieldSet.Compose(
            workQueues, 
            vm.WorkQueueId, 
            vm.IsRepeatable, 
            vm.CreateSession, 
            vm.WorkQueueMaxUnhandledElements ?? 0,
            vm.WorkQueueStartTimeout ?? 0);
        
        return new RazorComponentResult<WorkDefinitionQueueFieldSet>(viewModel);
    }

    [HttpPost]
    public async Task<RazorComponentResult> UpdateAgentGroupsConfiguration(
        [FromForm] AgentGroupsConfigurationFieldset.AgentGroupsConfigurationModel vm)
    {
        var agentGroup = await _htmxDataService.GetAgentGroupsAsync();

        var viewModel = AgentGroupsConfigurationFieldset.Compose(
            agentGroup, 
            vm.AgentGroupId);
        
        return new RazorComponentResult<AgentGroupsConfigurationFieldset>(viewModel);
    }
    
    [HttpPost]
    public async Task<RazorComponentResult> UpdateAccessGroup(
        [FromForm] WorkDefinitionViewModel vm)
    {
        // Access-group change data for the posted project and the groups offered under TasksEdit
        // are fetched in parallel.
        var dataTask = _htmxDataService.GetAccessGroupChangeDataAsync(vm.ProjectId);
        var accessGroupsTask = GetAvailableAccessGroupsAsync(PermissionEnum.TasksEdit, vm.AccessGroupId);

        await Task.WhenAll(dataTask, accessGroupsTask);

        var viewModel = UpdateAccessGroupsResponse.Compose(
            dataTask.Result,
            vm,
            accessGroupsTask.Result);
        
        return new RazorComponentResult<UpdateAccessGroupsResponse>(viewModel);
    }
    
    /// <summary>
    /// Loads the definition and checks its access group against TasksStart. If the base helper
    /// reports the action as disabled, it throws NotAuthorizedException, which stops the calling
    /// action.
    /// </summary>
    private async Task ThrowExceptionIfNotHasExecutePermission(long id)
    {
        var entity = await _workDefinitionListService.GetDefinitionByIdAsync(id);

        if (await IsDisableEditViewModelAsync(entity.AccessGroupId, PermissionEnum.TasksStart))
        {
            throw new NotAuthorizedException();
        }
    }
    
    /// <summary>
    /// Three entries whose values are the StatusLog names. Only the entry equal to selectedLog is
    /// marked selected.
    /// </summary>
    private List<SelectListItem> CreateLoggingModeSelectList(StatusLog selectedLog) => [
        new SelectListItem(_sharedLocalizer["NotLogging"], "NotLogging", selectedLog == StatusLog.NotLogging),
        new SelectListItem(_sharedLocalizer["LogAlways"], "LogAlways", selectedLog == StatusLog.LogAlways),
        new SelectListItem(_sharedLocalizer["ExtendedLogging"], "ExtendedLogging", selectedLog == StatusLog.ExtendedLogging),
    ];

    private async Task<List<AccessGroupSelectListItem>> FetchRpaParametersAsync(long? selectedAccessGroupId = null)
    {
        var entity = await _accessGroupSelectListsService.GetRpaParametersAsync();
        // Only parameters whose AccessGroupId equals the selected group are kept. Credential and
        // Password values show as a fixed mask instead of their value.
        var selectListItem = entity
            .Where(s => s.AccessGroupId == selectedAccessGroupId)
            .Select(s => new AccessGroupSelectListItem
            {
                Value = s.Id.ToString(),
                Text = s.Type is EVVIVIO.Master.Common.Models.Enums.DataType.Credential or EVVIVIO.Master.Common.Models.Enums.DataType.Password 
                    ? "******"
                    : s.Value,
                AccessGroups = s.AccessGroupId.ToString()
            })
            .ToList();
            
        return selectListItem;
    }
    
    private async Task<List<AccessGroupSelectListItem>> FetchWorkQueuesAsync(long? selectedWorkQueueId, long? selectedAccessGroupId = null)
    {
        var entity = await _accessGroupSelectListsService.GetWorkQueuesAsync();
        // A queue is kept if it belongs to the selected access group or is of type Global,
        // whatever group a Global queue has.
        var selectListItem = entity
            .Where(s => s.AccessGroupId == selectedAccessGroupId || s.Type == WorkQueueType.Global)
            .Select(s => new AccessGroupSelectListItem
            {
                Value = s.Id.ToString(),
                Text = s.Name,
                AccessGroups = s.AccessGroupId.ToString(),
                Selected = s.Id == selectedWorkQueueId
            })
            .ToList();
            
        return selectListItem;
    }
    
    private async Task<List<AccessGroupSelectListItem>> FetchProjectsAsync(
        long selectedProjectId, long? selectedAccessGroupId = null)
    {
        var entity = await _accessGroupSelectListsService.GetProjectsAsync();
        // Projects are kept only when their AccessGroupId equals the selected one.
        var selectListItem = entity
            .Where(s => s.AccessGroupId == selectedAccessGroupId)
            .Select(s => new AccessGroupSelectListItem
            {
                Value = s.Id.ToString(),
                Text = s.Name,
                AccessGroups = s.AccessGroupId.ToString(),
                Selected = s.Id == selectedProjectId
            })
            .ToList();
            
        return selectListItem;
    }
    
    private async Task<List<AccessGroupSelectListItem>> FetchProjectVersionsAsync(long projectId, long? selectedProjectVersionId)
    {
        var entity = await _projectService.GetVersionsAsync(projectId);
        // Every version of the project is listed. The one matching selectedProjectVersionId is
        // marked selected.
        var selectListItem = entity.Select(x => new AccessGroupSelectListItem
        {
            Value = x.Id.ToString(),
            Text = x.Version,
            Selected = x.Id == selectedProjectVersionId
        }).ToList();

        return selectListItem;
    }
    
    private async Task<List<AccessGroupSelectListItem>> FetchAgentGroupsAsync(
        List<long> selectedIds,
        long? selectedAccessGroupId = null)
    {
        var entity = await _accessGroupSelectListsService.GetAgentGroupsAsync();
        // An agent group is kept if any of its access groups matches the selected one. Its text
        // shows the agent count, and a null selectedIds selects none.
        var selectListItem = entity
            .Where(x => x.AccessGroups.Any(ag => ag.Id == selectedAccessGroupId))
            .Select(s => new AccessGroupSelectListItem
            {
                Value = s.Id.ToString(),
                Text = $"{s.Name} ({s.Agents.Count})",
                AccessGroups = string.Join(",", s.AccessGroups.Select(g => g.Id)),
                Selected = selectedIds?.Contains(s.Id) ?? false
            })
            .ToList();

        return selectListItem;
    }

    private async Task<Dictionary<long, DataViewModel2>> HydrateRpaParameterValues(List<long> rpaParameterIds)
    {
        var rpaParameters = await _rpaParameterService.ListByIdsArrAsync(rpaParameterIds);
        // ToDictionary throws if the service returns two entries with the same Id. Ids it does not
        // return are simply absent from the map.
        var rpaParameterValues = rpaParameters.ToDictionary(k => k.Id, v => Mapper.Map<DataViewModel2>(v));
        
        return rpaParameterValues;
    }
}
