/*
 * MVC controller for IDP processes, available only when the "Idp" feature is on and the user is
 * signed in. Each action has a permission attribute, and most actions also check the record
 * itself: a process is reached through its template, and the template's access group must grant
 * the same permission to the current user. Create and update calls return a localization key, and
 * the action treats an empty localized text as success. Listing and CSV export read through the
 * list service, and queue results come from the queue service.
 */
using AutoMapper;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.IDP.Core.Interfaces;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.ViewModels;
using System.Data;
using System.Globalization;
using System.Text.Json;
using Master.Shared;
using Master.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.FeatureManagement.Mvc;

using Master.Models.Projects.Request;
using Master.Models.IdpTemplates.Response;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.BusinessLogic;
using EVVIVIO.Master.IDP.Core.Models.Entities;

namespace Master.Controllers;

[FeatureGate("Idp")]
[Authorize]
public class IdpProcessesController : AbstractTabulatorController
{
    private readonly IIdpProcessesService _idpProcessesService;
    private readonly IIdpProcessListService _idpProcessListService;
    private readonly IIdpQueueService _idpQueueService;
    private readonly IIdpTemplatesEntityService _idpTemplatesEntityService;
    private readonly IStringLocalizer<SharedResource> _stringLocalizer;

    /// <summary>
    /// Tells the base tabulator controller which section this controller serves.
    /// </summary>
    protected override Sections Section => Sections.IdpProcesses;

    /// <summary>
    /// The base class receives the shared localizer and user, while this class also keeps the
    /// services and the localizer for its own messages.
    /// </summary>
    public IdpProcessesController(IIdpProcessesService idpProcessesService,
        IIdpProcessListService idpProcessListService,
        IIdpQueueService idpQueueService,
        IIdpTemplatesEntityService idpTemplatesEntityService,
        IMasterUser currentUser,
        IStringLocalizer<SharedResource> stringLocalizer,
        IStringLocalizer<IdpProcessesController> localizer,
        IAuditService auditService,
        ISettingsService settingsService,
        IMasterUser user,
        IMapper mapper,
        IAccessGroupsService accessGroupsService)
        : base(localizer, stringLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
    {
        _idpProcessesService = idpProcessesService;
        _idpProcessListService = idpProcessListService;
        _idpQueueService = idpQueueService;
        _idpTemplatesEntityService = idpTemplatesEntityService;
        _currentUser = currentUser;
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// Grants access only if the template exists and its access group allows the permission for the
    /// current user, so an unknown template id yields false and not an error.
    /// </summary>
    private async Task<bool> HasTemplateAccessAsync(long templateId, PermissionEnum permission)
    {
        var template = await _idpTemplatesEntityService.GetByIdAsync(templateId);
        if (template is not null)
        {
            return await _currentUser.CheckAccessGroupAsync(template.AccessGroupId, permission);
        }

        return false;
    }

    /// <summary>
    /// Loads the stored process to find its template, then defers to the template check. A
    /// VersionNotFoundException from the lookup is turned into false, so callers answer Forbid
    /// instead of failing.
    /// </summary>
    private async Task<bool> HasProcessAccessAsync(long processId, PermissionEnum permission)
    {
        try
        {
            var process = await _idpProcessesService.BuildProcessInputModel(processId);
            return await HasTemplateAccessAsync(process.TemplateId, permission);
        }
        catch (VersionNotFoundException)
        {
            return false;
        }
    }

    [PermissionAuthorize(PermissionEnum.AccessIdpProcessesView)]
    public IActionResult Index()
    {
        // The page is rendered from an empty list, and the grid rows are served separately by
        // List.
        var emptyViewModel = PrepareVM(new List<IdpProcessListItem>().AsQueryable());
        return View(emptyViewModel);
    }

    [PermissionAuthorize(PermissionEnum.ActionIdpProcessesGetList)]
    [HttpPost]
    public async Task<IdpProcessListResponse> List(IdpProcessListRequest request)
    {
        // Every list request is audited before the query runs.
        await AuditService.AddAuditRecord(_currentUser.Login, EVVIVIO.Master.Common.Models.Enums.LoggableAction.List, ControllerName);
        // Paging uses Skip and Take, and Size is passed to the response separately.
        var namedListResult = await _idpProcessListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);

        return new IdpProcessListResponse(namedListResult, request.Size);
    }

    [PermissionAuthorize(PermissionEnum.ActionIdpProcessesGetList)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(IdpProcessListRequest request, CancellationToken cancellationToken)
    {
        await AuditService.AddAuditRecord(_currentUser.Login, EVVIVIO.Master.Common.Models.Enums.LoggableAction.List, ControllerName);
        // The effective limit caps how many rows the stream writes.
        var exportLimit = await GetEffectiveCsvExportLimitAsync();
        Response.Headers.Append("Content-Disposition", "attachment; filename=IdpTemplates.csv");
        Response.Headers.Append("Content-Type", "text/csv");

        // Rows are streamed straight into the response body in this column order: name, the five
        // file counters, status, created and modified. Dates use the invariant pattern with day
        // and month first and a 24-hour clock, and a null ModifiedOn becomes an empty cell.
        await StreamCsvResponseAsync(_idpProcessListService.StreamAsync(request.FiltersSet, request.Sorters),
            cancellationToken,
            exportLimit,
            i => i.Name,
            i => i.TotalFilesCount.ToString(),
            i => i.NewFilesCount.ToString(),
            i => i.FilesInWorkCount.ToString(),
            i => i.FilesCompletedCount.ToString(),
            i => i.FilesErrorCount.ToString(),
            i => i.Status.ToString(),
            i => i.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
            i => i.ModifiedOn.HasValue ? i.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty
        );

        // The body is already written, so an empty result stops MVC from writing anything more.
        return new EmptyResult();
    }
    
    [PermissionAuthorize(PermissionEnum.ActionIdpProcessesAdd)]
    [HttpGet]
    public async Task<IActionResult> Create()
    {
        var input = new IdpProcessInputModel
        {
            Templates = await _idpProcessesService.GetTemplatesSelectList()
        };
        return View(input);
    }

 
    [PermissionAuthorize(PermissionEnum.ActionIdpProcessesAdd)]
    [HttpPost]
    public async Task<IActionResult> Create(IdpProcessInputModel model)
    {
        // On invalid input the template dropdown must be refilled, because it is not posted back.
        if (!ModelState.IsValid)
        {
            model.Templates = await _idpProcessesService.GetTemplatesSelectList();
            ViewBag.Message = _stringLocalizer["IdpProcessEnteredValuesAreIncorrect"];
            return View(model);
        }
        
        // The attribute checks the general permission, and this line checks that the chosen
        // template's access group also allows adding.
        if (!await HasTemplateAccessAsync(model.TemplateId, PermissionEnum.ActionIdpProcessesAdd))
            return Forbid();

        // The service returns a localization key instead of throwing. An empty localized text
        // means success and redirects, and any other text is shown on the refilled form.
        string localKey = await _idpProcessesService.CreateProcess(model);
        string message = _stringLocalizer[localKey];
        if (string.IsNullOrEmpty(message))
        {
            return RedirectToAction("Index");
        }

        model.Templates = await _idpProcessesService.GetTemplatesSelectList();
        ViewBag.Message = message;
        return View(model);
    }

    
    [PermissionAuthorize(PermissionEnum.AccessIdpProcessesView)]
    [HttpGet]
    public async Task<IActionResult> Edit(long id)
    {
        try 
        {
            // A missing process surfaces as VersionNotFoundException and becomes 404 in the catch
            // below.
            var model = await _idpProcessesService.BuildProcessInputModel(id);
            if (!await HasTemplateAccessAsync(model.TemplateId, PermissionEnum.AccessIdpProcessesView))
                return Forbid();

            model.Templates = await _idpProcessesService.GetTemplatesSelectList();

            return View(model);
        }
        catch (VersionNotFoundException)
        {
            return NotFound();
        }
    }

    [PermissionAuthorize(PermissionEnum.ActionIdpProcessesUpdate)]
    [HttpPost]
    public async Task<IActionResult> Edit(IdpProcessInputModel model)
    {
        if (!ModelState.IsValid)
        {
            model.Templates = await _idpProcessesService.GetTemplatesSelectList();
            ViewBag.Message = _stringLocalizer["IdpProcessEnteredValuesAreIncorrect"];
            return View(model);
        }

        // Both the process as stored and the template named in the posted form must allow
        // updating. This stops a user from moving a process out of a template they cannot touch,
        // or into one.
        if (!await HasProcessAccessAsync(model.Id, PermissionEnum.ActionIdpProcessesUpdate) || 
            !await HasTemplateAccessAsync(model.TemplateId, PermissionEnum.ActionIdpProcessesUpdate))
            return Forbid();

        // Same key-to-message convention as Create: empty text redirects, anything else is shown
        // on the form.
        string localKey = await _idpProcessesService.UpdateProcess(model);
        string message = _stringLocalizer[localKey];
        if (string.IsNullOrEmpty(message))
        {
            return RedirectToAction("Index");
        }

        model.Templates = await _idpProcessesService.GetTemplatesSelectList();
        ViewBag.Message = message;
        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.ActionIdpProcessesDelete)]
    [HttpGet]
    public async Task<IActionResult> Delete(long id)
    {
        // Access is checked against the template of the stored process, and the dropdown is filled
        // so the confirmation view can show it.
        var model = await _idpProcessesService.BuildProcessInputModel(id);
        if (!await HasTemplateAccessAsync(model.TemplateId, PermissionEnum.ActionIdpProcessesDelete))
            return Forbid();
        
        model.Templates = await _idpProcessesService.GetTemplatesSelectList();
        
        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.ActionIdpProcessesDelete)]
    [HttpPost]
    public async Task<IActionResult> Delete(IdpProcessInputModel model)
    {
        if (!ModelState.IsValid)
        {
            model.Templates = await _idpProcessesService.GetTemplatesSelectList();
            ViewBag.Message = _stringLocalizer["IdpProcessEnteredValuesAreIncorrect"];
            return View(model);
        }
        
        // Only the stored process is checked, so the posted TemplateId plays no part in deciding
        // access.
        if (!await HasProcessAccessAsync(model.Id, PermissionEnum.ActionIdpProcessesDelete))
            return Forbid();
        
        await _idpProcessesService.DeleteProcess(model.Id);
        return RedirectToAction("Index");
    }

    [PermissionAuthorize(PermissionEnum.AccessIdpProcessesView)]
    [HttpGet]
    public async Task<IActionResult> Details(long id)
    {
        // The process is loaded first, both for the access check and for the name shown in the
        // view.
        var process = await _idpProcessesService.BuildProcessInputModel(id);
        if (!await HasTemplateAccessAsync(process.TemplateId, PermissionEnum.AccessIdpProcessesView))
            return Forbid();

        var model = await _idpProcessesService.BuildQueueItemDetailsViewModel(id);
        // Each queue item record is copied with its dates shifted by the client's time zone
        // offset, and a null FinishedDate stays null.
        var modifiedModel = model.Select(item => item with
        {
            CreatedDate = item.CreatedDate.ToClientTime(RuntimeContext.TimeZoneOffset),
            FinishedDate = item.FinishedDate?.ToClientTime(RuntimeContext.TimeZoneOffset),
        }).ToList();

        ViewBag.ProcessName = process.Name;
        return View(modifiedModel);
    }

    /// <summary>
    /// A state-changing POST, so it also requires the anti-forgery token.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.ActionIdpProcessesUpdate)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SetStatus(long processId, IdpProcessStatus newStatus)
    {
        // Access is resolved from the stored process, so a process that cannot be found is
        // forbidden, not 404.
        if (!await HasProcessAccessAsync(processId, PermissionEnum.ActionIdpProcessesUpdate))
            return Forbid();

        await _idpProcessesService.SetStatus(processId, newStatus);
        return RedirectToAction("Index");
    }
    
    [PermissionAuthorize(PermissionEnum.AccessIdpProcessesView)]
    [HttpGet]
    public async Task<IdpTemplateResultSimple?> GetQueueItemResult(Guid queueItemId, CancellationToken token)
    {
        IdpQueueItem? queueItem = await _idpQueueService.GetItem(queueItemId, token);
        // Returns null when the item is missing, has no result yet, or is not accessible, so
        // callers cannot tell these cases apart. The access check runs only once a result exists.
        if (queueItem?.ResultJson is null || !await HasProcessAccessAsync(queueItem.ProcessId, PermissionEnum.AccessIdpProcessesView))
        {
            return null;
        }

        // The stored JSON is parsed into the full result, then wrapped together with the queue
        // item id in the simpler shape returned to the client.
        var result = JsonSerializer.Deserialize<IdpTemplateResult>(queueItem.ResultJson);

        return new IdpTemplateResultSimple(result, queueItemId);
    }
    
    [PermissionAuthorize(PermissionEnum.AccessIdpProcessesView)]
    [HttpGet]
    public async Task<ImageProcessingOptions?> GetImageProcessingOptionsByTemplateId(int templateId)
    {
        // A denied template yields null, the same as a template without options.
        if (!await HasTemplateAccessAsync(templateId, PermissionEnum.AccessIdpProcessesView))
            return null;

        ImageProcessingOptions? imageProcessingOptions = await _idpProcessesService.GetImageProcessingOptionsByTemplateId(templateId);
        return imageProcessingOptions;
    }
}
