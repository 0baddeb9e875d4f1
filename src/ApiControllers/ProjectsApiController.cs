/*
 * Exposes project listing, lookup, creation, version upload and download as bearer-authenticated
 * API actions, each of which writes an audit record through the base controller. Most public
 * actions come in pairs: one takes query or form parameters, and an "Ext" twin takes a bound DTO.
 * Both members of a pair call the same private helper, so validation and response codes stay
 * identical. Upload helpers follow a fixed order: maintenance-mode check, argument checks, reading
 * the first form file, authorization, validator plus extra ModelState rules, then either the
 * service call or a 400 that lists all ModelState errors. Download helpers resolve a version
 * record first, then read its stored file into a byte array for the response.
 */
using System.Text;
using AutoMapper;
using FluentValidation;
using FluentValidation.AspNetCore;
using Master.ApiModels;
using Master.Attributes;
using Master.Extensions;
using Master.Services;
using Master.Shared;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using NuGet.Versioning;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ApiControllers;

/// <summary>
/// The route template's [action] token makes each method name part of the URL, for example
/// api/Projects/GetProjectList. The service filter handles exceptions that an action does not catch
/// itself.
/// </summary>
[AuditDisplayName(Sections.Projects)]
[ApiController]
[ApiConventionType(typeof(DefaultApiConventions))]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<ProjectsApiController>))]
[Route("api/Projects/[action]")]
[Authorize(AuthenticationSchemes = "Bearer", Policy = AuthorizationPolicies.ApiOrHubTargetToken)]
public class ProjectsApiController(
    IStringLocalizer<SharedResource> localizer,
    IProjectService projectsService,
    IProjectListService projectListService,
    ISettingsService settingsService,
    ILogger<ProjectsApiController> logger,
    IMapper mapper,
    IZipService zipService,
    IAuditService auditService,
    IValidator<ProjectViewModelCreate> projectValidator,
    IMasterUser user,
    IFeatureManager featureManager,
    IAuthorizationService authorizationService)
    : AbstractApiControllerBase(auditService, user, featureManager, authorizationService)
{
    /// <summary>
    /// The filters are optional and are passed straight to the service, so with neither filter set,
    /// whatever the service returns for (null, null) is listed.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(ProjectListApiViewModel))]
    
    [PermissionAuthorize(PermissionEnum.AllowProjectsView)]
    [HttpGet]
    public async Task<IActionResult> GetProjectList(string accessGroupName = null, bool? isPrivate = null)
    {
        // Listing is audited as a generic read with no project id, before the list is fetched.
        await AddAuditRecord(LoggableAction.Read);
        var userName = User.Identity?.Name;
        logger.LogInformation("GetProjectList was called by user '{UserName}'", userName);

        var result = await GetProjectListInternalAsync(accessGroupName, isPrivate);

        return result;
    }

    /// <summary>
    /// Same result as GetProjectList, but the filters come from a JSON body instead of the query
    /// string.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(ProjectListApiViewModel))]
    
    [PermissionAuthorize(PermissionEnum.AllowProjectsView)]
    [HttpPost]
    public async Task<IActionResult> GetProjectListExt([FromBody] ProjectGetListByGroupApiData inputData)
    {
        await AddAuditRecord(LoggableAction.Read);
        var userName = User.Identity?.Name;
        logger.LogInformation("GetProjectListExt was called by user '{UserName}'", userName);

        var result = await GetProjectListInternalAsync(inputData.AccessGroupName, inputData.IsPrivate);

        return result;
    }

    [ProducesResponseType(200, Type = typeof(ProjectApiData))]
    
    [PermissionAuthorize(PermissionEnum.AllowProjectsView)]
    [HttpGet]
    public async Task<IActionResult> GetProject(int projectId)
    {
        try
        {
            var project = await projectsService.GetByIdAsync(projectId);
            // A soft-deleted project gets the same 404 text as a missing one, so callers cannot
            // tell the two cases apart.
            if (project == null || project.IsDeleted)
            {
                return StatusCode(404, $"The project with id: {projectId} doesn't exist");
            }
            // The audit record is written after the null check, once the project is known to exist.
            await AddAuditRecord(LoggableAction.Read, projectId, $"Project \"{project.Name}\" was read.",  project.Name);
            var apiModel = mapper.Map<ProjectApiData>(project);
            return Ok(apiModel);
        }
        catch (ItemNotFoundException ex)
        {
            await AddAuditRecord(LoggableAction.Read, projectId, $"The project with id: {projectId} doesn't exist");
            return StatusCode(404, $"The project with id: {projectId} doesn't exist");
        }
        catch (NotAuthorizedException ex)
        {
            await AddAuditRecord(LoggableAction.Read, projectId, ex.Message);
            return StatusCode(403, $"You don't have access to the project with id: {projectId}");
        }
        catch (Exception ex)
        {
            // Any other failure is audited with its message and answered with an empty 400, so the
            // exception text never reaches the client.
            await AddAuditRecord(LoggableAction.Read, projectId, ex.Message);
            return BadRequest();
        }
    }

    [ProducesResponseType(200, Type = typeof(bool))]
    
    [PermissionAuthorize(PermissionEnum.AllowProjectsView)]
    [HttpGet]
    public async Task<IActionResult> ProjectExists(int projectId)
    {
        try
        {
            // Only authorization failures are handled here; other exceptions go to the
            // controller's exception filter.
            var exists = await projectsService.ProjectExistsAsync(projectId);
            // A successful check is audited without the project id, unlike the 403 path below.
            await AddAuditRecord(LoggableAction.Read);
            return Ok(exists);
        }
        catch (NotAuthorizedException ex)
        {
            await AddAuditRecord(LoggableAction.Read,projectId, ex.Message);
            return StatusCode(403, $"You don't have access to the project with id: {projectId}");
        }
    }

    [ProducesResponseType(200)]
    [DisableRequestSizeLimit]
    
    [PermissionAuthorize(PermissionEnum.AllowProjectsVersionsManage)]
    [HttpPost]
    public async Task<IActionResult> UploadProjectVersion(int projectId, string entryPoint, string version, string? description = null, bool? isActual = false, bool? hasDependencies = false)
    {
        // The query-string variant; the version number, description and flags are forwarded to the
        // shared upload helper.
        var result = await UploadProjectVersionInternalAsync(projectId, version, description, isActual, hasDependencies);

        return result;
    }

    [ProducesResponseType(200)]
    [DisableRequestSizeLimit]
    
    [PermissionAuthorize(PermissionEnum.AllowProjectsVersionsManage)]
    [HttpPost]
    public async Task<IActionResult> UploadProjectVersionExt([FromForm] ProjectUploadVersionApiData inputData)
    {
        // The form variant: the DTO fields and the uploaded file both come from the same multipart
        // form.
        var result = await UploadProjectVersionInternalAsync(inputData.ProjectId, inputData.Version, inputData.Description, inputData.IsActual, inputData.HasDependencies);

        return result;
    }

    [ProducesResponseType(200, Type = typeof(FileResponse))]
    
    [PermissionAuthorize(PermissionEnum.AllowProjectsView)]
    [HttpPost]
    public async Task<IActionResult> DownloadProject(int projectId, string? version = null)
    {
        // Both download actions return the file as bytes inside a FileResponse wrapped in JSON,
        // not as a raw file stream.
        var result = await DownloadProjectInternalAsync(projectId, version);

        return result;
    }

    [ProducesResponseType(200, Type = typeof(FileResponse))]
    
    [PermissionAuthorize(PermissionEnum.AllowProjectsView)]
    [HttpPost]
    public async Task<IActionResult> DownloadProjectExt([FromBody]ProjectDownloadApiData inputData)
    {
        var result = await DownloadProjectInternalAsync(inputData.ProjectId, inputData.Version);

        return result;
    }

    /// <summary>
    /// The action returns a typed response instead of IActionResult, so error cases set the status
    /// code on HttpContext directly and return default.
    /// </summary>
    [ProducesResponseType(typeof(FileStreamResult), 200)]
    [FeatureGate(FeatureFlags.ProjectHashSum)]
    [PermissionAuthorize(PermissionEnum.AllowDownladingOfProjectVersions)]
    [HttpGet]
    public async Task<DownloadProjectVersionResponse> DownloadProjectVersion([FromQuery] string fileId)
    {
        // The file id must parse as a Guid, for example "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
        // any other text gets 400 before the service is called.
        if (!Guid.TryParse(fileId, out var id))
        {
            HttpContext.Response.StatusCode = 400;
            return default;
        }

        var projectVersion = await projectsService.GetVersionAsync(id);
        if (projectVersion == null)
        {
            HttpContext.Response.StatusCode = 404;
            return default;
        }

        try
        {
            var project = await projectsService.GetByIdAsync(projectVersion.ProjectId);
            // Beyond the attribute check, the caller's rights are checked against the project that
            // owns this version, using the same download permission.
            await ThrowExceptionIfAuthorizationIsfailedAsync(project, PermissionEnum.AllowDownladingOfProjectVersions);
        }
        catch (NotAuthorizedException)
        {
            HttpContext.Response.StatusCode = 403;
            return default;
        }

        // await using keeps the stream open until the method exits, so the byte array is built
        // before the stream is disposed.
        await using var fileStream = await projectsService.GetFileAsync(projectVersion);

        // The extension comes from the zip service by file type. The other download path uses
        // FileType.ToExtensionString instead.
        var extension = zipService.GetArchiveExtensionByFileType(projectVersion.FileType);
        // Path.ChangeExtension adds the dot when needed, so project "Billing" with extension "zip"
        // gives "Billing.zip"; a null name becomes "" and yields an empty file name.
        var filename = Path.ChangeExtension(projectVersion.Project.Name ?? "", extension);
        await AddAuditRecord(LoggableAction.Download, "ProjectVersions", projectVersion.Id, "Project version was downloaded successfully", $"{projectVersion.Project.Name} v {projectVersion.Version}");
        return new DownloadProjectVersionResponse
        {
            FileName = filename, FileData = fileStream.ToBytes()
        };
    }


    /// <summary>
    /// Uploads a new project.
    /// </summary>
    /// <param name="version">Version following this rules: https://semver.org/</param>
    /// <param name="hasDependencies">If nothing passed "false" will be used</param>
    /// <param name="isPrivate">If nothing passed "false" will be used</param>
    /// <returns>The ID of the project</returns>
    [ProducesResponseType(200)]
    [DisableRequestSizeLimit]
    
    [PermissionAuthorize(PermissionEnum.AllowProjectsCreate)]
    [HttpPost]
    public async Task<IActionResult> UploadProject(string name, string description = null, string version = null, bool? hasDependencies = false,
                                                    long? accessGroupId = null, bool? isPrivate = false)
    {
        var result = await UploadProjectInternalAsync(name, description, version, hasDependencies, accessGroupId, isPrivate);

        return result;
    }

    [ProducesResponseType(200)]
    [DisableRequestSizeLimit]
    
    [PermissionAuthorize(PermissionEnum.AllowProjectsCreate)]
    [HttpPost]
    public async Task<IActionResult> UploadProjectExt([FromForm] ProjectUploadApiData inputData)
    {
        var result = await UploadProjectInternalAsync(inputData.Name, inputData.Description, inputData.Version, inputData.HasDependencies,
                                                        inputData.AccessGroupId, inputData.IsPrivate);

        return result;
    }

    /// <summary>
    /// Supplies the base class with its audit section, and is also interpolated into the
    /// version-upload audit path as "Projects/ActiveVersion".
    /// </summary>
    protected override Sections Section => Sections.Projects;

    /// <summary>
    /// Collects the messages of every ModelState entry, one line each, so validator errors and
    /// manually added errors appear in one 400 body; with no errors it returns an empty string.
    /// </summary>
    protected string GetModelStateErrors()
    {
        var sb = new StringBuilder();
        foreach (var err in ModelState.Values)
        {
            foreach (var errItem in err.Errors)
            {
                sb.AppendLine(errItem.ErrorMessage);
            }
        }

        return sb.ToString();
    }

    private async Task<IActionResult> UploadProjectVersionInternalAsync(int projectId, string version, string? description = null, bool? isActual = false, bool? hasDependencies = false)
    {
        // Maintenance mode blocks uploads before any input is read, returning a problem-details
        // response.
        var status = await settingsService.GetMaintenanceModeAsync();
        if (status.IsMaintenanceModeActivated())
        {
            return Problem("Maintenance mode is activated");
        }

        // Id 0 is treated as missing, because an omitted int parameter binds to 0.
        if (projectId == 0)
        {
            logger.LogWarning("Validation error: Project id is required. Request: {@Request}", projectId);
            return BadRequest("Project id is required");
        }

        if (string.IsNullOrEmpty(version))
        {
            logger.LogWarning("Validation error: Project version is required. Request: {@Request}", version);
            return BadRequest(" Project version is required");
        }

        // Validate version value
        if (!version.TryParseNormalizeVersion(out NuGetVersion versionNormalized))
        {
            logger.LogWarning("Validation error: Project version is required. Request: {@Request}", version);
            return BadRequest("");
        }

        // Reading Request.Form throws when the request is not a form post; that case is reported
        // with the same message as an empty attachment list.
        try
        {
            if (!Request.Form.Files.Any())
            {
                return BadRequest("Request attachment is required");
            }
        }
        catch (Exception e)
        {
            return BadRequest("Request attachment is required");
        }
        var userName = User.Identity.Name;
        logger.LogInformation("UploadProjectVersion was called by user '{UserName}'", userName);

        // Only the first uploaded file is used; any others are ignored.
        using var fileReceiver = new FileReceiver(Request.Form.Files[0]);
        if (!fileReceiver.TryGetStream())
        {
            throw new MissingMemberException("Project archive is not found or empty");
        }

        // The archive type is detected from the stream before the entry point is read from the
        // same stream.
        var fileType = zipService.GetFileType(fileReceiver.Stream);

        string entryPoint;
        RpaProject project;
        try
        {
            project = await projectsService.GetByIdAsync(projectId);
            // Authorization runs after the project lookup and before the archive is inspected, so
            // an unauthorized caller never has the archive parsed.
            await ThrowExceptionIfAuthorizationIsfailedAsync(project, PermissionEnum.AllowProjectsVersionsManage);

            entryPoint = await zipService.GetMainEntryPoint(fileReceiver.Stream);
        }
        catch (ItemNotFoundException e)
        {
            return NotFound(e.Message);
        }
        catch (NotSupportedException e)
        {
            return BadRequest(e.Message);
        }

        var projectInput = new ProjectViewModelCreate
        {
            Id = projectId,
            Name = project.Name,
            Description = description,
            EntryPoint = entryPoint,
            Version = version
        };

        // Validator errors are put into ModelState rather than returned at once, so the
        // version-order rule below also runs and every problem is reported together.
        var projectValidateResult = await projectValidator.ValidateAsync(projectInput);
        if (!projectValidateResult.IsValid)
        {
            projectValidateResult.AddToModelState(ModelState);
        }

        // Existing versions are compared as NuGet versions, not strings, so 1.10.0 ranks above
        // 1.9.0. This needs at least one existing version, because First throws on an empty
        // sequence.
        var previousVersion = project.ProjectVersions.Select(s => NuGetVersion.Parse(s.Version)).OrderByDescending(o => o).First();

        // Equal versions are rejected too: with 1.2.0 stored, uploading 1.2.0 fails, while 1.2.1
        // or 1.3.0 passes.
        if (NuGetVersion.TryParse(version, out NuGetVersion currentVersion) && currentVersion <= previousVersion)
        {
            ModelState.AddModelError("version", $"New project version must be higher than previous. Last version is {previousVersion}");
        }
        if (ModelState.IsValid)
        {
            var newActiveVersion = mapper.Map<ProjectVersionModel>(projectInput);
            // The nullable flags fall back to false when the client sends null.
            newActiveVersion.IsActive = isActual ?? false;
            newActiveVersion.FileStream = fileReceiver.Stream;
            newActiveVersion.HasDependencies = hasDependencies ?? false;
            newActiveVersion.FileType = fileType;
            // The stored version is the normalized form, so "1.3" is saved as "1.3.0".
            newActiveVersion.Version = currentVersion.ToNormalizedString();

            var result = await projectListService.UploadVersionAsync(newActiveVersion);
            await AddAuditRecord(LoggableAction.Create, $"{Section}/ActiveVersion", result.Id, $"New version \"{result.Version}\" has been created for project \"{project.Name}\"", $"Project: \"{project.Name}\", version: \"{result.Version}\"");
            return Ok();
        }

        var error = GetModelStateErrors();
        logger.LogWarning("Validation error: {Errors}.", error);
        // Rejected uploads are audited under the project id, with the combined error text as the
        // message.
        await AddAuditRecord(LoggableAction.Create, projectId, error);
        return BadRequest(error);

    }

    private async Task<IActionResult> DownloadProjectInternalAsync(int projectId, string version)
    {
        var userName = User.Identity.Name;
        logger.LogInformation("DownloadProject was called by user '{UserName}'", userName);

        if (projectId == 0)
        {
            logger.LogWarning("Validation error: Project id is required. Request: {@Request}", projectId);
            return BadRequest("Project id is required");
        }

        // Validate version value
        if (version != null && !version.TryParseNormalizeVersion(out NuGetVersion _))
        {
            logger.LogWarning("Validation error: Incorrect version.");
            return BadRequest("Incorrect version");
        }
        RpaProjectVersion projectVersion;
        try
        {
            projectVersion = await projectsService.FindVersionAsync(projectId, version);
            if (projectVersion == null)
            {
                // A null lookup result is turned into an exception so that it shares the
                // ItemNotFoundException 404 path below.
                throw new ItemNotFoundException();
            }
            // The download is audited as successful before the file itself is read.
            await AddAuditRecord(LoggableAction.Download, projectId, $"Project was downloaded successfully", projectVersion.Name);
        }
        catch (NotAuthorizedException)
        {
            return StatusCode(403);
        }
        catch (InvalidOperationException e)
        {
            // Only the LINQ empty-sequence message is turned into a "version not found" text; any
            // other InvalidOperationException gives a 404 with an empty body.
            return StatusCode(404, e.Message == "Sequence contains no elements." ? $"Project version {version} is not found" : "");
        }
        catch (ItemNotFoundException e)
        {
            return StatusCode(404, e.Message);
        }
        catch (EntityNotFoundException e)
        {
            // The message is written straight to the response and an empty result is returned, so
            // MVC adds no further body.
            HttpContext.Response.StatusCode = 404;
            await AddAuditRecord(LoggableAction.Read,  projectId, $"Project version {version} is not found");
            await Response.WriteAsync($"Project version {version} is not found");
            return new EmptyResult();
        }

        await using var fileStream = await projectsService.GetFileAsync(projectVersion);

        // The file name is built from the project name in the same way as in
        // DownloadProjectVersion, but the extension comes from ToExtensionString.
        var filename = Path.ChangeExtension(projectVersion.Project.Name ?? "", projectVersion.FileType.ToExtensionString());

        return Ok(new FileResponse { Key = filename, Value = fileStream.ToBytes() });

    }

    private async Task<IActionResult> UploadProjectInternalAsync(string name, string? description = null, string? version = null, bool? hasDependencies = false, long? accessGroupId = null, bool? isPrivate = false)
    {
        var status = await settingsService.GetMaintenanceModeAsync();
        if (status.IsMaintenanceModeActivated())
        {
            return Problem("Maintenance mode is activated");
        }

        var userName = User.Identity.Name;
        logger.LogInformation("UploadProject was called by user '{UserName}'", userName);

        // Unlike the version upload, Request.Form is read here without a try block.
        if (!Request.Form.Files.Any())
        {
            return BadRequest("Request attachment is required");
        }
        using var fileReceiver = new FileReceiver(Request.Form.Files[0]);
        if (!fileReceiver.TryGetStream())
        {
            // A stream that cannot be read becomes a localized ModelState error, not an exception,
            // and the entry point is still read from the receiver's stream afterwards.
            ModelState.AddModelError("file", localizer[fileReceiver.Error]);
        }

        string entryPoint;
        try
        {
            entryPoint = await zipService.GetMainEntryPoint(fileReceiver.Stream);
        }
        catch (NotSupportedException e)
        {
            return BadRequest(e.Message);
        }

        // input data passed to project creation must have property access group and project access, 
        // no entity is passed
        // so we test empty entitiy with inputdata to setup data for ProjectModelNew and tested ModelState errors 
        var projectInput = new ProjectViewModelCreate
        {
            Name = name,
            Description = description,
            EntryPoint = entryPoint,
            Version = NuGetVersion.Parse(version).ToNormalizedString(),
            AccessGroupId = accessGroupId,
            IsPrivate = isPrivate.HasValue && isPrivate.Value
        };

        var projectValidateResult = await projectValidator.ValidateAsync(projectInput);
        if (!projectValidateResult.IsValid)
        {
            projectValidateResult.AddToModelState(ModelState);
        }
        
        if (ModelState.IsValid)
        {
            var project = mapper.Map<ProjectModelNew>(projectInput);
            project.HasDependencies = hasDependencies ?? false;
            project.FileStream = fileReceiver.Stream;
            // The file type is detected only after validation has passed, just before the project
            // is created.
            project.FileType = zipService.GetFileType(fileReceiver.Stream);
            
            // The project record is created from the mapped model together with the uploaded
            // stream, and the service returns the new project id, which is used for the audit
            // record.
            var newProjectId = await projectListService.CreateAsync(project);

            await AddAuditRecord(LoggableAction.Create, newProjectId, "Project was created successfully", project.ProjectName);
            return Ok();
        }

        var error = GetModelStateErrors();
        logger.LogWarning("Validation error: {Errors}.", error);
        // No project exists yet, so the failure is audited with a null id.
        await AddAuditRecord(LoggableAction.Create, null, error);
        return BadRequest(error);

    }

    /// <summary>
    /// Each project entity is mapped one by one to its API shape, and the list is wrapped in the
    /// envelope declared in the ProducesResponseType attributes.
    /// </summary>
    private async Task<IActionResult> GetProjectListInternalAsync(string accessGroupName, bool? isPrivate)
    {
        var projects = await projectsService.GetAllAsync(accessGroupName, isPrivate);
        var projectsApiData = projects.Select(s =>
        {
            var api = mapper.Map<ProjectApiData>(s);
            return api;
        }).ToList();

        return Ok(new ProjectListApiViewModel {Projects = projectsApiData});
    }
}
