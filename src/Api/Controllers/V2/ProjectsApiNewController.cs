/*
 * Serves version 2 REST endpoints under api/v{version}/projects that list, read, create, update
 * and delete projects and their versions. Actions that target an existing project first call
 * CheckPermissionsAsync, which loads the project and runs resource-based authorization; then they
 * delegate to the project list service and map its results to response contracts with AutoMapper.
 * Version actions that take both a project id and a version id confirm that the version belongs to
 * that project and report a mismatch as not found. Upload actions wrap the form file in a
 * FileReceiver, detect the file type (and, for versions, the archive type) from its stream, and
 * pass that stream on inside the model. Actions record values such as created ids and version
 * names with AuditVar, and the audit attributes read them back by the same keys.
 */
using System.ComponentModel.DataAnnotations;
using AutoMapper;
using FluentValidation;
using Master.Api.Extensions;
using Master.Attributes;
using Master.Extensions;
using Master.Services;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NuGet.Versioning;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Responses.V2.Projects;
using EVVIVIO.Master.Contracts.Requests.V2.Projects;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft.FeatureManagement;

namespace Master.Api.Controllers.V2;

/// <summary>
/// Handles API requests related to projects.
/// </summary>
[AuditDisplayName(Sections.Projects)]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<ProjectsApiNewController>))]
[ApiController]
[ApiVersion("2.0")]
[Route("api/v{version:apiVersion}/projects")]
[ApiAudit(Sections.ApiProjects)]
public class ProjectsApiNewController : AbstractApiController
{
    /// <summary>
    /// Success audit text shared by the version get, update and delete actions. The braced
    /// expression adds the version name only when the action stored Locals["versionName"], and adds
    /// " (id=…)" only when the route bound an id. With name 1.0.1 and id 7, the tail reads "with
    /// version 1.0.1 (id=7)".
    /// </summary>
    private const string versionsSuccessCommentTemplate = "User {UserDisplay}{IpDisplay} performed {ActionDisplay} on {ObjectDisplayFull} with version{\n" +
                                                              "                                                            ( Locals[\"versionName\"] == null ? \"\" : \" {Locals[\"versionName\"]}\" ) +\n" +
                                                              "                                                            ( Parameters[\"id\"] == null ? \"\" : \" (id={Parameters[\"id\"]})\" ) }{SectionDisplay}.";

    /// <summary>
    /// Cancelled variant of the same text: the version tail is built the same way, but the user and
    /// IP come after the section.
    /// </summary>
    private const string versionsCanceledCommentTemplate = "Cancelled: {ActionDisplay} for {ObjectDisplayFull} with version{\n" +
                                                               "                                                             ( Locals[\"versionName\"] == null ? \"\" : \" {Locals[\"versionName\"]}\" ) +\n" +
                                                               "                                                             ( Parameters[\"id\"] == null ? \"\" : \" (id={Parameters[\"id\"]})\" ) }{SectionDisplay} by {UserDisplay}{IpDisplay}.";

    /// <summary>
    /// Error variant: the same version tail, followed by the user and then the exception display at
    /// the end.
    /// </summary>
    private const string versionsExceptionCommentTemplate = "Error performing {ActionDisplay} on {ObjectDisplayFull} with version{\n" +
                                                                "                                                              ( Locals[\"versionName\"] == null ? \"\" : \" {Locals[\"versionName\"]}\" ) +\n" +
                                                                "                                                              ( Parameters[\"id\"] == null ? \"\" : \" (id={Parameters[\"id\"]})\" ) }{SectionDisplay} by {UserDisplay}{IpDisplay}: {ExceptionDisplay}.";

    /// <summary>
    /// _projectListService does the list, create, update, delete and version work. _projectService
    /// is used only to load a project for the authorization check in CheckPermissionsAsync.
    /// </summary>
    private readonly IProjectListService _projectListService;
    private readonly IProjectService _projectService;
    /// <summary>
    /// Used only to check an uploaded version archive for dependencies.
    /// </summary>
    private readonly IEvvivioProjectService _evvivioProjectService;
    private readonly IAuthorizationService _authorizationService;
    /// <summary>
    /// The FluentValidation validators run on the mapped models, after the request-level checks, in
    /// Create and Update.
    /// </summary>
    private readonly IValidator<ProjectModelNew> _createValidator;
    private readonly IValidator<ProjectModelEdit> _updateValidator;
    /// <summary>
    /// Reads the uploaded stream to detect its file type and, for versions, its archive type.
    /// </summary>
    private readonly IZipService _zipService;
    private readonly IMapper _mapper;

    /// <summary>
    /// Reports Projects as this controller's section to the base class.
    /// </summary>
    protected override Sections Section => Sections.Projects;

    public ProjectsApiNewController(IProjectListService projectListService,
        IEvvivioProjectService evvivioProjectService,
        IProjectService projectService,
        IAccessGroupsService accessGroupsService,
        IAuditService auditService,
        IMasterUser user,
        IFeatureManager featureManager,
        IZipService zipService,
        IMapper mapper,
        IAuthorizationService authorizationService,
        IValidator<ProjectModelNew> createValidator,
        IValidator<ProjectModelEdit> updateValidator)
        : base(auditService, accessGroupsService, user, featureManager)
    {
        // Only the services the actions call directly are kept. The audit, access group, user and
        // feature services go to the base constructor.
        _projectListService = projectListService;
        _evvivioProjectService = evvivioProjectService;
        _projectService = projectService;
        _zipService = zipService;
        _mapper = mapper;
        _authorizationService = authorizationService;
        _createValidator = createValidator;
        _updateValidator = updateValidator;
    }

    /// <summary>
    /// Gets a list of all existing projects.
    /// </summary>
    /// <param name="request">List filtering and sorting parameters.</param>
    /// <response code="200">
    /// Returns the list of projects
    /// </response>
    [HttpGet]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ProjectListResponse))]
    [PermissionAuthorize(PermissionEnum.ProjectsGet)]
    public async Task<IActionResult> List([FromQuery] ProjectListRequest request)
    {
        // Binding or attribute validation failures return an audited 400 before anything is mapped
        // or queried.
        if (!ModelState.IsValid)
            return await ReturnBadRequestAuditAsync(nameof(List), GetValidationErrors());

        // The query parameters become the service filter, so every filtering rule lives in the
        // mapping and the service.
        var filter = _mapper.Map<ProjectListFilter>(request);

        // Passes no sorting and the paging values 0 and int.MaxValue, so this endpoint does not
        // page the result itself.
        var list = await _projectListService.ListAsync(filter, Array.Empty<ListSortingModel>(), 0, int.MaxValue);

        // Only the items are mapped; any other data on the list result is not returned.
        var response = _mapper.Map<List<ProjectListResponseItem>>(list.Items);

        return Ok(new ProjectListResponse(response));
    }

    /// <summary>
    ///  Gets project details by projectId.
    /// </summary>
    /// <param name="id">The unique identifier of the project.</param>
    /// <response code="200">
    /// Returns the project details
    /// </response>
    [HttpGet("{id}")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ProjectDetailsResponse))]
    [PermissionAuthorize(PermissionEnum.ProjectsGet)]
    public async Task<IActionResult> GetById([BindRequired] long id)
    {
        // The attribute checks the permission in general; this call checks it against this
        // project. An unknown id throws ItemNotFoundException and a denial throws
        // NotAuthorizedException, both before any details are loaded.
        await CheckPermissionsAsync(id, PermissionEnum.ProjectsGet);

        var project = await _projectListService.GetByIdAsync(id);

        var response = _mapper.Map<ProjectDetailsResponse>(project);

        return Ok(response);
    }

    /// <summary>
    /// Creates a new project.
    /// </summary>
    /// <param name="request">A <see cref="ProjectCreateRequest"/> representing a project to create.</param>
    /// <param name="fields">Used to define which object fields to include in response.</param>
    /// <remarks>
    /// {
    ///     "name": "Name",
    ///     "accessGroupId": 1,
    ///     "description": "Some Description",
    ///     "file": fileFormData;
    /// }
    /// </remarks>
    /// <response code="201">
    /// Project created. Location header contains new object URI.
    /// </response>
    [HttpPost]
    [DisableRequestSizeLimit]
    [PermissionAuthorize(PermissionEnum.ProjectsCreate)]
    [ApiAudit(false, changedObjectTemplate: "{Locals[\"createdId\"]}")]
    public async Task<IActionResult> Create([FromForm] ProjectCreateRequest request, string? fields)
    {
        // There is no project yet to authorize against, so CheckPermissionsAsync cannot be used.
        // The base-class check runs instead, with the requested access group.
        await BaseRequestValidationAsync(PermissionEnum.ProjectsCreate, LoggableAction.Creating, request.AccessGroupId);

        // A missing upload returns an audited 400 before the version or the model is checked.
        if (request.File == null)
            return await ReturnBadRequestAuditAsync(LoggableAction.Creating, "File does not exist");

        // The version text must pass IsValidProductionVersion before the model validator runs, so
        // a malformed version is reported with this fixed message.
        if (!request.VersionNumber.IsValidProductionVersion())
            return await ReturnBadRequestAuditAsync(LoggableAction.Creating, "Entered version is not in the correct format");

        var projectModel = _mapper.Map<ProjectModelNew>(request);

        // All validator failures are joined with spaces into one bad-request message built from
        // their ErrorMessage texts.
        var validationResult = await _createValidator.ValidateAsync(projectModel);
        if (!validationResult.IsValid)
            return await ReturnBadRequestAuditAsync(LoggableAction.Creating.ToString(),
                string.Join(" ", validationResult.Errors.Select(p => p.ErrorMessage)));

        // The using declaration keeps the receiver alive until the method ends, which is after
        // CreateAsync has consumed its stream.
        using var fileReceiver = new FileReceiver(request.File);

        // An empty or unreadable upload throws. The controller's exception filter handles this
        // rather than a 400 return.
        if (!fileReceiver.TryGetStream())
            throw new MissingMemberException("Project archive is not found or empty");

        projectModel.FileStream = fileReceiver.Stream;
        // The file type is detected from the same stream that is handed to CreateAsync.
        projectModel.FileType = _zipService.GetFileType(fileReceiver.Stream);

        // The returned id is nullable; .Value relies on CreateAsync returning one and would throw
        // InvalidOperationException otherwise.
        var createdId = await _projectListService.CreateAsync(projectModel);

        // The new project is read back so that the 201 body shows what was stored, not what was
        // sent.
        var createdObject = await _projectListService.GetByIdAsync(createdId!.Value);

        var response = _mapper.Map<ProjectDetailsResponse>(createdObject);

        // Registers the new id under the "projects" path, for the Location header the
        // documentation describes for the 201 response.
        SetCreatedLocations(createdId, "projects", "Projects");

        // Stored under "createdId", which is the key the attribute's changedObjectTemplate reads
        // for the audit entry.
        AuditVar(createdId, "createdId");

        // fields chooses which properties of the details response are included in the created
        // result.
        return response.CreatedResponse(fields);
    }

    ///<summary>
    /// Update project.
    /// </summary>
    /// <remarks>
    ///     {
    ///	        "name": "Name",
    ///	        "description": "Some Description",
    ///	        "accessGroupId": 1,
    ///	        "isActive": false,
    ///     }
    ///</remarks>
    /// <param name="id">Project id</param>
    /// <param name="request">A <see cref="ProjectUpdateRequest"/> representing updated project.</param>
    /// <response code="200">Project updated</response>
    [HttpPut("{id}")]
    [DisableRequestSizeLimit]
    [PermissionAuthorize(PermissionEnum.ProjectsEdit)]
    public async Task<IActionResult> Update([BindRequired] long id, [FromBody] ProjectUpdateRequest request)
    {
        // The base check runs against the access group named in the request. The next line then
        // checks the permission on the project as it is stored now.
        await BaseRequestValidationAsync(PermissionEnum.ProjectsEdit, LoggableAction.Editing, request.AccessGroupId);

        // Both checks must pass, so a user cannot move a project they may not edit, nor move one
        // into a group they may not use.
        await CheckPermissionsAsync(id, PermissionEnum.ProjectsEdit);

        var projectEditModel = _mapper.Map<ProjectModelEdit>(request);
        // The route id overrides anything the mapper might have set, so the body cannot target
        // another project.
        projectEditModel.Id = id;
        // The request carries no creator, so CreatedBy is copied from the stored project before
        // validation. This is a second load of the same project after the permission check.
        projectEditModel.CreatedBy = (await _projectListService.GetByIdAsync(id)).CreatedBy;

        var validationResult = await _updateValidator.ValidateAsync(projectEditModel);
        // Here the failure objects themselves are joined, so the message uses each failure's
        // string form rather than only ErrorMessage as in Create.
        if (!validationResult.IsValid)
            return await ReturnBadRequestAuditAsync(LoggableAction.Editing.ToString(),
                string.Join(" ", validationResult.Errors));

        await _projectListService.UpdateAsync(projectEditModel);

        // Success returns an empty 200, not the updated project.
        return Ok();
    }

    ///<summary>
    /// Deletes project.
    /// </summary>
    /// <param name="id">Project Id</param>
    /// <response code="200">Project deleted</response>
    [HttpDelete("{id}")]
    [PermissionAuthorize(PermissionEnum.ProjectsDelete)]
    [ApiAudit(false, changedObjectNameTemplate: "{Locals[\"objName\"]}")]
    public async Task<IActionResult> Delete([BindRequired] long id)
    {
        // The name is looked up before the project is deleted, because it cannot be found
        // afterwards. It is stored as "objName" for the attribute's changedObjectNameTemplate, and
        // is null when no project matches.
        AuditVar(await GetObjectNameByIdAsync(id.ToString()), "objName");

        // The name lookup has already run, but nothing is changed until this per-project check
        // passes.
        await CheckPermissionsAsync(id, PermissionEnum.ProjectsDelete);

        // Success returns an empty 200.
        await _projectListService.DeleteByIdAsync(id);

        return Ok();
    }

    /// <summary>
    /// Gets a list of project versions for existing project.
    /// </summary>
    /// <param name="projectId">The unique identifier of the project.</param>
    /// <response code="200">
    /// Returns the list of project versions
    /// </response>
    [HttpGet("{projectId}/versions")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ProjectVersionListResponse))]
    [PermissionAuthorize(PermissionEnum.ProjectVersionGet)]
    [ApiAudit(false, LoggableAction.ViewingDevelopmentVersions, null, "{Parameters[\"projectId\"]}")]
    public async Task<IActionResult> ListVersions([BindRequired] long projectId)
    {
        // An invalid projectId returns an audited 400 under the development-versions action.
        if (!ModelState.IsValid)
            return await ReturnBadRequestAuditAsync(LoggableAction.ViewingDevelopmentVersions, GetValidationErrors());

        // The attribute requires ProjectVersionGet, while the per-project check uses ProjectsGet,
        // so the caller needs both.
        await CheckPermissionsAsync(projectId, PermissionEnum.ProjectsGet);

        // Only the project id is filtered. As in List, no sorting is sent, and 0 and int.MaxValue
        // are passed for paging.
        var filter = new ProjectVersionListFilter()
        {
            ProjectId = projectId
        };

        var list = await _projectListService.ListVersionsAsync(filter, Array.Empty<ListSortingModel>(), 0, int.MaxValue);

        // Only the items are mapped into the response list.
        var response = _mapper.Map<List<ProjectVersionListResponseItem>>(list.Items);

        return Ok(new ProjectVersionListResponse(response));
    }

    /// <summary>
    /// Gets detailed information about specific project version.
    /// </summary>
    /// <param name="projectId">The unique identifier of the project.</param>
    /// <param name="id">The unique identifier of the project version.</param>
    /// <response code="200">
    /// Returns the project version details
    /// </response>
    [HttpGet("{projectId}/versions/{id}")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ProjectVersionDetailsResponse))]
    [PermissionAuthorize(PermissionEnum.ProjectVersionGet)]
    [ApiAudit(Sections.ProjectVersions,
        changedObjectTemplate: "{Parameters[\"id\"]}",
        action: LoggableAction.ViewingDevelopmentVersion,
        canceledCommentTemplate: versionsCanceledCommentTemplate,
        successCommentTemplate: versionsSuccessCommentTemplate,
        errorCommentTemplate: versionsExceptionCommentTemplate)]
    public async Task<IActionResult> GetVersionById([BindRequired] long projectId, [BindRequired] int id)
    {
        // The project must exist and allow ProjectsGet before the version is read.
        await CheckPermissionsAsync(projectId, PermissionEnum.ProjectsGet);

        // The version is looked up by its own id alone; ownership is checked after it is loaded.
        var result = await _projectListService.GetVersionByIdAsync(id);

        // The name is stored before the ownership check, so the audit text names the version even
        // when the mismatch below throws.
        AuditVar(result.Version, "versionName");

        // A version from another project is reported as a missing project, so the response does
        // not show that the version exists.
        if (result.ProjectId != projectId)
            throw new ItemNotFoundException($"Could not find RpaProject with Id: {projectId}");

        var response = _mapper.Map<ProjectVersionDetailsResponse>(result);

        return Ok(response);
    }

    /// <summary>
    /// Creates a new project version and uploads project package.
    /// </summary>
    /// <param name="projectId">The unique identifier of the project.</param>
    /// <param name="request">A <see cref="ProjectVersionCreateRequest"/> representing a project version to create.</param>
    /// <param name="fields">Used to define which object fields to include in response.</param>
    /// <remarks>
    ///     {
    ///	        "version": "1.0.1" / "version": "2.1.4-special.1",
    ///	        "description": "Some Description",
    ///	        "file": fileFormData;
    ///	        "uploadedApplications": "MyApp.exe, MyApp2.exe;
    ///     }
    /// </remarks>
    /// <response code="201">
    /// Project version created
    /// </response>
    [HttpPost("{projectId}/versions")]
    [DisableRequestSizeLimit]
    [PermissionAuthorize(PermissionEnum.ProjectVersionAdd)]
    [ApiAudit(Sections.ProjectVersions,
        changedObjectTemplate: "{Parameters[\"projectId\"]}",
        action: LoggableAction.CreatingDevelopmentVersion,
        canceledCommentTemplate: "Cancelled: {ActionDisplay} for {ObjectDisplayFull}{\n" +
                                 "                                   ( Locals[\"id\"] != null || Locals[\"versionName\"] != null ? \" with version\" : \"\" ) +\n" +
                                 "                                   ( Locals[\"versionName\"] == null ? \"\" : \" {Locals[\"versionName\"]}\" ) +\n" +
                                 "                                   ( Locals[\"id\"] == null ? \"\" : \" (id={Locals[\"id\"]})\" ) }{SectionDisplay} by {UserDisplay}{IpDisplay}.",
        successCommentTemplate: "User {UserDisplay}{IpDisplay} performed {ActionDisplay} on {ObjectDisplayFull}{\n" +
                                "                                  ( Locals[\"id\"] != null || Locals[\"versionName\"] != null ? \" with version\" : \"\" ) +\n" +
                                "                                  ( Locals[\"versionName\"] == null ? \"\" : \" {Locals[\"versionName\"]}\" ) +\n" +
                                "                                  ( Locals[\"id\"] == null ? \"\" : \" (id={Locals[\"id\"]})\" ) }{SectionDisplay}.",
        errorCommentTemplate: "Error performing {ActionDisplay} on {ObjectDisplayFull}{\n" +
                                  "                                ( Locals[\"id\"] != null || Locals[\"versionName\"] != null ? \" with version\" : \"\" ) +\n" +
                                  "                                ( Locals[\"versionName\"] == null ? \"\" : \" {Locals[\"versionName\"]}\" ) +\n" +
                                  "                                ( Locals[\"id\"] == null ? \"\" : \" (id={Locals[\"id\"]})\" ) }{SectionDisplay} by {UserDisplay}{IpDisplay}: {ExceptionDisplay}.")]
    public async Task<IActionResult> CreateVersion([BindRequired] long projectId, [FromForm] ProjectVersionCreateRequest request, string? fields)
    {
        // Binding failures, a missing file and a malformed version all return audited 400s. These
        // come before the project is loaded for authorization.
        if (!ModelState.IsValid)
            return await ReturnBadRequestAuditAsync(LoggableAction.CreatingDevelopmentVersion, GetValidationErrors());

        if (request.File == null)
            return await ReturnBadRequestAuditAsync(LoggableAction.CreatingDevelopmentVersion, "File does not exist");

        if (!request.Version.IsValidProductionVersion())
            return await ReturnBadRequestAuditAsync(LoggableAction.CreatingDevelopmentVersion, "Entered version is not in the correct format");

        // Creating a version needs ProjectVersionAdd from the attribute and ProjectsCreate on this
        // project.
        await CheckPermissionsAsync(projectId, PermissionEnum.ProjectsCreate);

        var versionModel = _mapper.Map<ProjectVersionModel>(request);

        // Disposed when the method ends, after the upload has read the stream.
        using var fileReceiver = new FileReceiver(request.File);

        if (!fileReceiver.TryGetStream())
            throw new MissingMemberException("Project archive is not found or empty");

        // Archive type and file type are both detected from the same stream before it is used for
        // anything else.
        var archiveType = _zipService.GetArchiveType(fileReceiver.Stream);
        var fileType = _zipService.GetFileType(fileReceiver.Stream);

        // The route project id overrides anything mapped from the form.
        versionModel.ProjectId = projectId;
        versionModel.FileStream = fileReceiver.Stream;
        versionModel.FileType = fileType;

        // The dependency check reads the archive in the detected format and moves the stream
        // position.
        versionModel.HasDependencies = await _evvivioProjectService.HasDependenciesAsync(fileReceiver.Stream, archiveType);
        // Rewinds so the upload reads the archive from its first byte; without this it would start
        // wherever the dependency check stopped.
        versionModel.FileStream.Position = 0;
        var uploadResult = await _projectListService.UploadVersionAsync(versionModel);

        // The stored version is read back to build the 201 body.
        var createdObject = await _projectListService.GetVersionByIdAsync(uploadResult.Id);

        var response = _mapper.Map<ProjectVersionDetailsResponse>(createdObject);

        // Registers the new version id under the project's versions path for the created location.
        SetCreatedLocations(uploadResult.Id, $"projects/{projectId}/versions", "ProjectVersions");

        // Both values feed this action's own audit templates. " with version" appears when either
        // one is set; the name and "(id=…)" are each added only if present.
        AuditVar(uploadResult.Id, "id");
        AuditVar(uploadResult.Version, "versionName");

        return response.CreatedResponse(fields);
    }

    /// <summary>
    /// Updates settings for the existing project version.
    /// </summary>
    /// <param name="projectId">The unique identifier of the project.</param>
    /// <param name="id">The unique identifier of the project version.</param>
    /// <param name="request"> A <see cref="ProjectVersionUpdateRequest"/> representing updated project version.</param>
    /// <remarks>
    /// {
    ///     "description" = "Updated description";
    ///	    "archiveBase64" = "base64 string"
    /// }
    /// </remarks>
    /// <response code="200">
    /// Project version updated successfully
    /// </response>
    [HttpPut("{projectId}/versions/{id}")]
    [DisableRequestSizeLimit]
    [PermissionAuthorize(PermissionEnum.ProjectVersionEdit)]
    [ApiAudit(Sections.ProjectVersions,
        changedObjectTemplate: "{Parameters[\"id\"]}",
        action: LoggableAction.EditingDevelopmentVersion,
        canceledCommentTemplate: versionsCanceledCommentTemplate,
        successCommentTemplate: versionsSuccessCommentTemplate,
        errorCommentTemplate: versionsExceptionCommentTemplate)]
    public async Task<IActionResult> UpdateVersion([BindRequired] long projectId, [BindRequired] long id, [FromBody] ProjectVersionUpdateRequest request)
    {
        // Binding failures return an audited 400 before any lookup.
        if (!ModelState.IsValid)
            return await ReturnBadRequestAuditAsync(LoggableAction.EditingDevelopmentVersion, GetValidationErrors());

        // Editing a version needs ProjectVersionEdit from the attribute and ProjectsEdit on the
        // parent project.
        await CheckPermissionsAsync(projectId, PermissionEnum.ProjectsEdit);

        // Stops with not found when the version does not exist under this project, before any
        // change is made.
        await EnsureVersionBelongsToProjectAsync(projectId, id);

        var versionUpdateModel = _mapper.Map<ProjectVersionModel>(request);
        // Route values override the mapped body, so the update cannot be redirected to another
        // version or project.
        versionUpdateModel.Id = id;
        versionUpdateModel.ProjectId = projectId;
        var result = await _projectListService.UpdateVersionAsync(versionUpdateModel);
        // The version name comes from the update result and fills the shared version audit
        // templates.
        AuditVar(result.Version, "versionName");
        return Ok();
    }

    /// <summary>
    /// Deletes specific project version.
    /// </summary>
    /// <param name="projectId">The unique identifier of the project.</param>
    /// <param name="id">The unique identifier of the project version.</param>
    [HttpDelete("{projectId}/versions/{id}")]
    [PermissionAuthorize(PermissionEnum.ProjectVersionDelete)]
    [ApiAudit(Sections.ProjectVersions,
        changedObjectTemplate: "{Parameters[\"id\"]}",
        action: LoggableAction.DeletingDevelopmentVersion,
        canceledCommentTemplate: versionsCanceledCommentTemplate,
        successCommentTemplate: versionsSuccessCommentTemplate,
        errorCommentTemplate: versionsExceptionCommentTemplate)]
    public async Task<IActionResult> DeleteVersion([BindRequired] long projectId, [BindRequired] long id)
    {
        // Deleting a version needs ProjectVersionDelete from the attribute and ProjectsDelete on
        // the parent project.
        await CheckPermissionsAsync(projectId, PermissionEnum.ProjectsDelete);

        // The ownership check runs before deletion, so a version id from another project cannot be
        // deleted through this route.
        await EnsureVersionBelongsToProjectAsync(projectId, id);

        // The delete returns the removed version, and its name is still available for the audit
        // text.
        var result = await _projectListService.DeleteVersionByIdAsync(id);

        AuditVar(result.Version, "versionName");

        return Ok();
    }

    /// <summary>
    /// Loads the project through _projectService and runs resource-based authorization with a
    /// requirement named after the enum value; for example, PermissionEnum.ProjectsEdit gives the
    /// requirement "ProjectsEdit". The method returns nothing and signals failure only by throwing.
    /// </summary>
    private async Task CheckPermissionsAsync(long projectId, PermissionEnum permission)
    {
        // A missing project is reported as not found before authorization is attempted.
        var project = await _projectService.GetByIdAsync(projectId)
                      ?? throw new ItemNotFoundException($"Could not find any project by Id: {projectId}");

        var authorizationResult = await _authorizationService.AuthorizeAsync(User, project,
            new PermissionRequirement(permission.ToString()));

        if (!authorizationResult.Succeeded)
        {
            // Throwing stops the calling action at the first failed check, so no later service
            // call runs.
            throw new NotAuthorizedException();
        }
    }

    /// <summary>
    /// Version ids arrive as long from the route, but GetVersionByIdAsync takes an int, so the id
    /// is range-checked before narrowing.
    /// </summary>
    private async Task EnsureVersionBelongsToProjectAsync(long projectId, long id)
    {
        // An id outside the int range cannot be a stored version. Without this check, an unchecked
        // cast of 4294967296 would become 0 and look up a different id.
        if (id is < int.MinValue or > int.MaxValue)
            throw new ItemNotFoundException($"Could not find RpaProject with Id: {projectId}");

        var version = await _projectListService.GetVersionByIdAsync((int)id);

        // A version that exists under a different project is reported exactly like a missing
        // project.
        if (version.ProjectId != projectId)
            throw new ItemNotFoundException($"Could not find RpaProject with Id: {projectId}");
    }

    /// <summary>
    /// Method for search object name if not found - return null
    /// </summary>
    public override async Task<string?> GetObjectNameByIdAsync(string id)
    {
        // A null or blank id gives null without a query. A non-numeric id makes long.Parse throw
        // FormatException; Delete always passes a formatted long. When no project is found, ?.Name
        // yields null.
        return string.IsNullOrWhiteSpace(id) ? null : (await _projectListService.GetByIdAsync(long.Parse(id), true))?.Name;
    }
}
