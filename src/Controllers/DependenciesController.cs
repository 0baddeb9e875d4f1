/*
 * Serves the dependency section of the site: an index page, a paged JSON list, a CSV export,
 * creation with a file upload, editing, deletion, and a helper that reads NuGet package metadata
 * from an upload. Each action checks its own permission, maps view models to business models with
 * AutoMapper and calls IDependenciesService, then writes an audit record through the inherited
 * AddAuditRecord. Uploads go through FileReceiver, which checks the file against the type's
 * settings and exposes a stream; every path disposes it in a finally block. When storage refuses
 * access, the UnauthorizedAccessException becomes a localized error on the same view instead of
 * failing the request.
 */
using System.Globalization;

using FluentValidation;

using AutoMapper;

using Master.Models.Tasks.Request;
using Master.Models.Tasks.Response;
using Master.Services;
using Master.Services.Presentation;
using Master.UserAuth.Permissions;
using Master.ViewModels;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Specifications;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

using Dependency = EVVIVIO.Master.Common.Models.Entities.Dependency;
using IMapper = AutoMapper.IMapper;

namespace Master.Controllers;

/// <summary>
/// Every action needs an authenticated user, even ReadNuspec, which has no permission attribute of
/// its own; DisableRequestSizeLimit removes the body size cap so large package files can reach
/// Create.
/// </summary>
[Authorize]
[DisableRequestSizeLimit]
public class DependenciesController : AbstractTabulatorController, IPresentationController
{
    protected override Sections Section => Sections.Dependencies;
    private readonly IDependenciesService _dependenciesService;
    private readonly IValidator<DependencyModelNew> _validator;
    private readonly ILogger<DependenciesController> _logger;

    public DependenciesController(
        IDependenciesService dependenciesService,
        IAuditService auditService,
        ISettingsService settingsService,
        IValidator<DependencyModelNew> validator,
        IStringLocalizer<DependenciesController> localizer,
        IStringLocalizer<Shared.SharedResource> sharedLocalizer,
        ILogger<DependenciesController> logger,
        IMapper mapper,
        IMasterUser user,
        IAccessGroupsService accessGroupsService) : 
        base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
    {
        _dependenciesService = dependenciesService;
        _validator = validator;
        _logger = logger;
    }

    [PermissionAuthorize(PermissionEnum.DependenciesList)]
    public async Task<IActionResult> Index()
    {
        await AddAuditRecord(EVVIVIO.Master.Common.Models.Enums.LoggableAction.Index);

        // The page gets an empty queryable, so its view model carries no rows; row data comes from
        // the List action.
        var vm = PrepareVM(new List<DependencyListItem>().AsQueryable());

        return View(vm);
    }

    [PermissionAuthorize(PermissionEnum.DependenciesList)]
    [HttpPost]
    public async Task<DependencyListResponse> List(DependencyListRequest request)
    {
        try
        {
            // Only FiltersSet, Sorters, Skip and Take shape the query; request.Size is passed
            // straight into the response together with the total count.
            var result = await _dependenciesService.ListAsync(
                request.FiltersSet,
                request.Sorters,
                request.Skip,
                request.Take);

            return new DependencyListResponse(result.Items, result.Total, request.Size);
        }
        catch (Exception e)
        {
            // The full exception text is logged, and the bare throw then rethrows it with its
            // original stack trace, so callers still see the failure.
            _logger.LogError(e.ToString());
            throw;
        }
    }

    [PermissionAuthorize(PermissionEnum.DependenciesList)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(DependencyListRequest request, CancellationToken cancellationToken)
    {
        await AddAuditRecord(
            EVVIVIO.Master.Common.Models.Enums.LoggableAction.Index,
            comment: "Dependencies - export to CSV");

        var maxItemsLimit = await GetEffectiveCsvExportLimitAsync();

        // Headers are set before streaming starts because they can no longer be changed once the
        // body has begun to flow.
        Response.Headers.Append(
            "Content-Disposition",
            "attachment; filename=dependencies.csv");
        Response.Headers.Append(
            "Content-Type",
            "text/csv");

        // Columns come out in this order. Line endings are stripped from descriptions so each
        // record stays on one line. Authors and tags are joined with ", ", and semicolons inside
        // entries are replaced as well, e.g. ["a;b","c"] becomes "a, b, c". Dates use the current
        // culture, and a missing ModifiedOn gives an empty cell.
        await StreamCsvResponseAsync(
            _dependenciesService.StreamAsync(request.FiltersSet, request.Sorters),
            cancellationToken,
            maxItemsLimit,
            a => a.Name,
            a => a.Description?.ReplaceLineEndings("") ?? string.Empty,
            a => a.FileType.ToString(),
            a => a.LastVersion,
            a => string.Join(", ", a.Authors).Replace(";", ", "),
            a => string.Join(", ", a.Tags).Replace(";", ", "),
            a => a.CreatedOn.ToString(CultureInfo.CurrentCulture),
            a => a.ModifiedOn.HasValue ? a.ModifiedOn.Value.ToString(CultureInfo.CurrentCulture) : string.Empty);

        // The body has already been written to Response, so an EmptyResult is returned to stop MVC
        // from writing anything more.
        return new EmptyResult();
    }

    [PermissionAuthorize(PermissionEnum.DependenciesCreate)]
    public IActionResult Create()
    {
        var model = new DependencyViewModelCreate
        {
            Version = new DependencyVersionViewModelCreate()
        };

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.DependenciesCreate)]
    [HttpPost]
    public async Task<IActionResult> Create(DependencyViewModelCreate model)
    {
        // The receiver is created outside the try so that the finally block can dispose it on
        // every return path, including the early View(model) returns.
        var fileReceiver = new FileReceiver(model.Version.File);
        try
        {
            var dependencyTypeSettings = FileTypeSettingsProvider.Get(model.FileType.Convert());
            var newDependencyModel = Mapper.Map<DependencyModelNew>(model);
            // Validator errors and file errors are both gathered into ModelState before it is
            // checked, so the user sees every problem in a single round trip.
            var validationResult = await _validator.ValidateAsync(newDependencyModel);
            if (!validationResult.IsValid)
            {
                foreach (var error in validationResult.Errors)
                {
                    ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
                }
            }

            if (!fileReceiver.TryGetStream(dependencyTypeSettings))
            {
                // The receiver's Error string is used as the localization key for the message
                // shown.
                ModelState.AddModelError(string.Empty, Localizer[fileReceiver.Error]);
            }

            if (!ModelState.IsValid)
            {
                return View(model);
            }

            // The upload stream is attached only after all validation has passed.
            newDependencyModel.Version.FileStream = fileReceiver.Stream;
            try
            {
                await _dependenciesService.CreateAsync(newDependencyModel);
            }
            catch (UnauthorizedAccessException ex)
            {
                // The exception message is passed as an argument to the shared localized text. No
                // audit record is written when creation fails here.
                ModelState.AddModelError(string.Empty, SharedLocalizer["StorageAccessDenied", ex.Message]);
                return View(model);
            }

            await AddAuditRecord(EVVIVIO.Master.Common.Models.Enums.LoggableAction.Create);
            return RedirectToAction(nameof(Index));
        }
        finally
        {
            fileReceiver?.Dispose();
        }
    }

    [PermissionAuthorize(PermissionEnum.DependenciesEdit)]
    public async Task<IActionResult> Edit(int id)
    {
        var dependency = await _dependenciesService.GetAsync(id);
        if (dependency == null)
        {
            return NotFound();
        }

        var model = Mapper.Map<DependencyViewModelEdit>(dependency);
        return View(model);
    }

    /// <summary>
    /// This POST requires DependenciesEditTags, while the GET form above requires DependenciesEdit,
    /// so one permission can hold without the other.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.DependenciesEditTags)]
    [HttpPost]
    public async Task<IActionResult> Edit(DependencyViewModelEdit model)
    {
        if (ModelState.IsValid)
        {
            var dependency = Mapper.Map<DependencyModelEdit>(model);
            await _dependenciesService.UpdateAsync(dependency);
            // The audit record gets the dependency's Id and Name, which come from the mapped model
            // and not from the stored record.
            await AddAuditRecord(EVVIVIO.Master.Common.Models.Enums.LoggableAction.Edit, dependency.Id, string.Empty, dependency.Name);
            return RedirectToAction(nameof(Index));
        }

        return View(model);
    }

    [HttpPost]
    [RequestFormLimits(ValueLengthLimit = int.MaxValue, MultipartBodyLengthLimit = int.MaxValue)]
    public JsonResult ReadNuspec()
    {
        try
        {
            // Every failure, whether no file, a file the receiver rejects or an exception, returns
            // an empty NuspecModel rather than an error status, so callers cannot tell these cases
            // apart.
            if (!Request.Form.Files.Any())
            {
                return Json(new NuspecModel());
            }

            // Only the first uploaded file is read; any others are ignored.
            var file = Request.Form.Files[0];
            var fileReceiver = new FileReceiver(file);
            try
            {
                // The file is always checked against NuGet settings, whatever type the form has
                // selected.
                var dependencyTypeSettings = FileTypeSettingsProvider.Get(DependencyType.NuGet.Convert());
                if (!fileReceiver.TryGetStream(dependencyTypeSettings))
                {
                    return Json(new NuspecModel());
                }

                var nuspec = NugetReader.ReadNuspec(fileReceiver.Stream);
                return Json(nuspec);
            }
            finally
            {
                fileReceiver?.Dispose();
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e.ToString());
            return Json(new NuspecModel());
        }
    }

    [PermissionAuthorize(PermissionEnum.DependenciesDelete)]
    [HttpGet]
    public async Task<IActionResult> Delete(int id)
    {
        var dependency = await _dependenciesService.GetAsync(id);
        if (dependency == null)
        {
            return NotFound();
        }

        var model = Mapper.Map<DependencyViewModelDelete>(dependency);
        return View(model);
    }
    
    [PermissionAuthorize(PermissionEnum.DependenciesDelete)]
    [HttpPost]
    public async Task<IActionResult> Delete(DependencyViewModelDelete model)
    {
        try
        {
            // A missing item gives 404; any other exception type is not caught here.
            await _dependenciesService.DeleteAsync(model.Id);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
        catch (UnauthorizedAccessException ex)
        {
            // The record is loaded again to rebuild the view after a storage denial; if it has
            // disappeared since, the result is 404.
            var dependency = await _dependenciesService.GetAsync(model.Id);
            if (dependency == null)
            {
                return NotFound();
            }

            // Value takes the plain string out of the LocalizedString before it is stored in
            // ViewBag.
            ViewBag.ErrorMessage = SharedLocalizer["StorageAccessDenied", ex.Message].Value;

            return View(Mapper.Map<DependencyViewModelDelete>(dependency));
        }

        return RedirectToAction(nameof(Index));
    }
}
