/*
 * Serves HTTP endpoints for listing, reading, existence-checking, uploading and downloading
 * project templates and their versioned files. Most operations come in pairs: one takes query
 * parameters and an "Ext" variant takes a bound model, and both forward to a shared private helper
 * so the two routes behave the same. The upload helpers run their checks in a fixed order:
 * maintenance mode, required values, request format (file-name suffix, attached form file, version
 * string), opening the first form file as a stream, and validation of the built model. Only after
 * all of these pass is the list service called and an audit record written. The read and download
 * paths load data through the template service, write audit records, and return either mapped API
 * data or the file bytes.
 */
using AutoMapper;
using FluentValidation;
using Master.ApiModels;
using Master.Attributes;
using Master.Extensions;
using Master.Services;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NuGet.Versioning;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.FeatureManagement;

namespace Master.ApiControllers
{
	[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiOrHubTargetToken")]
	[Route("api/ProjectTemplates/[action]")]
	[ServiceFilter(typeof(ApiExceptionFilterAttribute<ProjectTemplatesApiController>))]
	[ApiConventionType(typeof(DefaultApiConventions))]
	[ApiController]
	[AuditDisplayName(Sections.ProjectTemplates)]
	public partial class ProjectTemplatesApiController : AbstractApiControllerBase
	{
		private readonly IStringLocalizer<Shared.SharedResource> _localizer;
		private readonly IProjectTemplateService _templatesService;
		private readonly IProjectTemplateListService _templatesListService;
		private readonly ISettingsService _settingsService;

		private readonly ILogger<ProjectTemplatesApiController> _logger;
		private readonly IMapper _mapper;
        /// <summary>
        /// Used by both upload helpers on the fully built ProjectTemplateVersionModel; its error
        /// messages are joined with ';' into the 400 response body.
        /// </summary>
        private readonly IValidator<ProjectTemplateVersionModel> _createValidator;

        /// <summary>
        /// Reports ProjectTemplates as the section to the base controller, matching the
        /// AuditDisplayName attribute on the class.
        /// </summary>
        protected override Sections Section => Sections.ProjectTemplates;

        /// <summary>
        /// Keeps the template, list, settings, logging, mapping and validation services for this
        /// controller; the audit, user, feature-manager and authorization services are passed to
        /// the base class.
        /// </summary>
        public ProjectTemplatesApiController(IStringLocalizer<Shared.SharedResource> localizer,
			IProjectTemplateService templatesService,
			IProjectTemplateListService templatesListService,
			ISettingsService settingsService,
			ILogger<ProjectTemplatesApiController> logger,
			IMapper mapper,
			IAuditService auditService,
			IValidator<ProjectTemplateVersionModel> createValidator,
            IMasterUser user,
            IFeatureManager featureManager,
			IAuthorizationService authorizationService) :base(auditService, user, featureManager, authorizationService)
        {
			_localizer = localizer;
			_templatesService = templatesService;
			_templatesListService = templatesListService;
			_settingsService = settingsService;
			_logger = logger;
			_mapper = mapper;
            _createValidator = createValidator;
        }

		/// <summary>
		/// Получение информации обо всех шаблонах
		/// </summary>
		/// <param name="templateType">Тип шаблона</param>
		[PermissionAuthorize(PermissionEnum.ReadProjectTemplates)]
		[HttpGet]
		[ProducesResponseType(200, Type = typeof(ProjectTemplateListApiViewModel))]
		public async Task<IActionResult> GetTemplates(ProjectTemplateType? templateType)
		{
			// The null-conditional allows a missing identity, which then yields a null name in the
			// audit comment and the log.
			string userName = User.Identity?.Name;
			const LoggableAction Action = LoggableAction.Read;
			// The audit record is written before the lookup, so a read is recorded even if the
			// service call then throws.
			await AddAuditRecord(Action, comment: $"GetTemplates was called by user '{userName}'");
            _logger.LogInformation("GetTemplates was called by user '{UserName}'", userName);
            // A null templateType is passed on unchanged; the service decides what a missing type
            // selects.
            var templates = await _templatesService.GetAllAsync(templateType);

            // Each entity is mapped on its own and the list is wrapped in the view model, so an
            // empty result gives 200 with an empty Templates list.
            var apiTemplates = templates.Select(s => _mapper.Map<ProjectTemplateApiData>(s)).ToList();

			return Ok(new ProjectTemplateListApiViewModel { Templates = apiTemplates });
		}

		/// <summary>
		/// Получение шаблона
		/// </summary>
		/// <param name="templateId">Идентификатор шаблона в СУБД</param>
		[PermissionAuthorize(PermissionEnum.ReadProjectTemplates)]
		[ProducesResponseType(200, Type = typeof(ProjectTemplateApiData))]
		[HttpGet]
		public async Task<IActionResult> GetTemplate(int templateId)
		{
			// Declared outside the try so the mapped value can be returned after the try/catch
			// blocks.
			var templateApiData = default(ProjectTemplateApiData);
			try
			{
				var template = await _templatesService.GetByIdAsync(templateId);

				// A soft-deleted template gets the same 404 as a missing one, and no audit record
				// is written in either case.
				if (template == null || template.IsDeleted)
				{
					return StatusCode(404, $"The project template with id: {templateId} doesn't exist");
				}

				await AddAuditRecord(LoggableAction.Read, templateId, $"Template \"{template.Name}\" was read.", template.Name);

				templateApiData = _mapper.Map<ProjectTemplateApiData>(template);
			}
			catch (EVVIVIO.Master.Common.Exceptions.NotAuthorizedException)
			{
				// The denial is audited with the requested id and then rethrown, so the response
				// comes from the controller's exception filter rather than from this method.
				await AddAuditRecord(LoggableAction.Read, templateId, $"You don't have access to the project template with id: {templateId}");
				throw;
			}
			catch (Exception ex)
			{
				// Any other failure is audited and then rethrown, so the exception filter on the
				// controller produces the error response.
				await AddAuditRecord(LoggableAction.Read, templateId, ex.Message);
				throw;
			}
			

			return Ok(templateApiData);
		}

		/// <summary>
		/// Проверка наличия шаблона
		/// </summary>
		/// <param name="templateId">Идентификатор шаблона в СУБД</param>
		/// <param name="templateName">Имя шаблона</param>
		[PermissionAuthorize(PermissionEnum.ReadProjectTemplates)]
		[ProducesResponseType(200, Type = typeof(bool))]
		[HttpGet]
		public async Task<IActionResult> TemplateExists([FromQuery] int? templateId, [FromQuery] string templateName)
		{
			try
			{
				// Exactly one identifier must be given. Both or neither returns 400 before any
				// audit record is written.
				if (templateName != null && templateId != null)
				{
					return BadRequest();
				}

				if (templateName == null && templateId == null)
				{
					return BadRequest();
				}

				// The audit is written before the lookup. On the id path templateName is null, so
				// the comment is interpolated with an empty name.
				await AddAuditRecord(LoggableAction.Read, templateId, $"Template \"{templateName}\" was read.", templateName);

				// Picks the service overload by whichever identifier was supplied; the earlier
				// checks guarantee only one is set here.
				if (templateId != null)
				{
					var isExistsTemplate = await _templatesService.TemplateExistsAsync(templateId.Value);

					return Ok(isExistsTemplate);
				}
				else
				{
					var isExistsTemplate = await _templatesService.TemplateExistsAsync(templateName);

					return Ok(isExistsTemplate);
				}
			}
			catch (EVVIVIO.Master.Common.Exceptions.NotAuthorizedException ex)
			{
				// Unlike GetTemplate, a denial here is turned into a 403 response instead of being
				// rethrown; any other exception still reaches the exception filter.
				if (templateId != null)
				{
                    await AddAuditRecord(LoggableAction.Read, templateId, ex.Message);
                    return StatusCode(403, $"You don't have access to the project template with id: {templateId}");
				}
				else
				{
                    await AddAuditRecord(LoggableAction.Read, comment: ex.Message);
                    return StatusCode(403, $"You don't have access to the project template: {templateName}");
				}
			}
		}


        /// <summary>
        /// Проверка наличия шаблона
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ReadProjectTemplates)]
        [ProducesResponseType(200, Type = typeof(bool))]
        [HttpPost]
        public async Task<IActionResult> TemplateExistsExt([FromBody] ProjectTemplateExistsApiData inputData)
        {
            // Follows the same rules as TemplateExists, but reads both identifiers from a JSON
            // body instead of the query string.
            try
            {
                if (inputData.TemplateName != null && inputData.TemplateId != null)
                {
                    return BadRequest();
                }

                if (inputData.TemplateName == null && inputData.TemplateId == null)
                {
                    return BadRequest();
                }

                await AddAuditRecord(LoggableAction.Read, inputData.TemplateId, $"Template \"{inputData.TemplateName}\" was read.", inputData.TemplateName);

                if (inputData.TemplateId != null)
                {
                    var isExistsTemplate = await _templatesService.TemplateExistsAsync(inputData.TemplateId.Value);

                    return Ok(isExistsTemplate);
                }
                else
                {
                    var isExistsTemplate = await _templatesService.TemplateExistsAsync(inputData.TemplateName);

                    return Ok(isExistsTemplate);
                }
            }
            catch (EVVIVIO.Master.Common.Exceptions.NotAuthorizedException ex)
            {
                if (inputData.TemplateId != null)
                {
                    await AddAuditRecord(LoggableAction.Read, inputData.TemplateId, ex.Message);
                    return StatusCode(403, $"You don't have access to the project template with id: {inputData.TemplateId}");
                }
                else
                {
                    await AddAuditRecord(LoggableAction.Read, comment: ex.Message);
                    return StatusCode(403, $"You don't have access to the project template: {inputData.TemplateName}");
                }
            }
        }

        /// <summary>
        /// Загрузка версии шаблона
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditProjectTemplate)]
		[ProducesResponseType(200)]
		[DisableRequestSizeLimit]
		[HttpPost]
        public async Task<IActionResult> UploadTemplateVersion(
			[BindRequired] int templateId, 
			[BindRequired] string fileName, 
			[BindRequired] string version,
			string? description = null,
			bool? isActual = false,
            bool? hasDependencies = false)
        {
			// Query-string variant. When isActual and hasDependencies are omitted, both default to
			// false before reaching the helper.
			var result = await UploadTemplateVersionInternalAsync(
				templateId,
				fileName,
                version,
                description,
                isActual,
                hasDependencies);

            return result;
        }

        /// <summary>
        /// Загрузка версии шаблона
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditProjectTemplate)]
        [ProducesResponseType(200)]
        [DisableRequestSizeLimit]
        [HttpPost]
        public async Task<IActionResult> UploadTemplateVersionExt([FromForm] ProjectTemplateUploadVersionApiData inputData)
        {
            // Form-bound variant, so the metadata fields and the file arrive in the same multipart
            // form that the helper reads through Request.Form.
            var result = await UploadTemplateVersionInternalAsync(
                inputData.TemplateId,
                inputData.FileName,
                inputData.Version,
                inputData.Description,
                inputData.IsActual,
                inputData.HasDependencies);

            return result;
        }


        /// <summary>
        /// Загрузка шаблона
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ReadProjectTemplates)]
		[HttpPost]
		public async Task<IActionResult> DownloadTemplate([BindRequired] int templateId, string? version = null)
		{
			// Query-parameter variant; a null version is passed through, and the helper's service
			// call decides which version that selects.
			var result = await DownloadTemplateInternalAsync(templateId, version);

			return result;
		}

		/// <summary>
		/// Загрузка шаблона
		/// </summary>
		[PermissionAuthorize(PermissionEnum.ReadProjectTemplates)]
        [HttpPost]
        public async Task<IActionResult> DownloadTemplateExt([FromBody] ProjectTemplateDownloadApiData inputData)
        {
            // JSON-body variant of DownloadTemplate with identical behaviour.
            var result = await DownloadTemplateInternalAsync(inputData.TemplateId, inputData.Version);

            return result;
        }

        /// <summary>
        /// Метод, предназначенный для скачивания zip-архива с указанной версией шаблона процесса
        /// </summary>
        /// <param name="fileId">Идентификатор файла версии шаблона</param>
        [PermissionAuthorize(PermissionEnum.ReadProjectTemplatesFile)]
        [ProducesResponseType(200, Type = typeof(FileStreamResult))]
        [HttpGet]
        public async Task<DownloadProjectTemplateVersionResponse> DownloadTemplateVersion([FromQuery, BindRequired] string fileId)
        {
			// The method returns a typed response instead of IActionResult, so errors are
			// signalled by setting the status code directly and returning a null body.
			if (!Guid.TryParse(fileId, out Guid fileIdGuid))
			{
				HttpContext.Response.StatusCode = StatusCodes.Status400BadRequest;
				return null;
			}

            // A missing version gives 404 before any permission check is made.
            var templateVersion = await _templatesService.GetVersionAsync(fileIdGuid);

			if (templateVersion == null) 
			{
				HttpContext.Response.StatusCode = StatusCodes.Status404NotFound;
				return null;
			}

			// Permission is checked against the owning template, not the version itself. On
			// failure this throws, and the audit and file read below are skipped.
			await ThrowExceptionIfAuthorizationIsfailedAsync(templateVersion.ProjectTemplate, PermissionEnum.ReadProjectTemplatesFile);
			// The audit is written before the file is read, so a later read failure still leaves a
			// "downloaded successfully" record.
			await AddAuditRecord(LoggableAction.Download, templateVersion.Id, "Template version was downloaded successfully", $"{templateVersion.ProjectTemplate.Name} v {templateVersion.Version}");

            // The stream is disposed when the method returns, after its contents have been copied
            // into the byte array. The zip is named after the template only, so every version
            // downloads under the same file name.
            using var stream = await _templatesService.GetFileAsync(templateVersion);

            var response = new DownloadProjectTemplateVersionResponse
            {
                FileName = $"{templateVersion.ProjectTemplate.Name}.zip",
                FileData = stream.ToBytes(),
            };

            return response;
        }

        /// <summary>
        /// Загрузка шаблона
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditProcess)]
		[ProducesResponseType(200)]
		[DisableRequestSizeLimit]
        [HttpPost]
        public async Task<IActionResult> UploadTemplate(
			[BindRequired] string fileName, 
			[BindRequired] string name, 
			ProjectTemplateType templateType,
			string? description = null,
			string? version = null,
            bool? hasDependencies = false)
        {
			// This route requires EditProcess, while the version-upload routes require
			// EditProjectTemplate.
			var result = await UploadTemplateInternalAsync(fileName, name, templateType, description, version, hasDependencies);
			
			return result;
        }

        /// <summary>
        /// Загрузка шаблона
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditProcess)]
        [ProducesResponseType(200)]
        [DisableRequestSizeLimit]
        [HttpPost]
        public async Task<IActionResult> UploadTemplateExt([FromForm] ProjectTemplateUploadApiData inputData)
        {
            var result = await UploadTemplateInternalAsync(inputData.FileName, inputData.Name, inputData.TemplateType, inputData.Description, inputData.Version, inputData.HasDependencies);

            return result;
        }

		/// <summary>
		/// Collects every problem instead of stopping at the first, so the caller can report them
		/// all in one ';'-joined message. The caller has already rejected empty fileName, name and
		/// version, so the emptiness checks here never fire on that path.
		/// </summary>
		private List<string> ValidateUploadTemplateRequest(string fileName, string name, string version)
		{
			var result = new List<string>();

            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(name))
            {
                result.Add("'fileName' and 'name' are required");
            }

            if (!EvvivioFileRegex().IsMatch(fileName))
            {
                result.Add("'fileName' has invalid format or extesion (*.evvivio)");
            }

			if (string.IsNullOrEmpty(fileName))
			{
				result.Add("File name is not specified");
			}

			try
			{
				// Request.Form throws when the body is not form content. The catch treats that the
				// same as a request with no attached file.
				if (!Request.Form.Files.Any())
				{
					result.Add("The attachment is missing or the file path is incorrect");
				}
			}
			catch
			{
				result.Add("The attachment is missing or the file path is incorrect");
			}

			// Only the success of the parse is used here; the caller parses the version again with
			// NuGetVersion.Parse when it builds the model.
			if (!version.TryParseNormalizeVersion(out _))
			{
				result.Add("Version format is wrong");
			}

			return result;
		}

		/// <summary>
		/// Same kind of checks as the new-template validator, but it also returns the parsed
		/// version through newVersion for the later comparison with the highest existing version.
		/// </summary>
		private List<string> ValidateUploadTemplateVersionRequest(string fileName, string version, out NuGetVersion newVersion)
		{
			var result = new List<string>();

			try
			{
				if (!Request.Form.Files.Any())
				{
					result.Add("The attachment is missing or the file path is incorrect");
				}
			}
			catch
			{
				result.Add("The attachment is missing or the file path is incorrect");
			}

			if (string.IsNullOrEmpty(fileName))
			{
				result.Add("File name is not specified");
			}

            if (!EvvivioFileRegex().IsMatch(fileName))
            {
                result.Add($"File name has invalid format or extesion (*.evvivio)");
            }

            // The out value is assigned on every path, as an out parameter requires, but it is
            // only meaningful when the parse succeeds.
            var isNewVersionParsed = version.TryParseNormalizeVersion(out newVersion);
			if (!isNewVersionParsed)
			{
				result.Add($"Version format is wrong");
			}

			return result;
		}

        /// <summary>
        /// Only the suffix is checked: any name of one or more characters ending in ".evvivio",
        /// case-sensitive, matches. A bare ".evvivio" fails because at least one character must
        /// come before the dot.
        /// </summary>
        [GeneratedRegex(@"^.+\.evvivio$")]
        private static partial Regex EvvivioFileRegex();

        /// <summary>
        /// Shared by UploadTemplate and UploadTemplateExt; it creates a new template together with
        /// its first version.
        /// </summary>
        private async Task<IActionResult> UploadTemplateInternalAsync(
			string fileName, 
			string name, 
			ProjectTemplateType templateType, 
			string? description, 
			string? version,
            bool? hasDependencies)
        {
            string userName = User.Identity.Name;
            _logger.LogInformation("UploadTemplate was called by user '{UserName}'", userName);

			List<string> validationErrors;

            // In maintenance mode this returns a ProblemDetails response, whereas the
            // version-upload helper returns a plain-text 500.
            var maintenance = await _settingsService.GetMaintenanceModeAsync();
            if (maintenance.IsMaintenanceModeActivated())
            {
                return base.Problem("Maintenance mode is activated");
            }

            // version is optional in the public signatures but required here. A missing value
            // returns a bare 400 with no message.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(version))
            {
                return BadRequest();
            }

			validationErrors = ValidateUploadTemplateRequest(fileName, name, version);
			if (validationErrors.Any())
			{
                return BadRequest(string.Join(";", validationErrors));
            }

            // Only the first attached file is used and any others are ignored. The receiver is
            // disposed when the method returns, after the service has consumed its stream.
            using var fileReceiver = new FileReceiver(Request.Form.Files[0]);

			if (!fileReceiver.TryGetStream())
			{
				// The receiver's error is used as a localization key, so the response text comes
				// from the shared resources.
				return BadRequest(_localizer[fileReceiver.Error]);
			}

			// The version is stored in normalized form; for example "1.2" parses and is stored as
			// "1.2.0". A new template's first version is always marked active.
			var template = new ProjectTemplateVersionModel
			{
				TemplateName = name,
				FileName = fileName,
				TemplateType = templateType,
                Description = description,
				Version = NuGetVersion.Parse(version).ToNormalizedString(),
				FileStream = fileReceiver.Stream,
				IsActive = true,
                HasDependencies = hasDependencies ?? default,
            };

			var uploadVersionValidationResult = await _createValidator.ValidateAsync(template);

			if (uploadVersionValidationResult.IsValid)
			{
                // When validation passes the error list is empty, so the audit comment written
                // next is an empty string.
                var templateId = await _templatesListService.CreateAsync(template);
                await AddAuditRecord(LoggableAction.Upload, template.Id, string.Join(";", uploadVersionValidationResult.Errors.Select(x => x.ErrorMessage)));
			    return Ok();
			}

            // A failed validation is audited without an entity id, and the same joined messages
            // are returned as the 400 body.
            await AddAuditRecord(LoggableAction.Upload, comment: string.Join(";", uploadVersionValidationResult.Errors.Select(x => x.ErrorMessage)));

            return BadRequest(string.Join(";", uploadVersionValidationResult.Errors.Select(x => x.ErrorMessage)));
        }

		private async Task<IActionResult> UploadTemplateVersionInternalAsync(
			int templateId, 
			string fileName, 
			string version, 
			string? description = null,
			bool? isActual = false,
            bool? hasDependencies = false)
		{
            // In maintenance mode this returns a plain-text 500 before any request data is
            // examined.
            var maintenance = await _settingsService.GetMaintenanceModeAsync();
            if (maintenance.IsMaintenanceModeActivated())
            {
                return StatusCode(500, "Maintenance mode is activated");
            }

            // A template id of 0 is treated as missing.
            if (templateId == 0)
			{
				return BadRequest("Template id is required");
			}

			if (string.IsNullOrEmpty(fileName))
			{
				return BadRequest("File name is required");
			}

			if (string.IsNullOrEmpty(version))
			{
				return BadRequest("Template version is required");
			}

			// The parsed version from here is reused below for both the ordering check and the
			// stored normalized string.
			var validationErrors = ValidateUploadTemplateVersionRequest(fileName, version, out var newVersion);
			if (validationErrors.Any())
			{
				return BadRequest(string.Join(";", validationErrors));
			}

			_logger.LogInformation("UploadTemplateVersion was called by user '{UserName}'", User.Identity.Name);

			// Like the new-template path, only the first form file is read.
			using var fileReceiver = new FileReceiver(Request.Form.Files[0]);

			if (!fileReceiver.TryGetStream())
			{
				return BadRequest("Project archive is not found or empty");
			}

			// The template is loaded only after the file stream has been obtained, so a missing
			// file is reported before a missing template.
			var template = await _templatesService.GetByIdAsync(templateId);
			if (template == null)
			{
				return NotFound($"Template id: {templateId} not found");
			}

			// Throws when the caller lacks edit rights on this template; the exception reaches the
			// controller's exception filter.
			await ThrowExceptionIfAuthorizationIsfailedAsync(resource: template, permission: PermissionEnum.EditProjectTemplate);

            // Each stored version string is parsed and the list is sorted semantically, so
            // "1.10.0" ranks above "1.9.0" even though a plain string comparison would not.
            var lastVersion = template.TemplateVersions.Select(s => NuGetVersion.Parse(s.Version)).OrderByDescending(o => o).First();

			// An equal version is also rejected. For example, with a last version of 1.2.0, an
			// upload of "1.2" normalizes to 1.2.0 and fails this check.
			if (newVersion <= lastVersion)
			{
				return BadRequest($"New template version must be higher than previous. Last version is {lastVersion}");
			}

			// The name is left null because the template already exists; the type is copied from
			// it. A null isActual becomes false.
			var templateVersion = new ProjectTemplateVersionModel
			{
				TemplateId = template.Id,
                TemplateName = null,
				TemplateType = template.TemplateType,
				FileName = fileName,
				Description = description,
				Version = newVersion.ToNormalizedString(),
				IsActive = isActual.GetValueOrDefault(),
				FileStream = fileReceiver.Stream,
                HasDependencies = hasDependencies ?? default,
            };

			var validationResult = await _createValidator.ValidateAsync(templateVersion);

			if (validationResult.IsValid)
			{
				// The audit record is written only after the service call returns, so a failed
				// upload that throws leaves no record.
				await _templatesListService.UploadVersionAsync(templateVersion);
                await AddAuditRecord(LoggableAction.Upload, template.Id);
				
                return Ok();
			}

			// Unlike the new-template path, a validation failure here returns 400 without writing
			// an audit record.
			return BadRequest(string.Join(";", validationResult.Errors.Select(x => x.ErrorMessage)));
		}

        /// <summary>
        /// Shared by DownloadTemplate and DownloadTemplateExt; it returns the template's zip as a
        /// file-name and bytes pair.
        /// </summary>
        private async Task<IActionResult> DownloadTemplateInternalAsync(int templateId, string? version = null)
        {
            _logger.LogInformation("public async Task<KeyValuePair<string, byte[]>?> DownloadTemplate(int templateId, string version = null)\r\n was called by user '{UserName}'", User.Identity.Name);

            RpaProjectTemplateVersion? templateVersion;

            try
            {
                templateVersion = await _templatesService.FindVersionAsync(templateId: templateId, version: version);

                if (templateVersion is null)
                {
                    // A null result is turned into ItemNotFoundException so it goes through the
                    // same not-found handling as a lookup that throws it.
                    throw new EVVIVIO.Master.Common.Infrastructure.Exceptions.ItemNotFoundException();
                }

                await AddAuditRecord(LoggableAction.Download, templateId, "Template was downloaded successfully", templateVersion.Name);
            }
            catch (EVVIVIO.Master.Common.Exceptions.NotAuthorizedException)
            {
                // A denial returns a bare 403 and is not audited, unlike the not-found cases
                // below.
                return StatusCode(403);
            }
            catch (EVVIVIO.Master.Common.Infrastructure.Exceptions.ItemNotFoundException ex)
            {
                await AddAuditRecord(LoggableAction.Download, comment: ex.Message);
                return NotFound(ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                // Only LINQ's empty-sequence message is translated into "Template version not
                // found"; any other InvalidOperationException gives 404 with an empty message.
                var exceptionMessage = ex.Message == "Sequence contains no elements." ? "Template version not found" : string.Empty;

                await AddAuditRecord(LoggableAction.Download, comment: exceptionMessage);
                return NotFound(exceptionMessage);
            }
            
            // The file is read outside the try, so failures while opening or copying it go to the
            // exception filter instead of the handlers above.
            using var stream = await _templatesService.GetFileAsync(templateVersion);
            
            return Ok(new KeyValuePair<string, byte[]>($"{templateVersion.ProjectTemplate.Name}.zip", stream.ToBytes()));
        }
    }
}
