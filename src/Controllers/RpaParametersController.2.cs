/*
 * Serves the pages and endpoints for browsing, exporting, creating, editing and deleting RPA data
 * parameters. Every public action carries a permission check and writes audit records through the
 * base class's AddAuditRecord. The Create and Edit posts run a FluentValidation validator into
 * ModelState. If the state is valid, they map the view model to a service model, save it through
 * the parameter service and redirect to Index. Otherwise they rebuild the agent and access-group
 * lists and the view flags, audit the collected errors and render the form again. The Edit and
 * Delete pages also load the works that depend on the parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using FluentValidation.AspNetCore;
using Master.Filters;
using Master.Models.Data;
using Master.Models.Data.Request;
using Master.Models.Data.Response;
using Master.UserAuth.Permissions;
using Master.ViewModels.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Shared;
using Microsoft.AspNetCore.Http;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;

namespace Master.Controllers;

/// <summary>
/// Every action needs an authenticated user on top of its own permission attribute, and exceptions
/// that leave an action go to CommonExceptionFilter.
/// </summary>
[Authorize]
[TypeFilter(typeof(CommonExceptionFilter<RpaParametersController>))]
public class RpaParametersController : AbstractTabulatorController
{
    private readonly IRpaParameterListService _parameterListService;
    private readonly IEncryptionService _encryptionService;
    private readonly IStringLocalizer<RpaParametersController> _localizer;
    private readonly IUsersService _usersService;
    private readonly IAgentsService _agentsService;
    private readonly IAccessGroupsService _accessGroupsService;

    /// <summary>
    /// These validators are invoked by hand in the POST actions, and their failures are merged into
    /// ModelState alongside any model-binding errors.
    /// </summary>
    private readonly IValidator<RpaParameterViewModelCreate> _parameterCreateValidator;
    private readonly IValidator<RpaParameterViewModelEdit> _parameterEditValidator;
    private readonly IMapper _mapper;

    protected override Sections Section => Sections.Data;

    protected override string ControllerName => "rpaParameters";

    public RpaParametersController(
        IRpaParameterListService parameterListService,
        IAuditService auditService,
        IEncryptionService encryptionService,
        IStringLocalizer<RpaParametersController> localizer,
        IStringLocalizer<SharedResource> sharedLocalizer,
        IUsersService usersService,
        IAgentsService agentsService,
        IAccessGroupsService groupService,
        ISettingsService settingsService,
        IValidator<RpaParameterViewModelCreate> parameterValidator,
        IValidator<RpaParameterViewModelEdit> parameterEditValidator,
        IMasterUser user,
        IMapper mapper)
        : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, groupService)
    {
        _parameterListService = parameterListService;
        _encryptionService = encryptionService;
        // Kept separately from the base class copy; it supplies the localized type labels in the
        // CSV and the error texts shown on forms.
        _localizer = localizer;
        _usersService = usersService;
        _agentsService = agentsService;
        _accessGroupsService = groupService;

        _parameterCreateValidator = parameterValidator;
        _parameterEditValidator = parameterEditValidator;
        _mapper = mapper;
    }

    [PermissionAuthorize(PermissionEnum.ReadParameter)]
    public async Task<IActionResult> Index()
    {
        // Audits the list page view with no entity id.
        await AddAuditRecord(LoggableAction.Read, null, "");

        // No rows are loaded here, because PrepareVM is handed an empty query.
        IndexViewModel<RpaParameterListItem> viewModel = PrepareVM(Enumerable.Empty<RpaParameterListItem>().AsQueryable());

        return View(viewModel);
    }

    [PermissionAuthorize(PermissionEnum.ReadParameter)]
    [HttpPost]
    public async Task<DataListResponse> List(DataListRequest request)
    {
        // Paging is done by the service from Skip and Take, and filters and sorters are passed
        // through unchanged.
        ListItemsResult<RpaParameterListItem> result =
            await _parameterListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip,
                request.Take);

        // The total count and the requested page size are returned with the items so the client
        // can work out the number of pages.
        return new DataListResponse(result.Items, result.Total, request.Size);
    }

    [PermissionAuthorize(PermissionEnum.ReadParameter)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(DataListRequest request, CancellationToken cancellationToken)
    {
        await AddAuditRecord(LoggableAction.Read, null, "Data - export to CSV");

        // The limit comes from settings through the base class and caps how many rows
        // StreamCsvResponseAsync writes.
        var limit = await GetEffectiveCsvExportLimitAsync();

        // Headers are set before streaming starts, because they cannot change once the body has
        // begun.
        Response.Headers.Append("Content-Disposition", "attachment; filename=parameter.csv");
        Response.Headers.Append("Content-Type", "text/csv");

        // Columns are Id, Key, Description, Type, Value, AccessGroup, CreatedOn and ModifiedOn.
        // Line endings are stripped from descriptions so each record stays on one line. The type
        // label is looked up as "DataType_" plus the enum name, so Credential becomes
        // "DataType_Credential". Dates use invariant day.month.year 24-hour format, and a missing
        // ModifiedOn gives an empty cell.
        await StreamCsvResponseAsync(_parameterListService.StreamAsync(request.FiltersSet, request.Sorters), cancellationToken, limit,
            d => d.Id.ToString(),
            d => d.Key,
            d => d.Description?.ReplaceLineEndings("") ?? string.Empty,
            d => _localizer[$"DataType_{d.Type}"],
            d => d.Value ?? string.Empty,
            d => d.AccessGroup != null ? d.AccessGroup.Name : string.Empty,
            d => d.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
            d => d.ModifiedOn == null ? string.Empty : d.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
        );

        // The CSV has already been written to the response, so no further content is produced.
        return new EmptyResult();
    }

    [PermissionAuthorize(PermissionEnum.CreateParameter)]
    public async Task<IActionResult> Create()
    {
        // Outdated credential info only adds a page-level error, and the empty form is still
        // shown.
        var credentialInfoIsUpToDate = await _encryptionService.CredentialInfoIsUpToDate();
        if (!credentialInfoIsUpToDate)
        {
            this.ModelState.AddModelError(string.Empty, _localizer["CredentialInfoIsNotUpToDate"]!);
        }
        var model = new RpaParameterViewModelCreate();
        var agents = await _agentsService.GetAvailableAgentsAsync();
        // Options use the agent Id as value and Name as text, and the same pattern is repeated
        // wherever the form is rebuilt.
        model.AgentList = new SelectList(agents, nameof(Agent.Id), nameof(Agent.Name)).ToList();
        model.AccessGroupsList = await GetAvailableAccessGroupsAsync();
        // Whether the access-group selector is editable is judged against the create permission.
        ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.CreateParameter);
        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.CreateParameter)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(RpaParameterViewModelCreate dataInput)
    {
        await ValidateNewParameterAsync(dataInput);

        if(ModelState.IsValid)
        {
            // Runs only once both binding and the validator have passed.
            var parameterModel = _mapper.Map<RpaParameterModelCreate>(dataInput);

            long outputId = await _parameterListService.CreateAsync(parameterModel);

            // The group is fetched only to name it in the audit text, and no group selected gives
            // a null.
            AccessGroup? accessGroup = dataInput.AccessGroupId is null
                ? null
                : await _accessGroupsService.FindAsync(dataInput.AccessGroupId.Value);
            await AddAuditRecord(LoggableAction.Create, outputId, $"Data item was created successfully. {GetSelectedGroupString(accessGroup)}", dataInput.Key);

            return RedirectToAction(nameof(Index));
        }

        // Dropdown lists are not posted back, so they must be reloaded before the form can be
        // shown again.
        var agents = await _agentsService.GetAvailableAgentsAsync();
        dataInput.AgentList = new SelectList(agents, nameof(Agent.Id), nameof(Agent.Name)).ToList();
        dataInput.AccessGroupsList = await GetAvailableAccessGroupsAsync();
        ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.CreateParameter);
        // Failed creations are audited with a null id and the collected ModelState messages.
        await AddAuditRecord(LoggableAction.Create, null, CollectStateErrorMessages());
        return View(dataInput);
    }

    [PermissionAuthorize(PermissionEnum.ReadParameter)]
    public async Task<IActionResult> Edit(int id)
    {
        // Stays null when the early return below is taken.
        RpaParameterViewModelEdit? parameterModel = null;

        try
        {
            var parameter = await _parameterListService.GetByIdAsync(id);
            var credentialInfoIsUpToDate = await _encryptionService.CredentialInfoIsUpToDate();
            if (!credentialInfoIsUpToDate)
            {
                // When credential info is outdated, only Credential and Password parameters stop
                // here. The view is then rendered with a null model and the page-level error,
                // while other types continue normally.
                if (parameter.Type == DataType.Credential || parameter.Type == DataType.Password)
                {
                    this.ModelState.AddModelError(string.Empty, _localizer["CredentialInfoIsNotUpToDate"]!);
                    return View(parameterModel);
                }
            }
            var dependentTasks = await _parameterListService.ListDependentWorksAsync(id);
            parameterModel = _mapper.Map<RpaParameterViewModelEdit>(parameter);
            var agents = await _agentsService.GetAvailableAgentsAsync();
            parameterModel.AgentList = new SelectList(agents, nameof(Agent.Id), nameof(Agent.Name)).ToList();
            parameterModel.DependentWorksData =
                _mapper.Map<List<DependentWorkDefinitionInputViewModel>>(dependentTasks);
            parameterModel.AccessGroupsList = await GetAvailableAccessGroupsAsync();
            // The page needs only ReadParameter. IsDisabled combines the stored access group with
            // UpdateParameter to decide whether the form can be edited.
            ViewBag.IsDisabled = await IsDisableEditViewModelAsync(parameter.AccessGroupId,
                PermissionEnum.UpdateParameter);
            ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.UpdateParameter);

            // Reached only after every lookup succeeds, so a failed load writes no read audit.
            await AddAuditRecord(LoggableAction.Read, parameter.Id, "Data item was read", parameter.Key);
        }
        catch (ItemNotFoundException)
        {
            // Raised when GetByIdAsync, or a later call in the try block, finds no item.
            return NotFound();
        }

        return View(parameterModel);
    }

    [PermissionAuthorize(PermissionEnum.UpdateParameter)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(RpaParameterViewModelEdit dataInput)
    {
        await ValidateUpdatedParameterAsync(dataInput);

        if(ModelState.IsValid)
        {
            try
            {
                // The stored version is loaded so PrepareAuditData can compare its access group
                // with the posted one when it builds the audit message.
                var parameter = await _parameterListService.GetByIdAsync(dataInput.Id);

                var auditMessage = await PrepareAuditData(parameter, dataInput,
                    entity => parameter.AccessGroupId,
                    input => input.AccessGroupId,
                    "Data");

                var parameterModel = _mapper.Map<RpaParameterModelEdit>(dataInput);

                // A ConcurrentUpdateException from here skips the redirect and falls through to
                // the form rebuild below.
                await _parameterListService.UpdateAsync(parameterModel);

                await AddAuditRecord(LoggableAction.Update, dataInput.Id, auditMessage, dataInput.Key);

                return RedirectToAction(nameof(Index));
            }
            catch (ConcurrentUpdateException e)
            {
                // A concurrent update is audited and the form is shown again with the error.
                await AddAuditRecord(LoggableAction.Update, dataInput.Id, e.Message, dataInput.Key);
                ModelState.AddModelError(string.Empty, e.Message);
            }
        }

        // The result is discarded; the call makes a missing id fail here, before the form is
        // rebuilt for a failed validation or save.
        await _parameterListService.GetByIdAsync(dataInput.Id);

        // Dependent works are not posted back, so they are reloaded for display.
        var dependentTasksToDisplay = await _parameterListService.ListDependentWorksAsync(dataInput.Id);
        var agents1 = await _agentsService.GetAvailableAgentsAsync();
        dataInput.DependentWorksData = _mapper.Map<List<DependentWorkDefinitionInputViewModel>>(dependentTasksToDisplay);
        dataInput.AgentList = new SelectList(agents1, nameof(Agent.Id), nameof(Agent.Name)).ToList();
        dataInput.AccessGroupsList = await GetAvailableAccessGroupsAsync();
        // Unlike the GET action, this uses the posted AccessGroupId rather than the stored one.
        ViewBag.IsDisabled =
            await IsDisableEditViewModelAsync(dataInput.AccessGroupId, PermissionEnum.UpdateParameter);
        ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.UpdateParameter);

        // Validation or concurrency failures are audited with every ModelState message.
        await AddAuditRecord(LoggableAction.Update, dataInput.Id, CollectStateErrorMessages());
        return View(dataInput);
    }

    [PermissionAuthorize(PermissionEnum.DeleteParameter)]
    public async Task<ActionResult> Delete(long id, string? message = null)
    {
        try
        {
            var parameter = await _parameterListService.GetByIdAsync(id);
            var viewModel = _mapper.Map<DataViewModelDelete>(parameter);
            // Carries the error text passed back by DeleteConfirmed when references block the
            // delete.
            if (!string.IsNullOrEmpty(message))
            {
                ViewBag.ErrorMessage = message;
            }

            var dependentTasks = await _parameterListService.ListDependentWorksAsync(id);

            // Keyed by WorkDefinitionId; a null list gives a null dictionary, and duplicate ids
            // would make ToDictionary throw.
            viewModel.DependentWorks = dependentTasks?.ToDictionary(k => k.WorkDefinitionId, v => v.Name);

            viewModel.DependentProcesses = await _parameterListService.ListDependentProcessesAsync(id);

            return View(viewModel);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
    }

    [PermissionAuthorize(PermissionEnum.DeleteParameter)]
    [HttpPost, ActionName("Delete"), ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteConfirmed(long id)
    {
        try
        {
            // The service raises ReferencesFoundException when other entities still use this
            // parameter.
            await _parameterListService.DeleteAsync(id);
            await AddAuditRecord(LoggableAction.Delete, id, "Data item was deleted successfully");

            return RedirectToAction(nameof(Index));
        }
        catch (ReferencesFoundException)
        {
            // Sends the user back to the confirmation page, with the localized reason passed as
            // the message query value.
            return RedirectToAction(nameof(Delete), new
            {
                id,
                message = _localizer["DependentEntitiesPresentErrorMessage"]
            });
        }
        catch (NotAuthorizedException)
        {
            // Rethrown so the general catch below does not swallow it, and it reaches the
            // exception filter.
            throw;
        }
        catch (Exception e)
        {
            // Other failures are audited with the exception text, and the Index view is rendered
            // directly without a model.
            await AddAuditRecord(LoggableAction.Delete, id, e.Message);
            return View("Index");
        }
    }

    private async Task ValidateNewParameterAsync(RpaParameterViewModelCreate parameter)
    {
        var result = await _parameterCreateValidator.ValidateAsync(parameter);
        if (!result.IsValid)
        {
            // Copies each failure into ModelState under its property name, which clears
            // ModelState.IsValid for the caller.
            result.AddToModelState(ModelState);
        }
    }

    private async Task ValidateUpdatedParameterAsync(RpaParameterViewModelEdit parameter)
    {
        var result = await _parameterEditValidator.ValidateAsync(parameter);
        if (!result.IsValid)
        {
            result.AddToModelState(ModelState);
        }
    }
}
