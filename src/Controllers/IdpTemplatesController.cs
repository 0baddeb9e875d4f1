/*
 * Serves the IDP template pages and the JSON endpoints that run recognition on uploaded images and
 * PDFs. It handles listing, CSV export, and creating, editing and deleting templates and their
 * samples. The form actions all follow one path: they check ModelState, map the posted model with
 * AutoMapper, call the entity or sample service, write an audit record for success or failure, and
 * then redirect or show the form again. The AJAX endpoints read files from multipart form data,
 * turn PDFs into page images through the services, and pass raw bytes to the templates service.
 * Failures there are logged and rethrown, so the class-level CommonExceptionFilter shapes the
 * error response.
 */
using AutoMapper;
using Master.Filters;
using Master.Models.IdpTemplates.Response;
using Master.Models.Projects.Request;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Idp.BusinessLogic;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.IDP.Core.Interfaces;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.SerializationTypes.Table;
using EVVIVIO.Master.IDP.Core.ViewModels;
using System.Text.Json;
using IdpTemplate = EVVIVIO.Master.Common.Models.Idp.Entities.IdpTemplate;

namespace Master.Controllers;

[FeatureGate("Idp")]
[Authorize]
[TypeFilter(typeof(CommonExceptionFilter<IdpTemplatesController>))]
public partial class IdpTemplatesController(
    IAuditService auditService,
    ILogger<IdpTemplatesController> logger,
    IStringLocalizer<IdpTemplatesController> localizer,
    IStringLocalizer<Shared.SharedResource> sharedLocalizer,
    IIdpTemplatesService idpTemplatesService,
    IIdpTemplateListService idpTemplateListService,
    IPdfReader pdfReader,
    IImageCreator imageCreator,
    IIdpTemplatesEntityService idpTemplatesEntityService,
    IIdpTemplateSampleService idpTemplateSampleService,
    ISettingsService settingsService,
    IAccessGroupsService accessGroupsService,
    IMapper mapper,
    IMasterUser user)
    : AbstractTabulatorController(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
{
    /// <summary>
    /// These fields hold the constructor parameters that the actions use under underscore names;
    /// the other services are used directly through the primary constructor parameters.
    /// </summary>
    private readonly IAuditService _auditService = auditService;
    private readonly ILogger<IdpTemplatesController> _logger = logger;
    private readonly IStringLocalizer<IdpTemplatesController> _localizer = localizer;
    private readonly IMapper _mapper = mapper;

    /// <summary>
    /// Supplies the Section value that the abstract tabulator base class requires from each derived
    /// controller.
    /// </summary>
    protected override Sections Section => Sections.IdpTemplates;

    #region Template

    [PermissionAuthorize(PermissionEnum.TablesView)]
    public async Task<IActionResult> Index()
    {
        // The view is rendered with an empty sequence passed to PrepareVM, so the page model
        // carries no template rows itself; rows are served by the List action.
        await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.ListView, ControllerName);

        var model = PrepareVM(new List<TemplateIndexViewModel>().AsQueryable());
        return View(model);
    }

    /// <summary>
    /// gets List of idp templates for tabulator.
    /// </summary>
    /// <param name="request">Item containing filtersets and list of sorter items.</param>
    /// <returns>IdpTemplateListItem.</returns>
    [PermissionAuthorize(PermissionEnum.TablesView)]
    [HttpPost]
    public async Task<IdpTemplateListResponse> List(IdpTemplateListRequest request)
    {
        // Filters, sorters and Skip/Take paging go straight to the list service, so all filtering
        // and ordering happens there and not in this controller.
        var result = await idpTemplateListService.ListAsync(
            request.FiltersSet,
            request.Sorters,
            request.Skip,
            request.Take);

        // request.Size is passed back with the result so the response reports the page size the
        // client asked for.
        return new IdpTemplateListResponse(result, request.Size);
    }

    [PermissionAuthorize(PermissionEnum.TablesView)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(IdpTemplateListRequest request, CancellationToken cancellationToken)
    {
        // The export is audited as a ListView action before any data is read.
        await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.ListView, ControllerName);

        // The limit comes from the base class and is handed to StreamCsvResponseAsync, which
        // receives it as the cap on exported rows.
        var csvExportLimit = await GetEffectiveCsvExportLimitAsync();

        // Headers are appended before streaming starts, because ASP.NET Core cannot change
        // response headers once the body has begun writing.
        Response.Headers.Append(
            "Content-Disposition",
            "attachment; filename=IdpTemplates.csv");
        Response.Headers.Append("Content-Type", "text/csv");

        // StreamAsync gets no Skip/Take, so the whole filtered and sorted set is streamed. The
        // selectors fix the column order: name, description, access group name, created and
        // modified. Line breaks are removed from the description so it fills one CSV line. A null
        // description, access group or modification time becomes an empty string. Times use the
        // invariant culture in day.month.year hour:minute:second form.
        await StreamCsvResponseAsync(
            idpTemplateListService.StreamAsync(
                request.FiltersSet,
                request.Sorters),
            cancellationToken,
            csvExportLimit,
            i => i.Name,
            i => i.Description?.ReplaceLineEndings("") ?? string.Empty,
            i => i.AccessGroup is not null ? i.AccessGroup.Name : string.Empty,
            i => i.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
            i => i.ModifiedOn.HasValue ? i.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) : string.Empty);

        // The CSV has already been written to Response, so an EmptyResult stops MVC from writing a
        // second body.
        return new EmptyResult();
    }

    [PermissionAuthorize(PermissionEnum.TablesCreate)]
    public async Task<ActionResult> Create()
    {
        // The blank form gets the selectable access groups and a default sample whose description
        // is "default", matching the sample that the POST action builds.
        IdpTemplateInputModel inputModel = new()
        {
            AccessGroupsList = await GetAvailableAccessGroupsAsync(),
            DefaultSample = new IdpTemplateSampleInputModel() { Description = "default" },
        };
        // The view reads this flag; for creation it is checked against TablesCreate, while Edit
        // checks Update.
        ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.TablesCreate);

        return View(inputModel);
    }

    [PermissionAuthorize(PermissionEnum.TablesCreate)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> Create(IdpTemplateInputModel idpTemplateInput)
    {
        // A missing image is recorded as a model error, so ModelState.IsValid below is false and
        // the form comes back with the message.
        if (idpTemplateInput.TemplateImageFile is null)
        {
            ModelState.AddModelError(string.Empty, _localizer["UploadImageFileError"]);
        }

        if (ModelState.IsValid)
        {
            // The template is mapped from the input, and then exactly one sample is attached,
            // built from the posted structure JSON and image processing options JSON.
            var idpTemplateModel = _mapper.Map<IdpTemplateModel>(idpTemplateInput);

            var sample = new IdpTemplateSampleViewModel()
            {
                Description = "default",
                TemplateString = idpTemplateInput.IdpTemplateStructureJson,
                ImageProcessingString = idpTemplateInput.ImageProcessingOptionsJson,
            };

            // Because of the earlier check, the file is present whenever this branch runs; for a
            // PDF upload, page 1 is rendered to an image.
            var imageBytes = Array.Empty<byte>();
            if (idpTemplateInput.TemplateImageFile is not null)
            {
                imageBytes = await GetImageBytesAsync(idpTemplateInput.TemplateImageFile, 1);
            }

            sample.TemplateImage = imageBytes;

            // The new template's Samples collection holds only this default sample when it goes to
            // CreateAsync.
            idpTemplateModel.Samples =
            [
                sample,
            ];

            var idpTemplate = await idpTemplatesEntityService.CreateAsync(idpTemplateModel);

            // The success audit uses the Id of the entity returned by CreateAsync, since the
            // posted model has no id for a new template.
            await _auditService.AddAuditRecord(this.User.Identity?.Name, LoggableAction.Create, ControllerName, idpTemplate.Id.ToString(), "Idp template was created successfully", idpTemplateInput.IdpTemplate.Name);
            return RedirectToAction(nameof(Index));
        }
        else
        {
            // All model-state error messages are joined with no separator into one audit entry;
            // for example, "Name required" and "Image missing" become "Name requiredImage
            // missing".
            var errorMessage = ModelState.Values.SelectMany(value => value.Errors).Aggregate(
                            string.Empty,
                            (current, error) => current + error.ErrorMessage);
            await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Create, ControllerName, errorMessage: errorMessage);
        }

        // DefaultSample is replaced before the form is shown again, so the view always gets a
        // sample described as "default".
        idpTemplateInput.DefaultSample = new() { Description = "default" };
        return View(idpTemplateInput);
    }

    #endregion Template

    #region Template samples

    [PermissionAuthorize(PermissionEnum.TablesCreate)]
    public async Task<IActionResult> CreateSample(int templateId)
    {
        // Returns 404 when the template does not exist; otherwise the form is prefilled with the
        // template id, the semantic element names returned for that template, and the template's
        // languages.
        var idpTemplate = await idpTemplatesEntityService.GetByIdAsync(templateId);
        if (idpTemplate is null)
        {
            return NotFound();
        }

        var elementNames = await idpTemplateSampleService.GetSemanticElementNamesAsync(templateId);
        var sampleInput = new IdpTemplateSampleInputModel()
        {
            TemplateId = templateId,
            PreviouslyUsedSemanticElementNames = elementNames,
            TemplateLanguages = idpTemplate.Languages
        };

        return View(sampleInput);
    }

    [PermissionAuthorize(PermissionEnum.TablesCreate)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> CreateSample(IdpTemplateSampleInputModel sampleInput)
    {
        // The element names are loaded before any return, so every path back to the view has them.
        var elementNames = await idpTemplateSampleService.GetSemanticElementNamesAsync(sampleInput.TemplateId);
        sampleInput.PreviouslyUsedSemanticElementNames = elementNames;

        // With no image, the action returns at once, so this case is never audited, unlike other
        // invalid input below.
        if (sampleInput.TemplateImageFile is null)
        {
            ModelState.AddModelError(string.Empty, _localizer["NoTemplateImageError"]);
            return View(sampleInput);
        }

        if (ModelState.IsValid)
        {
            // The create model is built from the template id, description and structure JSON
            // posted with the form.
            var sample = new IdpTemplateSampleModelCreate()
            {
                TemplateId = sampleInput.TemplateId,
                Description = sampleInput.Description,
                TemplateString = sampleInput.IdpTemplateStructureJson,
            };

            var imageBytes = Array.Empty<byte>();
            if (sampleInput.TemplateImageFile is not null)
            {
                // For a PDF upload, page 1 becomes the sample image.
                imageBytes = await GetImageBytesAsync(sampleInput.TemplateImageFile, 1);
            }

            sample.TemplateImage = imageBytes;
            await idpTemplateSampleService.CreateAsync(sample);
            await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Create, ControllerName, sampleInput.Id.ToString(), "Idp template sample was created successfully");
            // On success, the user goes back to the parent template's edit page, identified by
            // TemplateId.
            return RedirectToAction(nameof(Edit), new { id = sampleInput.TemplateId });
        }

        var errorMessage = ModelState.Values.SelectMany(value => value.Errors).Aggregate(
                            string.Empty,
                            (current, error) => current + error.ErrorMessage);
        await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Create, ControllerName, errorMessage: errorMessage);

        return View(sampleInput);
    }

    /// <summary>
    /// method for handling editing Idp template.
    /// </summary>
    /// <param name="id">id of a template to be edited.</param>
    /// <returns>Edit page for the template, or NotFound if there is no such template.</returns>
    [PermissionAuthorize(PermissionEnum.TablesView)]
    public async Task<ActionResult> Edit(int id)
    {
        // Both the template and its sample descriptions are loaded; a missing template then yields
        // 404.
        var idpTemplate = await idpTemplatesEntityService.GetByIdAsync(id);

        var samplesDictionary = await idpTemplateSampleService.GetDescriptionsAsync(id);
        if (idpTemplate == null)
        {
            return NotFound();
        }

        // Language ids are taken from TemplateLanguages sorted by Order; for example, rows with
        // Order 2 and Order 1 yield the Order 1 language first.
        var languages = idpTemplate.TemplateLanguages
            .OrderBy(p => p.Order)
            .Select(p => p.LanguageOptionId)
            .ToList();

        // When the template has no language rows, a single language read by the sample service
        // from the stored JSON becomes the only selection, cast to int and stored in the list of
        // longs.
        if (!languages.Any())
        {
            var l = await idpTemplateSampleService.GetLanguageOptionFromJsonAsync(id);
            languages = new List<long>(1)
            {
                (int)l,
            };
        }

        // IsDisabledEditAction is worked out from the template's access group and the Update
        // permission, so the view knows whether the current user may change this template.
        var idpTemplateInput = new IdpTemplateInputModel
        {
            IdpTemplate = _mapper.Map<IdpTemplateViewModel>(idpTemplate),
            SamplesDictionary = samplesDictionary,
            AccessGroupId = idpTemplate.AccessGroupId,
            AccessGroupsList = await GetAvailableAccessGroupsAsync(),
            SelectedLanguages = languages,
            IsDisabledEditAction = await IsDisableEditViewModelAsync(idpTemplate.AccessGroupId, PermissionEnum.Update),
        };

        // The access-group flag for editing is checked against Update rather than TablesCreate.
        ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.Update);

        return View(idpTemplateInput);
    }

    [PermissionAuthorize(PermissionEnum.Update)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> Edit(IdpTemplateInputModel idpTemplateInput)
    {
        // x is the template part of the posted model; its Id and Name label the audit entry on
        // every path of this action.
        var x = idpTemplateInput.IdpTemplate;

        if (ModelState.IsValid)
        {
            try
            {
                // AutoMapper turns the whole input model into the IdpTemplateModel that
                // UpdateAsync persists.
                var input = _mapper.Map<IdpTemplateModel>(idpTemplateInput);

                var selectedAccessGroups = idpTemplateInput.AccessGroupsList?
                    .Where(w => w.Selected && w.Disabled)
                    .Select(s => long.Parse(s.Value))
                    .ToList() ?? new();

                await idpTemplatesEntityService.UpdateAsync(input);
                await _auditService.AddAuditRecord(this.User.Identity?.Name, LoggableAction.Edit, ControllerName, x.Id.ToString(), "Idp template was edited successfully", x.Name);
            }
            catch (DbUpdateConcurrencyException ex)
            {
                _logger.LogError(ex, "Attempt to edit Idp template has failed");
                await _auditService.AddAuditRecord(this.User.Identity?.Name, LoggableAction.Edit, ControllerName, x.Id.ToString(), ex.Message, x.Name);
                throw;
            }

            return RedirectToAction(nameof(Index));
        }
        else
        {
            var errorMessage = ModelState.Values.SelectMany(value => value.Errors).Aggregate(
                            string.Empty,
                            (current, error) => current + error.ErrorMessage);
            // The audit entry for invalid input carries the joined model errors plus the template
            // id and name.
            await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Edit, ControllerName, x.Id.ToString(), errorMessage, x.Name);
        }

        return View(idpTemplateInput);
    }

    [PermissionAuthorize(PermissionEnum.Update)]
    public async Task<ActionResult> EditSample(long id)
    {
        // Returns 404 when either the sample or its Template is missing, because the template's
        // languages and access group are read below.
        var sample = await idpTemplateSampleService.GetByIdAsync(id);
        if (sample?.Template == null)
        {
            return NotFound();
        }

        // The sample's own id is passed along with the template id when asking for the semantic
        // element names.
        var elementNames = await idpTemplateSampleService.GetSemanticElementNamesAsync(sample.TemplateId, sample.Id);

        // The stored image goes into TemplateImageFileOld as bytes, separate from the
        // TemplateImageFile upload field that the create actions read.
        var sampleViewModel = new IdpTemplateSampleInputModel()
        {
            Id = sample.Id,
            Description = sample.Description,
            TemplateId = sample.TemplateId,
            PreviouslyUsedSemanticElementNames = elementNames,
            TemplateLanguages = sample.Template.Languages,
            ImageProcessingOptionsJson = sample.ImageProcessingString,
            TemplateImageFileOld = sample.TemplateImage,
            IdpTemplateStructureJson = sample.TemplateString,
            DisabledEditActions = await IsDisableEditViewModelAsync(sample.Template.AccessGroupId, PermissionEnum.Update),
        };

        return View(sampleViewModel);
    }

    [PermissionAuthorize(PermissionEnum.Update)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> EditSample(IdpTemplateSampleInputModel sampleInput)
    {
        // The whole input is mapped to IdpTemplateSampleModelEdit, so which fields reach
        // UpdateAsync depends on that AutoMapper profile.
        if (ModelState.IsValid)
        {
            try
            {
                var sample = _mapper.Map<IdpTemplateSampleModelEdit>(sampleInput);
                await idpTemplateSampleService.UpdateAsync(sample);
                await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Edit, ControllerName, sampleInput.Id.ToString(), "Idp template sample was edited successfully");
            }
            catch (DbUpdateConcurrencyException ex)
            {
                _logger.LogError(ex, "Attempt to edit Idp template sample has failed");
                await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Edit, ControllerName, sampleInput.Id.ToString(), ex.Message);
                throw;
            }

            return RedirectToAction(nameof(Index));
        }
        else
        {
            var errorMessage = ModelState.Values.SelectMany(value => value.Errors).Aggregate(
                            string.Empty,
                            (current, error) => current + error.ErrorMessage);
            await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Edit, ControllerName, sampleInput.Id.ToString(), errorMessage);
        }

        return View(sampleInput);
    }

    [PermissionAuthorize(PermissionEnum.Delete)]
    public async Task<ActionResult> Delete(int id)
    {
        // The GET shows the confirmation page for an existing template, or 404.
        var idpTemplate = await idpTemplatesEntityService.GetByIdAsync(id);

        if (idpTemplate == null)
        {
            return NotFound();
        }

        return View(idpTemplate);
    }

    [PermissionAuthorize(PermissionEnum.Delete)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> Delete(int id, IFormCollection collection)
    {
        // A template used by a process cannot be deleted: the model error makes ModelState
        // invalid, so the confirmation view is shown again with the message.
        var inUse = await idpTemplatesEntityService.UsingInProcessAsync(id);
        if (inUse)
        {
            ModelState.AddModelError(string.Empty, _localizer["Delete_Error_Dependency"]);
        }

        // The template is loaded after the usage check so that its name can label the audit entry
        // and it can be shown again.
        var idpTemplate = await idpTemplatesEntityService.GetByIdAsync(id);

        if (ModelState.IsValid)
        {
            // A template that is missing by the time of the POST is audited with an empty name,
            // and the Index view is rendered directly instead of redirecting.
            if (idpTemplate == null)
            {
                await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Delete, ControllerName, id.ToString(), "Idp template not found", string.Empty);

                return View(nameof(Index));
            }

            try
            {
                await idpTemplatesEntityService.DeleteAsync(id);
                await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Delete, ControllerName, idpTemplate.Id.ToString(), "Idp template was deleted successfully", idpTemplate.Name);
                return RedirectToAction(nameof(Index));
            }
            catch (DbUpdateException ex)
            {
                await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Delete, ControllerName, idpTemplate.Id.ToString(), ex.Message, idpTemplate.Name);
                return View(nameof(Index));
            }
        }

        // Reached only when ModelState is invalid, for example when the template is in use.
        return View(idpTemplate);
    }

    [PermissionAuthorize(PermissionEnum.Delete)]
    public async Task<ActionResult> DeleteSample(int id)
    {
        // The GET shows the confirmation page for an existing sample, or 404.
        var idpTemplateSample = await idpTemplateSampleService.GetByIdAsync(id);

        if (idpTemplateSample == null)
        {
            return NotFound();
        }

        return View(idpTemplateSample);
    }

    [PermissionAuthorize(PermissionEnum.Delete)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> DeleteSample(int id, IFormCollection collection)
    {
        var idpTemplateSample = await idpTemplateSampleService.GetByIdAsync(id);
        if (idpTemplateSample == null)
        {
            return NotFound();
        }

        // A template must keep at least one sample: with a count of 1, the deletion is refused
        // with LastSampleError; with a count of 3, it goes ahead and leaves 2.
        var sampleCount = await idpTemplatesEntityService.CountSamplesAsync(idpTemplateSample.TemplateId);
        if (sampleCount == 1)
        {
            ModelState.AddModelError(string.Empty, _localizer["LastSampleError"]);
        }

        if (ModelState.IsValid)
        {
            try
            {
                await idpTemplateSampleService.DeleteAsync(id);
                await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Delete, ControllerName, idpTemplateSample.Id.ToString(), "Idp template sample was deleted successfully");
                return RedirectToAction(nameof(Index));
            }
            catch (DbUpdateException ex)
            {
                await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Delete, ControllerName, idpTemplateSample.Id.ToString(), ex.Message);
                return View(nameof(Index));
            }
        }

        // The refusal reasons, such as the last-sample rule, are joined and audited against the
        // sample id before the confirmation view is shown again.
        var errorMessage = ModelState.Values.SelectMany(value => value.Errors).Aggregate(
                            string.Empty,
                            (current, error) => current + error.ErrorMessage);
        await _auditService.AddAuditRecord(_currentUser.Login, LoggableAction.Delete, ControllerName, id.ToString(), errorMessage);

        return View(idpTemplateSample);
    }

    #endregion Template samples

    /// <summary>
    /// Recognizes words and their positions on an image.
    /// </summary>
    /// <param name="image">image.</param>
    /// <param name="request">serialized request with sample id, languages and image processing options.</param>
    /// <returns>Recognized text elements.</returns>
    [PermissionAuthorize(PermissionEnum.TablesView)]
    [HttpPost]
    [DisableRequestSizeLimit]
    public async Task<List<IdpTextElement>> GetWordPositions(IFormFile? image, string request)
    {
        try
        {
            // An empty request string yields default options; otherwise the JSON is deserialized
            // into the nested GetWordPositionsRequest.
            var requestOptions = string.IsNullOrEmpty(request) ? new GetWordPositionsRequest() : JsonSerializer.Deserialize<GetWordPositionsRequest>(request);

            byte[] imageBytes;
            ImageProcessingOptions? imageProcessingOptions = null;

            // When the request names a sample, both the image and the processing options come from
            // the stored sample and the upload is not read. Otherwise the upload is used, with a
            // PDF passed to the service with a null page number, and the options come from the
            // request.
            if (requestOptions.HasSample())
            {
                var sample = await idpTemplateSampleService.GetByIdAsync(requestOptions.SampleId!.Value);
                imageBytes = sample.TemplateImage;
                // The stored options JSON is parsed only when it is non-empty; otherwise
                // recognition runs with null options.
                imageProcessingOptions = !string.IsNullOrEmpty(sample.ImageProcessingString) ? JsonSerializer.Deserialize<ImageProcessingOptions>(sample.ImageProcessingString) : null;
            }
            else
            {
                imageBytes = await GetImageBytesAsync(image);
                imageProcessingOptions = requestOptions.ProcessingOptions;
            }

            var languages = requestOptions.Languages;
            // The request's languages go to the service together with the chosen image bytes and
            // options.
            return idpTemplatesService.GetWordPositions(imageBytes, languages, imageProcessingOptions);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occured while getting word positions");
            throw;
        }
    }

    [PermissionAuthorize(PermissionEnum.TablesView)]
    [HttpPost]
    public async Task<IdpTemplateResult> ApplyTemplate(IFormCollection data)
    {
        try
        {
            // Takes the first uploaded file. templateId is read with int.Parse, so a missing or
            // non-numeric value throws and is logged by the catch.
            var imageFormFile = data.Files[0] ?? throw new FileNotFoundException();
            var templateId = int.Parse(data["templateId"]!);
            await using var memoryStream = new MemoryStream();
            await imageFormFile.CopyToAsync(memoryStream);
            // Path.GetExtension keeps the leading dot; for example, "scan.png" gives ".png", which
            // the service receives with the bytes.
            var extension = Path.GetExtension(imageFormFile.FileName);
            var res = await idpTemplatesService.ApplyTemplate(templateId, extension, memoryStream.ToArray());

            return res;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ApplyTemplate error");
            throw;
        }
    }

    [PermissionAuthorize(PermissionEnum.TablesView)]
    [HttpPost]
    public async Task<IdpTemplateMatchesResult> ApplyTemplateToPdf(IFormCollection data)
    {
        try
        {
            var imageFormFile = data.Files[0] ?? throw new FileNotFoundException();
            var templateId = int.Parse(data["templateId"]!);

            await using var memoryStream = new MemoryStream();
            await imageFormFile.CopyToAsync(memoryStream);
            // pdfReader splits the PDF into one image byte array per page, and the template is
            // applied to each page on its own.
            var imageBytesArray = pdfReader.GetPages(memoryStream.ToArray());

            // Pages are stacked vertically: each page's matches get Y equal to the summed heights
            // of the earlier pages, and the width is the widest page. For example, pages of
            // 800x1000 and 850x1200 give matches at Y 0 and 1000 and a final image of 850x2200.
            var yOffset = 0;
            var maxWidth = 0;
            List<Base64Image> pageImages = new();
            List<IdpTemplateMatch> matches = new();
            foreach (var imageBytes in imageBytesArray)
            {
                // ".pdf" is passed as the extension for every page, even though the bytes are
                // rendered page images.
                var result = await idpTemplatesService.ApplyTemplate(templateId, ".pdf", imageBytes);

                matches.Add(new IdpTemplateMatch
                {
                    Y = yOffset,
                    TextElements = result.TextElements,
                    TableElements = result.TableElements,
                });

                yOffset += result.ResultImageHeight;
                maxWidth = Math.Max(maxWidth, result.ResultImageWidth);
                pageImages.Add(new Base64Image() { Base64 = result.ResultImageBase64Data, Width = result.ResultImageWidth, Height = result.ResultImageHeight });
            }

            var finalResult = new IdpTemplateMatchesResult
            {
                Matches = matches,
                ResultImageBase64Data = imageCreator.ConcatenateImages(pageImages),
                ResultImageWidth = maxWidth,
                ResultImageHeight = yOffset,
            };

            return finalResult;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ApplyTemplateToPdf error");
            throw;
        }
    }

    [PermissionAuthorize(PermissionEnum.TablesView)]
    [HttpPost]
    public async Task<IActionResult> GetImageFromPdf(IFormCollection data, int? pageNumber = null)
    {
        try
        {
            var imageFormFile = data.Files[0] ?? throw new FileNotFoundException();
            await using var memoryStream = new MemoryStream();
            await imageFormFile.CopyToAsync(memoryStream);
            // pageNumber is passed through as it is, null included, and the service result is
            // returned with 200.
            var base64images = idpTemplatesService.GetImageFromPdf(memoryStream.ToArray(), pageNumber);
            return Ok(base64images);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GetImageFromPdf error");
            throw;
        }
    }

    [PermissionAuthorize(PermissionEnum.TablesView)]
    [HttpPost]
    public async Task<IdpTemplateResult> TestTemplate(IFormCollection data)
    {
        try
        {
            // TryParse leaves templateId at 0 when the field is missing or not a number, which
            // selects the uploaded-file branch. A positive id uses the template's current sample
            // image instead.
            int.TryParse(data["templateId"], out var templateId);

            await using var memoryStream = new MemoryStream();
            if (templateId > 0)
            {
                var sample = await idpTemplateSampleService.GetCurrentSampleByTemplateIdAsync(templateId);
                await memoryStream.WriteAsync(sample.TemplateImage);
            }
            else
            {
                var imageFormFile = data.Files[0] ?? throw new FileNotFoundException();
                var imageBytes = await GetImageBytesAsync(imageFormFile);
                await memoryStream.WriteAsync(imageBytes);
            }

            memoryStream.Seek(0, SeekOrigin.Begin);
            // The template structure field is required: System.Text.Json throws on a null string,
            // and the catch logs that failure.
            var templateStructureJson = (string)data["templateStructure"]!;
            var processingOptionsJson = (string)data["imageProcessingOptions"]!;
            var templateStructure = JsonSerializer.Deserialize<IdpTemplateStructure>(templateStructureJson)!;
            // An empty processing options field means the test runs with null options.
            var processingOptions = !string.IsNullOrEmpty(processingOptionsJson) ? JsonSerializer.Deserialize<ImageProcessingOptions>(processingOptionsJson) : null;
            // languages is a comma-separated list of numbers cast to LanguageOptions; for example,
            // "1,3" gives two values. When the field is absent, the list is empty.
            var languages = data.TryGetValue("languages", out var l) ? GetLanguageOptions(l!) : [];

            // Task.Run moves the synchronous service call onto a thread-pool thread.
            var result = await Task.Run(() => idpTemplatesService.TestTemplate(templateStructure, languages, processingOptions, memoryStream.ToArray()));

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "TestTemplate error");
            throw;
        }
    }

    [PermissionAuthorize(PermissionEnum.TablesView)]
    [HttpPost]
    public async Task<IdpPreviewImageResponse> PreviewImageProcessing(IFormCollection data)
    {
        // Selects the image the same way as TestTemplate, but without a try/catch, so failures
        // reach the exception filter without being logged here.
        int.TryParse(data["templateId"], out int templateId);

        await using var memoryStream = new MemoryStream();
        byte[] imageBytes;
        if (templateId > 0)
        {
            var sample = await idpTemplateSampleService.GetCurrentSampleByTemplateIdAsync(templateId);
            await memoryStream.WriteAsync(sample.TemplateImage);
            memoryStream.Seek(0, SeekOrigin.Begin);
            imageBytes = memoryStream.ToArray();
        }
        else
        {
            var imageFormFile = data.Files[0] ?? throw new FileNotFoundException();
            // Only uploads use pageNumber; a missing or non-numeric value becomes null before
            // GetImageBytesAsync.
            var pageNumber = int.TryParse(data["pageNumber"], out var number) ? (int?)number : null;
            imageBytes = await GetImageBytesAsync(imageFormFile, pageNumber);
        }

        var templateStructureJson = (string)data["templateStructure"]!;
        var processingOptionsJson = (string)data["imageProcessingOptions"]!;
        var processingOptions = !string.IsNullOrEmpty(processingOptionsJson) ? JsonSerializer.Deserialize<ImageProcessingOptions>(processingOptionsJson) : null;
        var templateStructure = JsonSerializer.Deserialize<IdpTemplateStructure>(templateStructureJson)!;

        var result = await Task.Run(() => idpTemplatesService.PreviewImageProcessing(templateStructure, processingOptions, imageBytes));
        return result;
    }

    [PermissionAuthorize(PermissionEnum.TablesView)]
    [HttpGet]
    public async Task<ActionResult> TestTemplate(long id)
    {
        var idpTemplate = await idpTemplatesEntityService.GetByIdAsync(id);
        return View(idpTemplate);
    }

    [PermissionAuthorize(PermissionEnum.TablesView)]
    [HttpPost]
    [DisableRequestSizeLimit]
    public async Task<IdpTableLayout> RecognizeTable(IFormCollection data, IdpTablePropsElement tableProps)
    {
        // The table properties used for recognition are deserialized from the "tableProperties"
        // form field JSON.
        var imageFormFile = data.Files[0] ?? throw new FileNotFoundException();
        var tablePropsStr = (string)data["tableProperties"]!;
        var tableProperties = JsonSerializer.Deserialize<IdpTablePropsElement>(tablePropsStr)!;

        using var memoryStream = new MemoryStream();
        await imageFormFile.CopyToAsync(memoryStream);
        var imageBytes = memoryStream.ToArray();

        // The extension is the text after the last dot, compared case-insensitively; for example,
        // "scan.PDF" gives "PDF". PDFs go through GetImageFromPdf, which returns base64, and are
        // then decoded back to bytes. A name with no dot yields the whole name, which is not
        // treated as a PDF.
        var extension = imageFormFile.FileName.Split('.').Last();
        if (!string.IsNullOrEmpty(extension) && extension.Equals("pdf", StringComparison.OrdinalIgnoreCase))
        {
            var base64 = idpTemplatesService.GetImageFromPdf(imageBytes);
            imageBytes = Convert.FromBase64String(base64);
        }

        // Table layout recognition runs on a thread-pool thread through Task.Run.
        var result = await Task.Run(() => idpTemplatesService.RecognizeTableLayout(imageBytes, tableProperties));

        return result;
    }

    /// <summary>
    /// Detects PDFs by the upload's ContentType, not by its file name. For application/pdf, the
    /// requested page is rendered through the service, with null passed through; any other type is
    /// returned as the raw bytes.
    /// </summary>
    private async Task<byte[]> GetImageBytesAsync(IFormFile imageFormFile, int? pageNumber = null)
    {
        using var memoryStream = new MemoryStream();
        await imageFormFile.CopyToAsync(memoryStream);

        var imageBytes = memoryStream.ToArray();
        return imageFormFile.ContentType.Equals("application/pdf", StringComparison.OrdinalIgnoreCase)
            ? idpTemplatesService.GetImageBytesFromPdf(memoryStream.ToArray(), pageNumber)
            : imageBytes;
    }

    /// <summary>
    /// Each comma-separated item is parsed with int.Parse and cast to LanguageOptions, so a
    /// non-numeric item throws FormatException. An empty or null string gives an empty list.
    /// </summary>
    private static List<LanguageOptions> GetLanguageOptions(string languages)
    {
        if (!string.IsNullOrEmpty(languages))
        {
            return languages.Split(',').Select(p => (LanguageOptions)int.Parse(p)).ToList();
        }

        return [];
    }

    /// <summary>
    /// Splits on commas without trimming, so "a, b" yields "a" and " b"; an empty or null string
    /// gives an empty list.
    /// </summary>
    private static List<string> GetAiParameters(string param)
    {
        if (!string.IsNullOrEmpty(param))
        {
            return param.Split(',').ToList();
        }

        return [];
    }

    public sealed partial class GetWordPositionsRequest
    {
        /// <summary>
        /// GetWordPositions dereferences SampleId with ! once HasSample returns true.
        /// </summary>
        public int? SampleId { get; set; }

        public List<LanguageOptions> Languages { get; set; }

        /// <summary>
        /// Used only when no sample is named; otherwise the sample's stored options replace it.
        /// </summary>
        public ImageProcessingOptions? ProcessingOptions { get; set; }
    }
}
