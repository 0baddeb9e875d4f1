using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.ComponentModel.DataAnnotations;
using System.IO;
using Master.Attributes;
using Master.Services;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.Constants;
using EVVIVIO.Master.IDP.Core.Interfaces;
using EVVIVIO.Master.IDP.Core.Models.Entities;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using ApiModels = Master.ApiModels;

namespace Master.ApiControllers;

/// <summary>
/// Every action is routed as api/Idp/{action name}, so renaming a method or an [ActionName] changes
/// its public URL. The "Idp" feature gate and the JWT bearer scheme apply to every action below.
/// </summary>
[FeatureGate("Idp")]
[Authorize(AuthenticationSchemes = JwtBearerDefaults.AuthenticationScheme)]
[Route("api/Idp/[action]")]
[ApiController]
[AuditDisplayName(Sections.Idp)]
[Tags("IDP subsystem")]
public class IdpApiController : AbstractApiControllerBase
{
    /// <summary>
    /// Audit records written by this controller are filed under this section.
    /// </summary>
    protected override Sections Section => Sections.Idp;

    private readonly IIdpTemplatesService _idpTemplatesService;
    private readonly IIdpQueueService _idpQueueService;
    private readonly IIdpProcessesService _idpProcessesService;
    private readonly IIdpStorageService _idpStorageService;

    private readonly IIdpTemplatesEntityService _idpTemplatesEntityService;

    private readonly IPdfReader _pdfReader;
    private readonly ILogger<IdpApiController> _logger;

    public IdpApiController(
        IIdpTemplatesService idpTemplatesService,
        IIdpQueueService idpQueueService,
        IIdpProcessesService idpProcessesService,
        IIdpTemplatesEntityService idpTemplatesEntityService,
        IPdfReader pdfReader,
        ILogger<IdpApiController> logger,
        IIdpStorageService idpStorageService
        ,IAuditService auditService
        ,IMasterUser user
        ,IFeatureManager featureManager)
        : base(auditService, user, featureManager)
    {
        _idpTemplatesService = idpTemplatesService;
        _idpQueueService = idpQueueService;
        _idpProcessesService = idpProcessesService;
        _idpStorageService = idpStorageService;
        _idpTemplatesEntityService = idpTemplatesEntityService;
        _pdfReader = pdfReader;
        _logger = logger;
    }


    /// <summary>
    /// Recognizes a document using the specified recognition template and processes it, returning the recognition
    /// results in a simplified format.
    /// </summary>
    /// <remarks>The uploaded file must be an image. The method uses the specified template to determine how
    /// recognition is performed. The combination of the file extension and template influences which recognition
    /// engine and logic are applied. If the template is not found or recognition fails, an appropriate error response
    /// is returned.</remarks>
    /// <param name="templateName">The name of the recognition template to use for processing the image. This must correspond to an existing template
    /// on the server.</param>
    /// <param name="file">The image file to be recognized. Must be provided as a form file and match one of the supported image types.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an ActionResult with the
    /// recognition result. Returns 200 OK with the recognition result if successful; 400 Bad Request if the file is
    /// invalid or not an image; 404 Not Found if the template does not exist; 403 Forbidden if access is denied.</returns>
    [ProducesResponseType(200, Type = typeof(IdpTemplateResultSimple))]
    [HttpPost("{templateName}")]
    [PermissionAuthorize(PermissionEnum.IdpTemplatesRecognize)]
    public async Task<ActionResult<IdpTemplateResultSimple>> Recognize(string templateName, IFormFile? file)
    {
        // The file is read from Request.Form.Files, not from the bound "file" parameter. Only the
        // first attached file is used and any others are ignored.
        if (!TryReceiveFile(out var formFile, out var message))
        {
            _logger.LogWarning("Validation error: {Errors}. Request: {@Request}", message, file);
            return BadRequest(message);
        }

        // The file is checked before the template name, so a request missing both gets the file
        // error.
        if (string.IsNullOrEmpty(templateName))
        {
            _logger.LogWarning("Validation error: Template name is required. Request: {@Request}", templateName);
            return BadRequest("Template name is required");
        }

        try
        {
            var idpTemplateEntity = await _idpTemplatesEntityService.GetByNameAsync(templateName);
            if (idpTemplateEntity == null)
            {
                return NotFound();
            }

            var extension = Path.GetExtension(formFile.FileName);

            // The extension keeps its leading dot, for example ".png", or is empty when the name
            // has none. It is passed through unchecked, so this action does not enforce the
            // image-extension list used by the upload actions.
            var result = await _idpTemplatesService.ApplyTemplate(idpTemplateEntity.Id, extension, formFile.Bytes);

            // A null result from ApplyTemplate is reported as 403, the same status as
            // NotAuthorizedException below.
            if (result == null)
            {
                return StatusCode(403);
            }


            // The audit record is written only after a successful recognition. Rejected or failed
            // requests leave no record here.
            await AddAuditRecord(LoggableAction.Action, idpTemplateEntity.Id, $"Recognize request with file {formFile.FileName}", templateName);
            return Ok(new IdpTemplateResultSimple(result));
        }
        catch (NotAuthorizedException ex)
        {
            return StatusCode(403, ex.Message);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
        catch (IOException)
        {
            // Any IOException raised while applying the template is reported to the client as a
            // non-image upload.
            return BadRequest("Attached file is not image.");
        }
    }

    /// <summary>
    /// Same as Recognize, but accepts data as form-data object instead of route parameters and multipart data.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.IdpTemplatesRecognize)]
    [HttpPost]
    public async Task<IActionResult> RecognizeExt([FromForm] ApiModels.IdpRecognizeApiModel inputData)
    {
        if (!TryReceiveFile(out var formFile, out var message))
        {
            _logger.LogWarning("Validation error: {Errors}. Request: {@Request}", message, inputData);
            return BadRequest(message);
        }

        // An empty form TemplateName yields 400 here, while an unknown name yields 404 below.
        if (string.IsNullOrEmpty(inputData.TemplateName))
        {
            return StatusCode(400, "Template name is required");
        }

        try
        {
            var idpTemplateEntity = await _idpTemplatesEntityService.GetByNameAsync(inputData.TemplateName);
            if (idpTemplateEntity == null)
            {
                return StatusCode(404);
            }

            var extension = Path.GetExtension(formFile.FileName);
            var result = await _idpTemplatesService.ApplyTemplate(idpTemplateEntity.Id, extension, formFile.Bytes);

            if (result == null)
            {
                return StatusCode(403);
            }

            await AddAuditRecord(LoggableAction.Action, idpTemplateEntity.Id, $"RecognizeExt request with file {formFile.FileName}", inputData.TemplateName);
            return Ok(new IdpTemplateResultSimple(result));
        }
        catch (NotAuthorizedException ex)
        {
            return StatusCode(403, ex.Message);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
        catch (IOException)
        {
            return BadRequest("Attached file is not image.");
        }
    }

    /// <summary>
    /// Recognizes multiple pages of the document using the specified recognition template and processes it, returning the recognition
    /// results of each page in a simplified format.
    /// </summary>
    /// <remarks>The uploaded file must be a pdf document. Each page is recognized with the specified template.
    /// If the template is not found or recognition fails, an appropriate error response is returned.</remarks>
    /// <param name="templateName">The name of the recognition template to use for processing the image. This must correspond to an existing
    /// template on the server.</param>
    /// <param name="file">The pdf file to be recognized.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an ActionResult with the
    /// recognition result. Returns 200 OK with the recognition result if successful; 400 Bad Request if the file is
    /// invalid or not pdf; 404 Not Found if the recognition template does not exist; 403 Forbidden if access is denied.</returns>
    [PermissionAuthorize(PermissionEnum.IdpTemplatesRecognize)]
    [HttpPost("{templateName}")]
    [ProducesResponseType(200, Type = typeof(List<IdpTemplateResultSimple>))]
    public async Task<IActionResult> RecognizeMultiple(string templateName, IFormFile? file)
    {
        // RecognizeMultiple has no extension check. A file that is not a PDF fails in GetPages and
        // ends in the catch-all below as a 400.
        if (!TryReceiveFile(out var formFile, out var message))
        {
            _logger.LogWarning("Validation error: {Errors}.", message);
            return BadRequest(message);
        }

        try
        {
            var idpTemplateEntity = await _idpTemplatesEntityService.GetByNameAsync(templateName);
            if (idpTemplateEntity == null)
            {
                return NotFound();
            }

            // The whole document is split into per-page byte arrays in memory before any page is
            // recognized.
            var pages = _pdfReader.GetPages(formFile.Bytes);

            var result = new List<IdpTemplateResultSimple>();
            // Pages are recognized one after another, and the result list keeps page order. The
            // first failing page aborts the request, and results already computed for earlier
            // pages are discarded.
            foreach (var page in pages)
            {
                var resultPage = await RecognizePage(page);
                result.Add(resultPage);
            }

            // The audit record is written only when every page succeeded.
            await AddAuditRecord(LoggableAction.Action, idpTemplateEntity.Id, $"RecognizeMultiple request with file {formFile.FileName}", templateName);
            return Ok(result);

            async Task<IdpTemplateResultSimple> RecognizePage(byte[] page)
            {
                // Each page is passed with a fixed ".pdf" extension, whatever the uploaded file
                // was named. A null result here is wrapped as it is, not turned into 403 as in
                // Recognize.
                var resultEntity = await _idpTemplatesService.ApplyTemplate(idpTemplateEntity.Id, ".pdf", page);
                return new IdpTemplateResultSimple(resultEntity);
            }

        }
        catch (NotAuthorizedException ex)
        {
            return StatusCode(403, ex.Message);
        }
        catch (ItemNotFoundException)
        {
            return NotFound();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "RecognizeMultiple error");
            return BadRequest("Error duiring page recognition.");
        }
    }

    /// <summary>
    /// Path.GetExtension returns the extension with its dot, or an empty string when there is none.
    /// An empty extension is rejected before the lookup, so the constant must list extensions in
    /// the same dotted form.
    /// </summary>
    private static bool IsAllowedFileExtension(string fileName)
    {
        var ext = Path.GetExtension(fileName);

        return !string.IsNullOrEmpty(ext) &&
                IdpConstants.AllowedImageExtensions.Contains(ext);
    }


    /// <summary>
    /// Uploads a file to the specified IDP process for processing and recognition.
    /// </summary>
    /// <remarks>
    /// The process name is provided in the route. Only files that conform to the process's supported formats can be uploaded. Uploaded files will be automatically associated with the specified recognition process and queued for recognition. If the file format is unsupported or the specified recognition process is not found, the method will return an error response.
    /// </remarks>
    /// <param name="processName">The name of the IDP process to which the file will be uploaded. This must correspond to an existing process.</param>
    /// <param name="file">The file to upload. Must not be null or empty.</param>
    /// <returns>
    /// A 200 OK response containing the unique identifier assigned to the uploaded file if successful.
    /// A 400 Bad Request response if the file is missing, not a valid file format, or does not match the supported file
    /// formats.
    /// A 404 Not Found response if the specified process does not exist.
    /// </returns>
    [PermissionAuthorize(PermissionEnum.IdpUploadFile)]
    [HttpPost("{processName}")]
    [ProducesResponseType(200, Type = typeof(Guid))]
    [ProducesResponseType(400)]
    public async Task<IActionResult> Files(string processName, IFormFile? file)
    {
        // The audit record is written before any validation, so rejected uploads are audited too.
        await AddAuditRecord(LoggableAction.Action);
        if (!TryReceiveFile(out var formFile, out var message))
        {
            _logger.LogWarning("Validation error: {Errors}.", message);
            return BadRequest(message);
        }
        
        // The extension is checked before the process lookup. An unsupported file therefore gets
        // 400 even when the process name is unknown as well.
        if (!IsAllowedFileExtension(formFile.FileName))
        {
            _logger.LogWarning("Validation error: unsupported file extension. FileName: {FileName}.",
                formFile.FileName
                );
            // This message is fixed text. It must be edited whenever
            // IdpConstants.AllowedImageExtensions changes.
            return BadRequest("Unsupported file format. Allowed formats: jpg, jpeg, png, bmp, tiff, tif.");
        }

        var processId = await _idpProcessesService.GetProcessIdByName(processName);
        if (!processId.HasValue)
        {
            return NotFound("The IDP process is not found");
        }

        // The file is stored first and then queued. If AddItem throws, the stored file stays
        // without a queue item.
        var idpFile = await _idpStorageService.UploadFileAsync(formFile.Bytes, formFile.FileName);

        var queueItem = await _idpQueueService.AddItem(processId.Value, idpFile);
        // Only the GUID is returned here. FilesExt also returns the numeric Id.
        return Ok(queueItem.Guid);
    }

    /// <summary>
    /// Same as Files, but the result contains additional Id field.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.IdpUploadFile)]
    [HttpPost("{processName}")]
    [ProducesResponseType(200, Type = typeof(ApiModels.IdpFileUploadResult))]
    [ProducesResponseType(400)]
    public async Task<IActionResult> FilesExt(string processName, IFormFile? file)
    {
        await AddAuditRecord(LoggableAction.Action);
        if (!TryReceiveFile(out var formFile, out var message))
        {
            _logger.LogWarning("Validation error: {Errors}.", message);
            return BadRequest(message);
        }

        if (!IsAllowedFileExtension(formFile.FileName))
        {
            _logger.LogWarning("Validation error: unsupported file extension. FileName: {FileName}.",
                formFile.FileName
            );
            return BadRequest("Unsupported file format. Allowed formats: jpg, jpeg, png, bmp, tiff, tif.");
        }

        var processId = await _idpProcessesService.GetProcessIdByName(processName);
        if (!processId.HasValue)
        {
            return NotFound("The IDP process is not found");
        }

        var idpFile = await _idpStorageService.UploadFileAsync(formFile.Bytes, formFile.FileName);

        var queueItem = await _idpQueueService.AddItem(processId.Value, idpFile);
        return Ok(new ApiModels.IdpFileUploadResult
        {
            Guid = queueItem.Guid,
            Id = queueItem.Id
        });
    }

    /// <summary>
    /// Uploads a file to the specified IDP process for processing and recognition. 
    /// </summary>
    /// <remarks>
    /// The process name is provided in the form along with the file. Only files that conform to the process's supported formats can be uploaded. Uploaded files will be automatically associated with the specified recognition process and queued for recognition. If the file format is unsupported or the specified recognition process is not found, the method will return an error response.
    /// </remarks>
    /// <param name="inputData">The IdpFile file to upload. Must contain valid file, name of the IDP process.</param>
    /// <returns>
    /// A 200 OK response containing the unique identifier assigned to the uploaded file if successful.
    /// A 400 Bad Request response if the file is missing, not a valid file format, does not match the supported file formats,
    /// or the specified process does not exist.
    /// </returns>
    [PermissionAuthorize(PermissionEnum.IdpUploadFile)]
    [HttpPost]
    [ProducesResponseType(200, Type = typeof(ApiModels.IdpFileUploadResult))]
    [ProducesResponseType(400)]
    public async Task<IActionResult> FilesExt([FromForm] ApiModels.IdpFileApiModel inputData)
    {
        // This overload shares the FilesExt action name with the route-based one. They are told
        // apart by the extra route segment versus form-only data.
        await AddAuditRecord(LoggableAction.Action);

        if (!TryReceiveFile(out var formFile, out var message))
        {
            _logger.LogWarning("Validation error: {Errors}. Request: {@Request}", message, inputData);
            return BadRequest(message);
        }

        if (!IsAllowedFileExtension(formFile.FileName))
        {
            _logger.LogWarning("Validation error: unsupported file extension. FileName: {FileName}. Request: {@Request}",
                formFile.FileName, inputData);
            return BadRequest("Unsupported file format. Allowed formats: jpg, jpeg, png, bmp, tiff, tif.");
        }

        // The process name is checked only after the file, so a request missing both gets the file
        // error.
        if (string.IsNullOrEmpty(inputData.ProcessName))
        {
            return BadRequest("IDP process name is required");
        }

        var processId = await _idpProcessesService.GetProcessIdByName(inputData.ProcessName);
        if (!processId.HasValue)
        {
            // Unlike the route-based overloads, an unknown process here gives 400, not 404, as the
            // summary above states.
            return BadRequest("The IDP process is not found");
        }

        var idpFile = await _idpStorageService.UploadFileAsync(formFile.Bytes, formFile.FileName);

        var queueItem = await _idpQueueService.AddItem(processId.Value, idpFile);
        return Ok(new ApiModels.IdpFileUploadResult
        {
            Guid = queueItem.Guid,
            Id = queueItem.Id
        });
    }

    /// <summary>
    /// Upload a PDF file to a specified IDP process, splitting it by pages
    /// </summary>    
    /// <param name="processName">The name of the IDP process.</param>
    /// <param name="file">The PDF file to upload.</param>
    /// <returns>
    /// A list of unique identifiers for each page of the uploaded file if successful.
    /// A 400 Bad Request response if the file is missing or not PDF file.
    /// A 404 Not Found response if the specified process does not exist.
    /// </returns>
    [PermissionAuthorize(PermissionEnum.IdpUploadFile)]
    [HttpPost("{processName}")]
    [ProducesResponseType(200, Type = typeof(List<ApiModels.IdpFileUploadResult>))]
    [ProducesResponseType(400)]
    public async Task<IActionResult> FilesMultiple(string processName, IFormFile? file)
    {
        // FilesMultiple writes no audit record and does no extension check. Whether the file is a
        // PDF is decided only by whether Docnet can load it.
        if (!TryReceiveFile(out var formFile, out var message))
        {
            _logger.LogWarning("Validation error: {Errors}.", message);
            return BadRequest(message);
        }

        // The process is resolved before the PDF is parsed, so an unknown process gives 404 even
        // for a file that is not a PDF.
        var processId = await _idpProcessesService.GetProcessIdByName(processName);
        if (!processId.HasValue)
        {
            return NotFound("The IDP process is not found");
        }

        var pages = new List<byte[]>();
        try
        {
            pages = _pdfReader.GetPages(formFile.Bytes);
        }
        catch (Docnet.Core.Exceptions.DocnetLoadDocumentException)
        {
            return BadRequest("File should have pdf format.");
        }

        var baseFileName = Path.GetFileNameWithoutExtension(formFile.FileName);
        var fileExtension = Path.GetExtension(formFile.FileName);
        var results = new List<ApiModels.IdpFileUploadResult>();
        for (var i = 0; i < pages.Count; i++)
        {
            // Page numbers start at 1 and go between the base name and the original extension. For
            // example, "scan.pdf" with 3 pages becomes "scan1.pdf", "scan2.pdf" and "scan3.pdf".
            var filename = $"{baseFileName}{i + 1}{fileExtension}";
            // Each page is stored and queued on its own. If a later page fails, earlier pages stay
            // queued even though the client gets no list of them.
            var idpFile = await _idpStorageService.UploadFileAsync(pages[i], filename);

            var queueItem = await _idpQueueService.AddItem(processId.Value, idpFile);
            results.Add(new ApiModels.IdpFileUploadResult
            {
                Guid = queueItem.Guid,
                Id = queueItem.Id
            });
        }
        // A PDF with zero pages returns 200 with an empty list.
        return Ok(results);
    }

    /// <summary>
    /// Tries to receive the first attached file from requst.
    /// In case of error, this function returns false and error message in <paramref name="message"/> parameter
    /// </summary>
    /// <param name="file">Returns the received attached file</param>
    /// <param name="message">Error message</param>
    /// <returns>True if file was received. False if error ocurred while receiving file from request.</returns>
    private bool TryReceiveFile(out FormFile? file, out string message)
    {
        // Both out values are set first, so every return path leaves them defined.
        file = null;
        message = string.Empty;

        try
        {

            var formFile = Request.Form.Files.FirstOrDefault();

            // No attachment returns false with an empty message, so the caller answers 400 with an
            // empty body.
            if (formFile is null)
            {
                return false;
            }

            // The bytes are copied out of the receiver's stream before the using scope disposes it
            // at method exit. The returned FormFile therefore never depends on the stream.
            using var receiver = new FileReceiver(formFile);
            if (!receiver.TryGetStream())
            {
                message = "File is not found or empty";
                return false;
            }

            file = new FormFile(formFile.FileName, receiver.Stream.ToBytes());
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "TryReceiveFile error");
            message = "Request attachment is required";
            return false;
        }
    }

    /// <summary>
    /// Gets the next completed recognition result of the specified IDP process.
    /// </summary>
    /// <param name="processName">The name of the IDP process.</param>
    /// <returns>HTTP 200 - queue item, 404 - process not found, 204 - no completed item is available.</returns>
    [PermissionAuthorize(PermissionEnum.IdpUploadFile)]
    [HttpGet("{processName:required}")]
    [ActionName("ResultByProcess")]
    public async Task<ActionResult<IdpTemplateResultSimple>> GetResultItem(string processName, CancellationToken token)
    {
        await AddAuditRecord(LoggableAction.Action);
        // The route requires processName, so this check only catches an empty value that still
        // reached the action.
        if (string.IsNullOrEmpty(processName))
        {
            _logger.LogWarning("Validation error: processName is null. Request: {@Request}", processName);
            return BadRequest();
        }

        // The id is looked up only to answer 404 for an unknown process. The queue is then queried
        // by name, not by id.
        var processId = await _idpProcessesService.GetProcessIdByName(processName);
        if (!processId.HasValue)
        {
            return NotFound($"Idp process \"{processName}\" not found.");
        }


        // Items in either the Complete or the CompleteWithError status are taken, so the result
        // can describe a failed recognition.
        var queueItem = await _idpQueueService.GetItem(IdpQueueItemStatus.Complete, IdpQueueItemStatus.CompleteWithError, token, processName);

        if (queueItem == null)
        {
            // 204 means the process exists but has no finished item at the moment.
            return NoContent();
        }

        var resultJsonString = queueItem.ResultJson;

        // An item without ResultJson is answered with 400 and an empty body.
        if (resultJsonString is null)
        {
            return BadRequest();
        }

        // The stored JSON is deserialized as the full IdpTemplateResult and then reduced to the
        // simple form, together with the item's GUID and numeric Id.
        var result = JsonSerializer.Deserialize<IdpTemplateResult>(resultJsonString);
        return Ok(new IdpTemplateResultSimple(result, queueItem.Guid, queueItem.Id));
    }

    /// <summary>
    /// Gets the next completed recognition result of the IDP process named in inputData.
    /// </summary>
    /// <param name="inputData">Message model with IdpProcessName property.</param>
    /// <returns>HTTP 200 - queue item, 404 - process not found, 204 - no completed item is available.</returns>
    [PermissionAuthorize(PermissionEnum.IdpUploadFile)]
    [HttpPost]
    [ActionName("ResultByProcessExt")]
    public async Task<IActionResult> GetResultItemExt([FromBody] ApiModels.IdpGetResultItemApiModel inputData, CancellationToken token)
    {
        await AddAuditRecord(LoggableAction.Action);

        // This action reads the name from the JSON body. Otherwise it follows the same steps and
        // statuses as ResultByProcess.
        if (string.IsNullOrEmpty(inputData.ProcessName))
        {
            _logger.LogWarning("Validation error: processName is null. Request: {@Request}", inputData);
            return BadRequest();
        }

        var processId = await _idpProcessesService.GetProcessIdByName(inputData.ProcessName);
        if (!processId.HasValue)
        {
            return NotFound($"Idp process \"{inputData.ProcessName}\" not found.");
        }

        var queueItem = await _idpQueueService.GetItem(IdpQueueItemStatus.Complete, IdpQueueItemStatus.CompleteWithError, token, inputData.ProcessName);

        if (queueItem == null)
        {
            return NoContent();
        }

        var resultJsonString = queueItem.ResultJson;

        if (resultJsonString is null)
        {
            return BadRequest();
        }

        var result = JsonSerializer.Deserialize<IdpTemplateResult>(resultJsonString);
        return Ok(new IdpTemplateResultSimple(result, queueItem.Guid, queueItem.Id));
    }

    /// <summary>
    /// Gets recognition result by queue item Guid.
    /// </summary>
    /// <param name="id">queue item message identifier.</param>
    /// <returns>HTTP 200 - queue item, 404 - item not found, 400 - item has no result.</returns>
    [PermissionAuthorize(PermissionEnum.IdpUploadFile)]
    [HttpGet("{id:required:guid}")]
    [ActionName("ResultById")]
    public async Task<ActionResult<IdpTemplateResultSimple>> GetResultItemById(Guid id, CancellationToken token)
    {
        await AddAuditRecord(LoggableAction.Action);
        // A null item is answered with 404, and an item with no ResultJson yet with 400.
        var queueItem = await _idpQueueService.GetItem(id, token);

        if (queueItem == null)
        {
            return NotFound();
        }

        var resultJsonString = queueItem.ResultJson;

        if (resultJsonString is null)
        {
            return BadRequest();
        }

        var result = JsonSerializer.Deserialize<IdpTemplateResult>(resultJsonString);
        return Ok(new IdpTemplateResultSimple(result, queueItem.Guid, queueItem.Id));
    }

    /// <summary>
    /// Gets recognition result by queue item Numeric Id.
    /// </summary>
    /// <param name="id">queue item numeric identifier.</param>
    /// <returns>HTTP 200 - queue item, 404 - item not found, 400 - item has no result.</returns>
    [PermissionAuthorize(PermissionEnum.IdpUploadFile)]
    [HttpGet("{id:long}")]
    [ActionName("ResultByNumericId")]
    public async Task<ActionResult<IdpTemplateResultSimple>> GetResultItemByNumericId(long id, CancellationToken token)
    {
        await AddAuditRecord(LoggableAction.Action);
        // This overload of GetItem takes the numeric queue id, not the GUID.
        var queueItem = await _idpQueueService.GetItem(id, token);

        if (queueItem == null)
        {
            return NotFound();
        }

        var resultJsonString = queueItem.ResultJson;

        if (resultJsonString is null)
        {
            return BadRequest();
        }

        var result = JsonSerializer.Deserialize<IdpTemplateResult>(resultJsonString);
        return Ok(new IdpTemplateResultSimple(result, queueItem.Guid, queueItem.Id));
    }

    /// <summary>
    /// Represents a file with associated name and binary content. 
    /// </summary>
    /// <param name="FileName">The name of the file, including any file extension.</param>
    /// <param name="Bytes">The binary content of the file.</param>    
    private sealed record FormFile(string FileName, byte[] Bytes);
}
