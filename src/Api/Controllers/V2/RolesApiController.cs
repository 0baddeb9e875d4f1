/*
 * Serves version 2 REST endpoints to list, read, create, rename and delete roles. A role's
 * permissions are stored as role claims of type "RolePermission" whose values are PermissionEnum
 * member names. Each action checks the route id, model state or name uniqueness and then hands
 * persistence to the role read and write services. Create and Update validate the requested names,
 * add an implied AdminUsersRead through EnsureAdminUsersReadPermission, save the role itself and
 * then add or remove claims one at a time. Update and Delete refuse the fixed read-only roles, and
 * Delete also refuses roles that still have users or dependent access group relations.
 */
using System.Security.Claims;
using Asp.Versioning;
using AutoMapper;
using Master.Api.Controllers;
using Master.Api.Extensions;
using Master.Attributes;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.Roles;
using EVVIVIO.Master.Contracts.Responses.V2.Roles;


namespace Master.Api.Controllers.V2;

[ApiVersion("2.0")]
[ApiAudit(Sections.PoliciesApi)]
[Route("api/v{version:apiVersion}/roles")]
[AuditDisplayName(Sections.PoliciesApi)]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<RolesApiController>))]
[ApiController]
public class RolesApiController : AbstractApiController
{
    private readonly IRoleReadService _roleReadService;
    private readonly IRoleWriteService _roleWriteService;
    private readonly IUserReadService _userReadService;
    private readonly IRoleListService _roleListService;
    private readonly IRolesService _rolesService;
    private readonly IMapper _mapper;
    private readonly ILogger<RolesApiController> _logger;
    /// <summary>
    /// Only claims of this type count as permissions: reads filter on it, and Update never removes
    /// role claims of any other type.
    /// </summary>
    private const string RolePermissionClaimType = "RolePermission";
    protected override Sections Section => Sections.PoliciesApi;

    public RolesApiController(
        IAuditService auditService,
        IAccessGroupsService accessGroupsService,
        IMasterUser user,
        IRoleReadService roleReadService,
        IRoleWriteService roleWriteService,
        IUserReadService userReadService,
        IRoleListService roleListService,
        IRolesService rolesService,
        IMapper mapper,
        ILogger<RolesApiController> logger,
        IFeatureManager featureManager) : base(auditService, accessGroupsService, user, featureManager)
    {
        _roleReadService = roleReadService;
        _roleWriteService = roleWriteService;
        _userReadService = userReadService;
        _roleListService = roleListService;
        _rolesService = rolesService;
        _mapper = mapper;
        _logger = logger;
    }

    [HttpGet]
    [PermissionAuthorize(PermissionEnum.AdminUsersRolesRead)]
    [ProducesResponseType(typeof(RoleListResponse), 200)]
    public async Task<IActionResult> List([FromQuery] RoleListRequest request)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(GetValidationErrors());
        }

        var filter = _mapper.Map<RoleListRequest, RolesListFilter>(request);
        
        // Passes no sorting, skip 0 and take int.MaxValue, so every role matching the filter comes
        // back in one list and the response carries no paging data.
        var listItemsResult = await _roleListService.ListAsync(filter, Array.Empty<ListSortingModel>(), 0, int.MaxValue);
        var responseItems = _mapper.Map<List<RolesListItem>, List<RoleListResponseItem>>(listItemsResult.Items);
        var response = new RoleListResponse(responseItems);

        return Ok(response);
    }

    [HttpGet("{id:guid}")]
    [PermissionAuthorize(PermissionEnum.AdminUsersRolesRead)]
    [ProducesResponseType(typeof(RoleDetailsResponse), 200)]
    [ProducesResponseType(typeof(string), 400)]
    [ProducesResponseType(typeof(string), 404)]
    public async Task<IActionResult> GetById([BindRequired] Guid id)
    {
        // The route constraint already guarantees a Guid; the service looks roles up by its string
        // form.
        var role = await _roleReadService.FindByIdAsync(id.ToString());
        if (role == null)
        {
            return NotFound($"Role with ID {id} not found");
        }

        var response = await CreateRoleResponseModel(role);
        return Ok(response);
    }

    [HttpGet("permissions")]
    [PermissionAuthorize(PermissionEnum.AdminUsersRolesRead)]
    [ProducesResponseType(typeof(PermissionsListResponse), 200)]
    public IActionResult GetAvailablePermissions()
    {
        // Lists every PermissionEnum name except _Special, sorted alphabetically. These are the
        // values ValidatePermissions accepts, plus _Special, which it also accepts.
        var permissionNames = Enum.GetValues<PermissionEnum>()
            .Where(p => p != PermissionEnum._Special)
            .Select(p => p.ToString())
            .OrderBy(p => p)
            .ToList();
        return Ok(new PermissionsListResponse { Permissions = permissionNames });
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.AdminUsersRolesManage)]
    [ProducesResponseType(200)]
    [ApiAudit(false, LoggableAction.Create, null, "{Locals[\"role!.Id\"]}")]
    public async Task<IActionResult> Create([FromBody] RoleCreateRequest request, [FromQuery] string? fields)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(GetValidationErrors());
        }

        // Name uniqueness is checked before the permission names, so a duplicate name is reported
        // even when the permissions are invalid too.
        var role = await _roleReadService.FindByNameAsync(request.Name);
        if (role != null)
        {
            return BadRequest("The role already exists");
        }

        // The hash set drops repeated names, so each permission becomes at most one claim.
        // EnsureAdminUsersReadPermission later adds to this same set.
        var permissions = request.Permissions.ToHashSet();
        var invalidPermissions = ValidatePermissions(permissions);
        if (invalidPermissions.Any())
        {
            return BadRequest("Invalid permissions: " + string.Join(", ", invalidPermissions));
        }

        // The role is saved with no claims; permissions are attached in separate calls after it
        // exists.
        var result = await _roleWriteService.CreateAsync(new MasterAppRole(request.Name));
        if (!result.Succeeded)
        {
            _logger.LogError("Failed to create role '{RoleName}': {Errors}", request.Name, string.Join(", ", result.Errors.Select(e => e.Description)));
            return StatusCode(500, "Failed to create role");
        }

        // Runs after validation and after the role is saved, so the implied AdminUsersRead is
        // added to the claims but never checked as user input.
        EnsureAdminUsersReadPermission(permissions);
        
        // Reloads the saved role by name to get the record whose Id the claims are attached to.
        role = await _roleReadService.FindByNameAsync(request.Name);
        foreach (var perm in permissions)
        {
            await _roleWriteService.AddClaimAsync(role.Id, new Claim(RolePermissionClaimType, perm));
        }

        // Records the new role's Id for the audit entry's "{Locals[\"role!.Id\"]}" template.
        AuditVar(role!.Id);
        // The response is built from the stored claims, so it includes any implied AdminUsersRead.
        var responseModel = await CreateRoleResponseModel(role);
        return responseModel.CreatedResponse(fields);
    }

    [HttpPut("{id:guid}")]
    [PermissionAuthorize(PermissionEnum.AdminUsersRolesUpdate)]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(string), 404)]
    [ApiAudit(false, LoggableAction.Update, null, "{Parameters[\"id\"]}")]
    public async Task<IActionResult> Update([BindRequired] Guid id, [FromBody] RoleUpdateRequest request)
    {
        // The string form is also compared against existingRole.Id further down to tell a rename
        // clash from the role's own name.
        var roleId = id.ToString();
        var role = await _roleReadService.FindByIdAsync(roleId);
        if (role == null)
        {
            return NotFound($"Role with ID {id} not found");
        }

        // The role lookup comes before model validation, so an unknown id returns 404 even when
        // the body is invalid.
        if (!ModelState.IsValid)
        {
            return BadRequest(GetValidationErrors());
        }

        // Read-only roles can be neither renamed nor given different permissions; the check
        // matches the current name, not the requested one.
        if (RoleIsReadOnly(role.Name))
        {
            return StatusCode(403, "Role is readonly");
        }

        var permissions = request.Permissions.ToHashSet();
        var invalidPermissions = ValidatePermissions(permissions);
        if (invalidPermissions.Any())
        {
            return BadRequest("Invalid permissions: " + string.Join(", ", invalidPermissions));
        }

        var existingRole = await _roleReadService.FindByNameAsync(request.Name);
        // A match on the role's own Id is allowed, so resubmitting the unchanged name passes.
        if (existingRole != null && existingRole.Id != roleId)
        {
            return BadRequest("Role with this name already exists");
        }

        // The rename is saved before any claim changes; if it fails, the method returns 500 and no
        // permissions change.
        role.Name = request.Name;
        var result = await _roleWriteService.UpdateAsync(role);
        if (!result.Succeeded)
        {
            _logger.LogError("Failed to update role '{RoleName}': {Errors}", request.Name, string.Join(", ", result.Errors.Select(e => e.Description)));
            return StatusCode(500, "Failed to update role");
        }

        var claims = await _roleReadService.GetClaimsAsync(role.Id);
        var permissionClaims = claims.Where(c => c.Type == RolePermissionClaimType).ToList();
        // This is a lazy query over the list built above; it is evaluated inside the adding loop,
        // and the removals never change that list. Example: stored {A, B} and requested {B, C}
        // removes A and adds C.
        var currentPermissions = permissionClaims.Select(c => c.Value);

        // Must run before the removals so an implied AdminUsersRead the role holds is kept, and
        // before addedClaims so one the role lacks is added as a claim.
        EnsureAdminUsersReadPermission(permissions);
        var removedClaims = permissionClaims.Where(c => !permissions.Contains(c.Value));
        foreach (var claim in removedClaims)
        {
            await _roleWriteService.RemoveClaimAsync(role.Id, claim);
        }

        // Contains runs over the stored values once per requested name, so the cost grows with
        // both counts.
        var addedClaims = permissions.Where(c => !currentPermissions.Contains(c));
        foreach (var claim in addedClaims)
        {
            await _roleWriteService.AddClaimAsync(role.Id, new Claim(RolePermissionClaimType, claim));
        }

        return Ok();
    }

    [HttpDelete("{id:guid}")]
    [PermissionAuthorize(PermissionEnum.AdminUsersRolesDelete)]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(string), 404)]
    [ProducesResponseType(typeof(string), 400)]
    [ProducesResponseType(typeof(string), 403)]
    [ApiAudit(false, LoggableAction.Delete, null, "{Parameters[\"id\"]}")]
    public async Task<IActionResult> Delete([BindRequired] Guid id)
    {
        var roleId = id.ToString();
        var role = await _roleReadService.FindByIdAsync(roleId);
        if (role == null)
        {
            return NotFound($"Role with ID {id} not found");
        }
        if (RoleIsReadOnly(role.Name))
        {
            return StatusCode(403, "Role is readonly");
        }

        // Both dependency queries run before either result is checked; users are looked up by role
        // name, access group relations by role id.
        var relatedUsers = await _userReadService.GetUsersInRoleAsync(role.Name);
        var dependentGroupRelations = await _rolesService.GetDependentAccessGroupUserGroupRelationsAsync(roleId);

        if (relatedUsers.Any())
        {
            return BadRequest("Role has related users");
        }

        if (dependentGroupRelations.Any())
        {
            return BadRequest("Role has dependent access group user group relations");
        }

        var result = await _roleWriteService.DeleteAsync(role);
        if (!result.Succeeded)
        {
            _logger.LogError("Failed to delete role '{RoleName}': {Errors}", role.Name, string.Join(", ", result.Errors.Select(e => e.Description)));
            return StatusCode(500, "Failed to delete role");
        }

        return Ok();
    }

    /// <summary>
    /// Returns the role's name for an id, or null when the id is blank or no role matches; a blank
    /// id skips the lookup.
    /// </summary>
    [NonAction]
    public override async Task<string?> GetObjectNameByIdAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        var role = await _roleReadService.FindByIdAsync(id);
        return role?.Name;
    }

    private static void EnsureAdminUsersReadPermission(HashSet<string> permissions)
    {
        // Any name that starts with "Admin" and ends with "Read" triggers this. Example:
        // {"AdminRolesRead"} becomes {"AdminRolesRead", "AdminUsersRead"}. The caller's set is
        // changed in place, and adding a name it already holds does nothing.
        var shouldAddUserRead = permissions.Any(p => p.StartsWith("Admin") && p.EndsWith("Read"));
        if (shouldAddUserRead)
        {
            permissions.Add(PermissionEnum.AdminUsersRead.ToString());
        }
    }

    private static List<string> ValidatePermissions(IEnumerable<string> permissions)
    {
        // Returns the rejected names in input order; an empty result, including for empty input,
        // means every name is valid.
        var invalidPermissions = new List<string>();
        foreach (var perm in permissions)
        {
            // Only member names are valid: Enum.TryParse would also pass numeric strings such as "5".
            if (!Enum.GetNames<PermissionEnum>().Contains(perm))
            {
                invalidPermissions.Add(perm);
            }
        }
        return invalidPermissions;
    }

    private static bool RoleIsReadOnly(string roleName)
    {
        // An exact match on three names, so a role whose name differs from one of them only in
        // letter case is not read-only.
        return roleName is "Developer" or "Business analyst" or "Admin";
    }

    private async Task<RoleDetailsResponse> CreateRoleResponseModel(MasterAppRole role)
    {
        // A null role yields a response with default values, and the claims lookup is skipped.
        if (role == null)
        {
            return new RoleDetailsResponse();
        }

        // Only the values of "RolePermission" claims are returned, in the order the service gives
        // them.
        var claims = await _roleReadService.GetClaimsAsync(role.Id);
        var permissions = claims
            .Where(w => w.Type == RolePermissionClaimType)
            .Select(r => r.Value)
            .ToList();

        return new RoleDetailsResponse
        {
            Id = role.Id,
            Name = role.Name,
            NormalizedName = role.NormalizedName,
            Permissions = permissions,
            IsReadOnly = RoleIsReadOnly(role.Name),
        };
    }
}
