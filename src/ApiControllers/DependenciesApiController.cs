/*
 * Serves dependency listing, version listing, upload and download under api/Dependencies. Each
 * action needs the JWT policy and its own permission attribute. Requests are validated here,
 * passed to IDependenciesService, and the service models are mapped to API models with AutoMapper.
 * Uploads and downloads take an IFileTypeSettings from FileTypeSettingsProvider, chosen by the
 * dependency's file type, which controls how the incoming file is received and what content type
 * and file name a download gets. Storage access failures become 403 with a localized message,
 * database update failures become 409, and audit records go through the base class's
 * AddAuditRecord.
 */
using System.Text.RegularExpressions;
using AutoMapper;
using Master.Api.Extensions;
using Master.ApiControllers;
using Master.ApiModels;
using Master.Attributes;
using Master.Services;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Specifications;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Entities;
using Master.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using DependencyVersion = Master.ViewModels.DependencyVersion;
using IMasterUser = EVVIVIO.Master.Common.Identity.IMasterUser;
using Microsoft.FeatureManagement;

namespace Master.ApiControllers;

/// <summary>
/// Service for interacting with Dependencies
/// </summary>
[Authorize(AuthenticationSchemes = JwtBearerDefaults.AuthenticationScheme, Policy = "ApiOrHubTargetToken")]
[Route("api/Dependencies/[action]")]
[ApiController]
[AuditDisplayName(Sections.DependenciesApi)]
[ApiConventionType(typeof(BaseApiConventions))]
public class DependenciesApiController : AbstractApiControllerBase
{
	protected override Sections Section => Sections.DependenciesApi;

	private readonly IDependenciesService _dependenciesService;
	private readonly IMapper _mapper;
	private readonly ILogger<DependenciesApiController> _logger;
	private readonly IStringLocalizer<SharedResource> _localizer;

	public DependenciesApiController(IDependenciesService dependenciesService, IMapper mapper, IAuditService auditService, IMasterUser user, IFeatureManager featureManager, ILogger<DependenciesApiController> logger, IStringLocalizer<SharedResource> localizer) : base(auditService, user, featureManager)
	{
		_dependenciesService = dependenciesService;
		_mapper = mapper;
		_logger = logger;
		_localizer = localizer;
	}

	/// <summary>
	/// List Dependencies filtered by NameFilter
	/// </summary>
	[PermissionAuthorize(PermissionEnum.DependenciesList)]
	[HttpGet]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(DependenciesList))]
	public async Task<IActionResult> List([FromQuery] DependenciesListRequest request)
	{
		await AddAuditRecord(LoggableAction.List);
		
		// Missing paging values become skip 0 and take 10, so a request carrying only NameFilter
		// asks the service for the first ten entries.
		DependenciesListModel dependenciesModel = await _dependenciesService.ListAsync(request.NameFilter, request.Skip ?? 0, request.Take ?? 10);
		var dependencies = _mapper.Map<DependenciesList>(dependenciesModel);

		return Ok(dependencies);
	}

	/// <summary>
	/// Reads the same request from the JSON body instead of the query string and, unlike List,
	/// writes no audit record.
	/// </summary>
	[PermissionAuthorize(PermissionEnum.DependenciesList)]
	[HttpPost]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(DependenciesList))]
	public async Task<IActionResult> ListExt([FromBody]DependenciesListRequest request)
	{
		DependenciesListModel dependenciesModel = await _dependenciesService.ListAsync(request.NameFilter, request.Skip ?? 0, request.Take ?? 10);
		var dependencies = _mapper.Map<DependenciesList>(dependenciesModel);

		return Ok(dependencies);
	}

	/// <summary>
	/// Returns the list of versions of the dependency.
	/// </summary>
	/// <param name="id">Dependency Id</param>
	[PermissionAuthorize(PermissionEnum.DependenciesVersionsDownload)]
	[HttpGet("{id}")]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(DependencyVersionsList))]
	public async Task<IActionResult> Versions(int id)
	{
		var versionsModel = await _dependenciesService.VersionsListAsync(id);
		// An empty version list returns 404, so an unknown id and an id with no versions look the
		// same to the caller. The audit record below is written only when versions exist.
		if (!versionsModel.Any())
		{
			return NotFound();
		}

		await AddAuditRecord(LoggableAction.List, Sections.Dependencies.ToString());
		
		var dependencyVersionsList = new DependencyVersionsList
		{
			Versions = _mapper.Map<List<DependencyVersion>>(versionsModel)
		};

		return Ok(dependencyVersionsList);
	}

	/// <summary>
	/// Create or edit Dependency/DependencyVersion
	/// Response: 200 Ok
	/// </summary>

	[PermissionAuthorize(PermissionEnum.DependenciesCreate)]
	[DisableRequestSizeLimit]
	[HttpPost]
	[ProducesResponseType(StatusCodes.Status200OK)]
	public async Task<IActionResult> Upload([FromForm] DependencyNew dependency)
	{
		// The validation errors and the request are logged before the 400 response lists the model
		// state messages.
		if (!ModelState.IsValid)
		{
			_logger.LogWarning("Validation error: {Errors}. Request: {Request}", GetValidationErrors(), dependency);
            return BadRequest(ModelState.GetErrorMessages());
		}

		// An existing dependency keeps its stored file type, as in UploadVersion; only a new
		// dependency takes the type the caller sends, because it has no stored type yet.
		var existingDependency = await _dependenciesService.GetAsync(dependency.Name);
		IFileTypeSettings settings = existingDependency != null
			? FileTypeSettingsProvider.Get(existingDependency.FileType)
			: FileTypeSettingsProvider.Get(FileTypesConverter.Convert(dependency.FileType));

		// The using declaration keeps the receiver, and the stream it produces, alive until the
		// method returns, which is after the service has used the stream. A false result from
		// TryGetStream returns 400 before anything is stored.
		using var fileReceiver = new FileReceiver(dependency.File);
		if (!fileReceiver.TryGetStream(settings))
		{
			return BadRequest("File not received");
		}

		try
		{
			// When no dependency has this name, the dependency is created together with its first
			// version. Otherwise the same form is mapped to a new version of the existing
			// dependency. In both branches the audit record is written only after the service call
			// succeeds.
			if (existingDependency == null)
			{
				DependencyModelNew newDependency = _mapper.Map<DependencyModelNew>(dependency);
				newDependency.Version.FileStream = fileReceiver.Stream;

				await _dependenciesService.CreateAsync(newDependency);
				await AddAuditRecord(LoggableAction.Create, newDependency.Id, string.Empty, newDependency.Name);
			}
			else
			{
				DependencyVersionModelNew newDependencyVersion = _mapper.Map<DependencyVersionModelNew>(dependency);
				newDependencyVersion.FileStream = fileReceiver.Stream;

				await _dependenciesService.UploadVersionAsync(existingDependency.Id, newDependencyVersion);
				await AddAuditRecord(LoggableAction.Create, existingDependency.Id, string.Empty, existingDependency.Name);
			}
		}
		catch (DbUpdateException)
		{
			// A database update failure during create or version upload returns 409 with no body.
			return Conflict();
		}
		catch (UnauthorizedAccessException ex)
		{
			// The exception message is passed as the argument of the localized StorageAccessDenied
			// text.
			return StatusCode(StatusCodes.Status403Forbidden, _localizer["StorageAccessDenied", ex.Message].Value);
		}

		return Ok();
	}

	/// <summary>
	/// Upload new version for Dependency. Response: 200 Ok
	/// </summary>

	[PermissionAuthorize(PermissionEnum.DependenciesVersionsCreate)]
	[DisableRequestSizeLimit]
	[HttpPost]
	[ProducesResponseType(StatusCodes.Status200OK)]
	public async Task<IActionResult> UploadVersion([FromForm] DependencyVersionNew dependencyVersion)
	{
		if (!ModelState.IsValid)
		{
			_logger.LogWarning("Validation error: {Errors}. Request: {Request}", GetValidationErrors(), dependencyVersion);
			return BadRequest(ModelState.GetErrorMessages());
		}

		// The form is mapped before the dependency lookup. The mapped model is only used once the
		// dependency exists and a file was received.
		DependencyVersionModelNew newDependencyVersion = _mapper.Map<DependencyVersionModelNew>(dependencyVersion);

		Dependency dependency = await _dependenciesService.GetAsync(dependencyVersion.DependencyId);
		if (dependency == null)
		{
			return NotFound();
		}

		// The file is taken from the raw form rather than from the bound model. Only the first
		// attached file is used and any others are ignored.
		if (!Request.Form.Files.Any())
		{
			return BadRequest("Request attachment is required");
		}

		// The file type always comes from the stored dependency, never from the request.
		IFileTypeSettings settings = FileTypeSettingsProvider.Get(dependency.FileType);

		using var fileReceiver = new FileReceiver(Request.Form.Files[0]);
		if (!fileReceiver.TryGetStream(settings))
		{
			return BadRequest("File not received");
		}

		newDependencyVersion.FileStream = fileReceiver.Stream;

		// Unlike Upload, this audit record is written before the service call, so it is kept even
		// when the upload then fails with 409 or 403.
		await AddAuditRecord(LoggableAction.Create, Sections.Dependencies.ToString());
		
		try
		{
			await _dependenciesService.UploadVersionAsync(dependency.Id, newDependencyVersion);
		}
		catch (DbUpdateException)
		{
			return Conflict();
		}
		catch (UnauthorizedAccessException ex)
		{
			return StatusCode(StatusCodes.Status403Forbidden, _localizer["StorageAccessDenied", ex.Message].Value);
		}

		return Ok();
	}

	/// <summary>
	/// Use POST method if the dependency name contains '/' character
	/// </summary>
	[PermissionAuthorize(PermissionEnum.DependenciesVersionsDownload)]
	[HttpGet("{dependency}/{version}")]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(FileStreamResult))]
	public async Task<IActionResult> Download(string dependency, string version)
	{
		return await DownloadInternalAsync(dependency, version);
	}

	[PermissionAuthorize(PermissionEnum.DependenciesVersionsDownload)]
	[HttpPost]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(FileStreamResult))]
	public async Task<IActionResult> DownloadExt([FromBody]DependencyDownloadApiModel inputData)
	{
		// A missing body or an empty dependency or version returns 400 without calling the shared
		// download path or writing an audit record.
		if (inputData == null || string.IsNullOrEmpty(inputData.Dependency) || string.IsNullOrEmpty(inputData.Version))
			return BadRequest();

		return await DownloadInternalAsync(inputData.Dependency, inputData.Version);
	}

	private async Task<IActionResult> DownloadInternalAsync(string dependency, string version)
    {
        try
        {
            // The version needs two to six dot-separated numeric parts of 1 to 10 digits each,
            // plus an optional suffix: a hyphen, at least one letter, then 1 to 20 digits, dots,
            // word characters or hyphens. For example "1.2.3" and "1.2.3-beta1" pass, while "1"
            // fails because it has no dotted part.
            string versionRegexPattern = "^\\d{1,10}(\\.\\d{1,10}){1,5}(?:-(?:([a-zA-Z])+)[\\d\\.\\w-]{1,20})?$";
            if(!Regex.IsMatch(version, versionRegexPattern))
                return BadRequest("Entered version is not in the correct format");

            // The lookup and file retrieval sit inside the try, so an EntityNotFoundException from
            // them becomes 404 and an UnauthorizedAccessException becomes 403.
            var dependencyVersion = await _dependenciesService.GetVersionAsync(dependency, version);
            var fileSettings = FileTypeSettingsProvider.Get(dependencyVersion.Dependency.FileType);
            var fileName = fileSettings.GetFileName(dependencyVersion);
            var file = await _dependenciesService.GetFileAsync(dependencyVersion);

            // The success audit record is written only after the file has been obtained, so a
            // failed retrieval is never logged as a download.
            await AddAuditRecord(LoggableAction.VersionDownload, Sections.Dependencies.ToString(), dependencyVersion.Id, 
                "Dependency was downloaded successfully", dependencyVersion.Name);
            
            // The content type and the suggested download name both come from the file-type
            // settings of the version's dependency.
            return File(file, fileSettings.ContentType, fileName);
        }
        catch (EntityNotFoundException)
        {
            // A not-found download is still audited, with a null entity id.
            await AddAuditRecord(LoggableAction.VersionDownload, Sections.Dependencies.ToString(), null, "Entity not found");
            
            return NotFound();
        }
        catch (UnauthorizedAccessException ex)
		{
			return StatusCode(StatusCodes.Status403Forbidden, _localizer["StorageAccessDenied", ex.Message].Value);
		}
        catch (Exception ex)
        {
           // Any other exception, including a version that fails the later steps, returns 400
           // carrying the exception message.
           return BadRequest(ex.Message);
        }
    } 
}
