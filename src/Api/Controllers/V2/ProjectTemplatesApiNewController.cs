/*
 * Exposes version 2 REST endpoints that list, read, create, update and delete project templates
 * and their uploaded versions. Each action maps the request contract to a business model with
 * AutoMapper, calls IProjectTemplateListService, and maps the result back to a response contract.
 * Per-template authorization goes through CheckPermissionsAsync, which loads the template and has
 * IAuthorizationService evaluate a PermissionRequirement against it. Version routes also confirm
 * that the version's TemplateId matches the route's templateId. Audit attributes read values that
 * actions store with AuditVar under keys such as createdId, objName, id and versionName.
 */
using Asp.Versioning;
using AutoMapper;
using Master.Api.Extensions;
using Master.Attributes;
using Master.Extensions;
using Master.Services;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Contracts.Requests.V2.ProjectTemplates;
using EVVIVIO.Master.Contracts.Responses.V2.ProjectTemplates;

namespace Master.Api.Controllers.V2
{
    /// <summary>
    /// Every action needs a bearer token that satisfies the ApiTargetToken policy, and exceptions
    /// thrown by actions pass through the exception filter resolved from dependency injection.
    /// </summary>
    [ApiController]
    [Route("api/v{version:apiVersion}/projectTemplates")]
    [ApiVersion("2.0")]
    [ApiAudit(Sections.ProjectTemplates)]
    [ServiceFilter(typeof(ApiExceptionFilterAttribute<ProjectTemplatesApiNewController>))]
    [Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
    [AuditDisplayName(Sections.ProjectTemplatesApi)]
    public class ProjectTemplatesApiNewController : AbstractApiController
    {
        /// <summary>
        /// The part after "version{" is an expression evaluated by the audit template engine. With
        /// versionName "1.2.0" and route id 5, the success text reads "... with version 1.2.0
        /// (id=5)..." followed by the section display. If both values are null, "with version" runs
        /// straight into the section display.
        /// </summary>
        private const string versionsSuccessCommentTemplate =
            "User {UserDisplay}{IpDisplay} performed {ActionDisplay} on {ObjectDisplayFull} with version{" + @"
                                                            ( Locals[""versionName""] == null ? """" : "" {Locals[""versionName""]}"" ) +
                                                            ( Parameters[""id""] == null ? """" : "" (id={Parameters[""id""]})"" ) }{SectionDisplay}.";

        /// <summary>
        /// Cancelled variant of the version template above, using the same version and id suffix,
        /// with the user moved to the end.
        /// </summary>
        private const string versionsCanceledCommentTemplate =
            "Cancelled: {ActionDisplay} for {ObjectDisplayFull} with version{" + @"
                                                             ( Locals[""versionName""] == null ? """" : "" {Locals[""versionName""]}"" ) +
                                                             ( Parameters[""id""] == null ? """" : "" (id={Parameters[""id""]})"" ) }{SectionDisplay} by {UserDisplay}{IpDisplay}.";

        /// <summary>
        /// Error variant of the version template, which appends the exception display after the
        /// user.
        /// </summary>
        private const string versionsExceptionCommentTemplate =
            "Error performing {ActionDisplay} on {ObjectDisplayFull} with version{" + @"
                                                              ( Locals[""versionName""] == null ? """" : "" {Locals[""versionName""]}"" ) +
                                                              ( Parameters[""id""] == null ? """" : "" (id={Parameters[""id""]})"" ) }{SectionDisplay} by {UserDisplay}{IpDisplay}: {ExceptionDisplay}.";

        /// <summary>
        /// Creation templates read Locals["id"] instead of a route parameter, because the version
        /// id exists only after upload. " with version" is added only when id or versionName was
        /// stored, so a failure before AuditVar yields just the object display. With id 9 and
        /// versionName "2.0.1", the text reads "... with version 2.0.1 (id=9)...".
        /// </summary>
        private const string versionCreateSuccessCommentTemplate =
            "User {UserDisplay}{IpDisplay} performed {ActionDisplay} on {ObjectDisplayFull}{" + @"
                                  ( Locals[""id""] != null || Locals[""versionName""] != null ? "" with version"" : """" ) +
                                  ( Locals[""versionName""] == null ? """" : "" {Locals[""versionName""]}"" ) +
                                  ( Locals[""id""] == null ? """" : "" (id={Locals[""id""]})"" ) }{SectionDisplay}.";

        /// <summary>
        /// Cancelled variant of the creation template, with the same conditional version suffix.
        /// </summary>
        private const string versionCreateCanceledCommentTemplate =
            "Cancelled: {ActionDisplay} for {ObjectDisplayFull}{" + @"
                                   ( Locals[""id""] != null || Locals[""versionName""] != null ? "" with version"" : """" ) +
                                   ( Locals[""versionName""] == null ? """" : "" {Locals[""versionName""]}"" ) +
                                   ( Locals[""id""] == null ? """" : "" (id={Locals[""id""]})"" ) }{SectionDisplay} by {UserDisplay}{IpDisplay}.";

        /// <summary>
        /// Error variant of the creation template, which appends the exception display.
        /// </summary>
        private const string versionCreateExceptionCommentTemplate =
            "Error performing {ActionDisplay} on {ObjectDisplayFull}{" + @"
                                ( Locals[""id""] != null || Locals[""versionName""] != null ? "" with version"" : """" ) +
                                ( Locals[""versionName""] == null ? """" : "" {Locals[""versionName""]}"" ) +
                                ( Locals[""id""] == null ? """" : "" (id={Locals[""id""]})"" ) }{SectionDisplay} by {UserDisplay}{IpDisplay}: {ExceptionDisplay}.";

        /// <summary>
        /// Handles template and version CRUD, listing and uploads for every action.
        /// </summary>
        private readonly IProjectTemplateListService _templateListService;
        /// <summary>
        /// Used only by CheckPermissionsAsync to load the template that the authorization handler
        /// evaluates.
        /// </summary>
        private readonly IProjectTemplateService _templateService;
        private readonly IAuthorizationService _authorizationService;
        /// <summary>
        /// Used only to detect the type of an uploaded archive from its stream.
        /// </summary>
        private readonly IZipService _zipService;
        private readonly IMapper _mapper;
        private readonly ILogger<ProjectTemplatesApiNewController> _logger;

        protected override Sections Section => Sections.RpaProjectTemplates;

        /// <summary>
        /// The access group, audit, user and feature manager services go only to the base
        /// controller.
        /// </summary>
        public ProjectTemplatesApiNewController(IProjectTemplateListService templateListService,
            IProjectTemplateService templateService,
            IAccessGroupsService accessGroupsService,
            IAuditService auditService,
            IMasterUser user,
            IFeatureManager featureManager,
            IZipService zipService,
            IMapper mapper,
            IAuthorizationService authorizationService,
            ILogger<ProjectTemplatesApiNewController> logger)
            : base(auditService, accessGroupsService, user, featureManager)
        {
            _templateListService = templateListService;
            _templateService = templateService;
            _authorizationService = authorizationService;
            _zipService = zipService;
            _mapper = mapper;
            _logger = logger;
        }

        [HttpGet]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ProjectTemplateListResponse))]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateListView)]
        public async Task<IActionResult> List([FromQuery] ProjectTemplateListRequest request)
        {
            // Invalid query binding returns an audited bad request with the collected validation
            // errors.
            if (!ModelState.IsValid)
            {
                return await ReturnBadRequestAuditAsync("List", GetValidationErrors());
            }

            // Requests every matching template in one call, with no sorting, skip 0 and take
            // int.MaxValue. Only the Items of the result reach the response.
            var filter = _mapper.Map<ProjectTemplateListFilter>(request);
            var resultItems = await _templateListService.ListAsync(filter, Array.Empty<ListSortingModel>(), 0, int.MaxValue);

            var response = _mapper.Map<List<ProjectTemplateListResponseItem>>(resultItems.Items);
            return Ok(new ProjectTemplateListResponse(response));
        }

        [HttpGet("{id}")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ProjectTemplateDetailsResponse))]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateListView)]
        public async Task<IActionResult> GetById([BindRequired] long id)
        {
            // Only the PermissionAuthorize attribute guards this action, because
            // CheckPermissionsAsync is not called here.
            var result = await _templateListService.GetByIdAsync(id, false);
            var response = _mapper.Map<ProjectTemplateDetailsResponse>(result);
            return Ok(response);
        }

        [HttpPost]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateCreate)]
        [ApiAudit(false, LoggableAction.None, null, "{Locals[\"createdId\"]}", null, null, null, null)]
        [DisableRequestSizeLimit]
        public async Task<IActionResult> Create([FromForm] ProjectTemplateCreateRequest request, string fields)
        {
            // Base validation runs first, using the create permission, the create action and the
            // access group from the request.
            await BaseRequestValidationAsync(PermissionEnum.ProjectTemplateCreate, LoggableAction.ProjectTemplateCreateApi, request.AccessGroupId);
            if (request.File is null)
                return await ReturnBadRequestAuditAsync(LoggableAction.ProjectTemplateCreateApi, "File does not exist");

            // The parse only validates the value, since the model's fields come from the mapper.
            // Enum.TryParse is case-sensitive here and also accepts numeric strings.
            if (!Enum.TryParse<ProjectTemplateType>(request.TemplateType, out var templateType))
            {
                return await ReturnBadRequestAuditAsync(LoggableAction.ProjectTemplateCreateApi, "TemplateType is invalid");
            }
            if (!request.VersionNumber.IsValidProductionVersion())
                return await ReturnBadRequestAuditAsync(LoggableAction.ProjectTemplateCreateApi, "Entered version is not in the correct format");

            var model = _mapper.Map<ProjectTemplateModelNew>(request);
            // The receiver is disposed when the method ends, after CreateAsync has consumed the
            // stream.
            using var fileReceiver = new FileReceiver(request.File);
            // A missing or empty stream throws MissingMemberException instead of returning a bad
            // request, so the exception filter decides the response.
            if (fileReceiver.TryGetStream() is false)
            {
                throw new MissingMemberException("ProjectTemplate archive is not found or empty");
            }
            model.FileStream = fileReceiver.Stream;
            model.FileType = _zipService.GetFileType(fileReceiver.Stream);

            // The new template is read back by its id so the response reflects the stored state.
            var createdId = await _templateListService.CreateAsync(model);
            var createdTemplate = await _templateListService.GetByIdAsync(createdId.Value, false);
            var response = _mapper.Map<ProjectTemplateDetailsResponse>(createdTemplate);
            SetCreatedLocations(createdTemplate.Id, "projectTemplates", "ProjectTemplates", false);
            // Stores the id that the Create audit attribute uses as its object id.
            AuditVar(createdTemplate.Id, "createdId");

            return response.CreatedResponse(fields);
        }

        [HttpPut("{id}")]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateUpdate)]
        [DisableRequestSizeLimit]
        public async Task<IActionResult> Update([BindRequired] long id, [FromBody] ProjectTemplateUpdateRequest request)
        {
            // The access group in the request is validated before the stored template's own
            // permission is checked.
            await BaseRequestValidationAsync(PermissionEnum.ProjectTemplateUpdate, LoggableAction.ProjectTemplateUpdateApi, request.AccessGroupId);
            await CheckPermissionsAsync(id, PermissionEnum.ProjectTemplateUpdate);
            if (!Enum.TryParse<ProjectTemplateType>(request.TemplateType, out var templateType))
            {
                return await ReturnBadRequestAuditAsync(LoggableAction.ProjectTemplateUpdateApi, "TemplateType is invalid");
            }

            var model = _mapper.Map<ProjectTemplateModelEdit>(request);
            // The route id overrides anything the mapper copied from the body.
            model.Id = id;

            await _templateListService.UpdateAsync(model);
            return Ok();
        }

        [HttpDelete("{id}")]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateDelete)]
        [ApiAudit(false, LoggableAction.None, null, null, "{Locals[\"objName\"]}", null, null, null)]
        public async Task<IActionResult> Delete([BindRequired] long id)
        {
            // The name is captured before deletion so the audit record can still name the
            // template. This lookup runs before the permission check.
            AuditVar(await GetObjectNameByIdAsync(id.ToString()), "objName");
            await CheckPermissionsAsync(id, PermissionEnum.ProjectTemplateDelete);
            await _templateListService.DeleteByIdAsync(id);
            return Ok();
        }

        [HttpGet("{templateId}/versions")]
        [ApiAudit(Sections.ProjectTemplatesVersions, false, LoggableAction.ProjectTemplateVersionListView, "{Parameters[\"templateId\"]}", null, null, null, null)]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ProjectTemplateVersionListResponse))]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateView)]
        public async Task<IActionResult> ListVersions([BindRequired] long templateId)
        {
            // A failed model state on a version listing is audited under the version list action.
            if (!ModelState.IsValid)
            {
                return await ReturnBadRequestAuditAsync(LoggableAction.ProjectTemplateVersionListView, GetValidationErrors());
            }

            // The attribute requires ProjectTemplateView, and this per-template check evaluates
            // ProjectTemplateListView against the loaded template.
            await CheckPermissionsAsync(templateId, PermissionEnum.ProjectTemplateListView);

            var filter = new ProjectTemplateVersionListFilter
            {
                TemplateId = templateId
            };

            // Lists all versions of the one template, with no sorting or paging limit.
            var resultItems = await _templateListService.ListVersionsAsync(filter, Array.Empty<ListSortingModel>(), 0, int.MaxValue);

            var response = _mapper.Map<List<ProjectTemplateVersionListResponseItem>>(resultItems.Items);
            return Ok(new ProjectTemplateVersionListResponse(response));
        }

        [HttpGet("{templateId}/versions/{id}")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ProjectTemplateVersionDetailsResponse))]
        [ApiAudit(
            Sections.ProjectTemplatesVersions,
            false,
            LoggableAction.ProjectTemplateVersionView,
            "{Parameters[\"templateId\"]}",
            null,
            versionsCanceledCommentTemplate,
            versionsSuccessCommentTemplate,
            versionsExceptionCommentTemplate)]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateView)]
        public async Task<IActionResult> GetVersionById([BindRequired] long templateId, [BindRequired] long id)
        {
            await CheckPermissionsAsync(templateId, PermissionEnum.ProjectTemplateListView);

            // The version is loaded by its own id alone, and its owner is checked below.
            var result = await _templateListService.GetVersionByIdAsync(id, false, CancellationToken.None);
            // Set before the ownership check, so an exception audit still shows the version name.
            AuditVar(result.Version, "versionName");

            // A version that belongs to another template is reported as not found, in the same way
            // as a missing template.
            if (result.TemplateId != templateId)
            {
                throw new ItemNotFoundException($"Could not find Project template with Id: {templateId}");
            }

            var response = _mapper.Map<ProjectTemplateVersionDetailsResponse>(result);
            return Ok(response);
        }

        [HttpPost("{templateId}/versions")]
        [ApiAudit(
            Sections.ProjectTemplatesVersions,
            false,
            LoggableAction.ProjectTemplateVersionCreate,
            "{Parameters[\"templateId\"]}",
            null,
            versionCreateCanceledCommentTemplate,
            versionCreateSuccessCommentTemplate,
            versionCreateExceptionCommentTemplate)]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateUploadNewVersion)]
        [DisableRequestSizeLimit]
        public async Task<IActionResult> CreateVersion([BindRequired] long templateId, [FromForm] ProjectTemplateVersionCreateRequest request, string fields)
        {
            // All request checks run before the permission check, so malformed requests get
            // audited bad requests even without template access.
            if (!ModelState.IsValid)
            {
                return await ReturnBadRequestAuditAsync(LoggableAction.ProjectTemplateVersionCreate, GetValidationErrors());
            }

            if (request.File is null)
                return await ReturnBadRequestAuditAsync(LoggableAction.ProjectTemplateVersionCreate, "File does not exist");

            if (!request.Version.IsValidProductionVersion())
                return await ReturnBadRequestAuditAsync(LoggableAction.ProjectTemplateVersionCreate, "Entered version is not in the correct format");

            await CheckPermissionsAsync(templateId, PermissionEnum.ProjectTemplateUploadNewVersion);

            var model = _mapper.Map<ProjectTemplateVersionModel>(request);
            using var fileReceiver = new FileReceiver(request.File);
            if (fileReceiver.TryGetStream() is false)
            {
                throw new MissingMemberException("ProjectTemplate archive is not found or empty");
            }

            // Detects the archive type, then rewinds the stream so UploadVersionAsync reads from
            // the start no matter where detection left the position.
            var fileType = _zipService.GetFileType(fileReceiver.Stream);
            model.TemplateId = templateId;
            model.FileStream = fileReceiver.Stream;
            model.FileType = fileType;
            model.FileStream.Position = 0;
            var uploadResult = await _templateListService.UploadVersionAsync(model);
            // The uploaded version is read back to build the creation response.
            var createdVersion = _mapper.Map<ProjectTemplateVersionDetailsResponse>(await _templateListService.GetVersionByIdAsync(uploadResult.Id, false, CancellationToken.None));
            // The location path includes the templateId, so it points at the nested versions
            // route.
            SetCreatedLocations(uploadResult.Id, $"api/v2/projectTemplates/{templateId}/versions", "ProjectTemplates/EditVersion", true);
            // These two locals fill the creation audit templates, for example "with version 2.0.1
            // (id=9)".
            AuditVar(uploadResult.Id, "id");
            AuditVar(uploadResult.Version, "versionName");

            return createdVersion.CreatedResponse(fields);
        }

        [HttpPut("{templateId}/versions/{id}")]
        [ApiAudit(
            Sections.ProjectTemplatesVersions,
            false,
            LoggableAction.ProjectTemplateVersionUpdate,
            "{Parameters[\"id\"]}",
            null,
            versionsCanceledCommentTemplate,
            versionsSuccessCommentTemplate,
            versionsExceptionCommentTemplate)]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateUpdateVersionData)]
        [DisableRequestSizeLimit]
        public async Task<IActionResult> UpdateVersion([BindRequired] long templateId, [BindRequired] long id, [FromBody] ProjectTemplateVersionUpdateRequest request)
        {
            if (!ModelState.IsValid)
            {
                return await ReturnBadRequestAuditAsync(LoggableAction.ProjectTemplateVersionUpdate, GetValidationErrors());
            }

            await CheckPermissionsAsync(templateId, PermissionEnum.ProjectTemplateUpdateVersionData);
            // Rejects a version id that does not belong to the route's template before anything is
            // updated.
            await EnsureVersionBelongsToTemplateAsync(templateId, id);

            var model = _mapper.Map<ProjectTemplateVersionModel>(request);
            // Route values override any id or template id that the mapper took from the body.
            model.Id = id;
            model.TemplateId = templateId;

            // The update result supplies the version name for the audit text.
            var result = await _templateListService.UpdateVersionAsync(model);
            AuditVar(result.Version, "versionName");

            return Ok();
        }

        [HttpDelete("{templateId}/versions/{id}")]
        [ApiAudit(
            Sections.ProjectTemplatesVersions,
            false,
            LoggableAction.ProjectTemplateVersionDelete,
            "{Parameters[\"templateId\"]}",
            null,
            versionsCanceledCommentTemplate,
            versionsSuccessCommentTemplate,
            versionsExceptionCommentTemplate)]
        [PermissionAuthorize(PermissionEnum.ProjectTemplateDeleteVersion)]
        public async Task<IActionResult> DeleteVersion([BindRequired] long templateId, [BindRequired] long id)
        {
            // Permission and ownership are both checked before the delete call, so a foreign
            // version is never removed.
            await CheckPermissionsAsync(templateId, PermissionEnum.ProjectTemplateDeleteVersion);
            await EnsureVersionBelongsToTemplateAsync(templateId, id);

            // The delete call returns the removed version, and its name is kept for the audit
            // text.
            var result = await _templateListService.DeleteVersionByIdAsync(id);
            AuditVar(result.Version, "versionName");

            return Ok();
        }

        /// <summary>
        /// Throws ItemNotFoundException naming the template when the version's TemplateId differs
        /// from the route value. Any failure to load the version comes from the service call
        /// itself.
        /// </summary>
        private async Task EnsureVersionBelongsToTemplateAsync(long templateId, long versionId)
        {
            var version = await _templateListService.GetVersionByIdAsync(versionId, false, CancellationToken.None);
            if (version.TemplateId != templateId)
            {
                throw new ItemNotFoundException($"Could not find Project template with Id: {templateId}");
            }
        }

        private async Task CheckPermissionsAsync(long templateId, PermissionEnum permission)
        {
            // A missing template throws ItemNotFoundException, which ends the action before
            // authorization runs.
            var templatePrivate = await _templateService.GetByIdAsync(templateId) ?? throw new ItemNotFoundException($"Could not find any template by Id: {templateId}");
            // The template object is passed as the authorization resource, and the requirement
            // carries the permission's enum name, such as "ProjectTemplateUpdate".
            var authorizationResult = await _authorizationService.AuthorizeAsync(User, templatePrivate, new PermissionRequirement(permission.ToString()));
            // A failed authorization throws NotAuthorizedException instead of returning a result.
            if (authorizationResult.Succeeded is false)
            {
                throw new NotAuthorizedException();
            }
        }

        /// <summary>
        /// Resolves the template name used in audit output. A blank id gives null, and a
        /// non-numeric id makes long.Parse throw FormatException. A null lookup result also gives
        /// null.
        /// </summary>
        public override async Task<string?> GetObjectNameByIdAsync(string? id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            return (await _templateListService.GetByIdAsync(long.Parse(id), true))?.Name;
        }
    }
}
