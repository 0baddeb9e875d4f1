/*
 * Returns information about the disconnected agents of a host, where the host is identified by a
 * GUID key; the endpoint is hidden from the API explorer. The GET and POST actions each parse the
 * key and then share GetAgentsByHostKeyInternalAsync. That method finds the host by key, checks
 * the caller against the host's access group through the host facade, and then fetches and maps
 * the agent info. Only the GET action writes an audit record. Failed access-group checks and
 * decryption failures are reported as 400 rather than 403.
 */
using System.Linq.Expressions;
using AutoMapper;
using Master.ApiControllers;
using Master.ApiModels;
using Master.Attributes;
using Master.Models.Hosts.Response;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.HostAgents;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;
using EVVIVIO.Master.Common.Models.Enums;
using IMasterUser = EVVIVIO.Master.Common.Identity.IMasterUser;

namespace Master.ApiControllers;

/// <summary>
/// Service for interacting with Hosts
/// </summary>
[Authorize(AuthenticationSchemes = JwtBearerDefaults.AuthenticationScheme, Policy = "ApiTargetToken")]
[Route("api/Hosts/[action]")]
[ApiController]
[AuditDisplayName(Sections.HostsApi)]
[ApiExplorerSettings(IgnoreApi = true)]
public class HostsApiController : AbstractApiControllerBase
{
	protected override Sections Section => Sections.HostsApi;

	private readonly IHostsService                       _hostsService;
	private readonly IHostFacadeListService              _hostFacadeListService;
	private readonly ICredentialManager                  _credentialManager;
	private readonly IHostAgentsService                  _agentsService;
	private readonly IMapper                             _mapper;
	private readonly ILogger<HostsApiController>         _logger;

    public HostsApiController(IHostsService hostsService, IHostFacadeListService hostFacadeListService, 
        ICredentialManager credentialManager, IHostAgentsService agentsService, IAuditService auditService, 
		IMasterUser masterUser, IFeatureManager featureManager, IMapper mapper, ILogger<HostsApiController> logger) :
        base(auditService, masterUser, featureManager)
    {
        _hostsService = hostsService;
        _hostFacadeListService = hostFacadeListService;
        _credentialManager = credentialManager;
        _agentsService = agentsService;
        _mapper = mapper;
        _logger = logger;
    }

    /// <summary>
    /// Returns disconnected agents whose <see cref="Host"/> is represented by the key
    /// </summary>
    /// <returns>
    /// 200 </br>
    /// 400
    /// </returns>
    [HttpGet]
    [PermissionAuthorize(PermissionEnum.HostsAgentsList)]
    public async Task<IActionResult> GetAgentsByHostKey(string key)
    {
        // A key that is not a GUID, such as "abc", is logged and returns 400 before any audit
        // record or lookup.
        if (!Guid.TryParse(key, out Guid hostKey))
        {
            _logger.LogWarning("Validation error: The key's format is unexpected. Request: {@Request}", key);
            return BadRequest("The key's format is unexpected");
        }

        // default(long?) passes a null entity id. The message records the parsed key in its
        // standard GUID form.
        await AddAuditRecord(LoggableAction.List, default(long?), $"Host key \"{hostKey}\" was read");
        
        return await GetAgentsByHostKeyInternalAsync(hostKey, PermissionEnum.HostsAgentsList);
    }

    /// <summary>
    /// Returns disconnected agents whose <see cref="Host"/> is represented by the key
    /// </summary>
    /// <returns>
    /// 200 </br>
    /// 400
    /// </returns>
    [HttpPost]
    [PermissionAuthorize(PermissionEnum.HostsAgentsList)]
    public async Task<IActionResult> GetAgentsByHostKeyExt([FromBody]GetAgentsByHostKeyApiModel inputData)
    {
        // This POST variant writes no audit record before the shared lookup.
        if (!Guid.TryParse(inputData.Key, out Guid hostKey))
        {
            _logger.LogWarning("Validation error: The key's format is unexpected. Request: {@Request}", inputData);
            return BadRequest("The key's format is unexpected");
        }

        return await GetAgentsByHostKeyInternalAsync(hostKey, PermissionEnum.HostsAgentsList);
    }
    /// <summary>
    /// The order matters: the host lookup, then the access-group check, and only then the agent
    /// query. A caller outside the group never reaches the agent data.
    /// </summary>
    private async Task<IActionResult> GetAgentsByHostKeyInternalAsync(Guid key, PermissionEnum permission)
    {
        Host host = await _hostsService.GetHostByKeyAsync(key);

        // An unknown key returns 404 before any permission check runs.
        if (host == null)
        {
            return NotFound();
        }

        try
        {
            // Permission is checked against the access group stored on the host facade for this
            // host id, not against the host entity itself.
            var hostFacadeForPermission = await _hostFacadeListService.GetByIdAsync(host.Id);
            bool isPermission = await CheckPermissionAsync(hostFacadeForPermission.AccessGroupId, permission); 
            if(!isPermission)
                return BadRequest($"User {_currentUser.Id} is not associated with the access group Id: {hostFacadeForPermission.AccessGroupId}");
        }
        catch (NotAuthorizedException)
        {
            // A NotAuthorizedException raised while checking also returns 400, naming the current
            // user but not the group.
            return BadRequest("User " + _currentUser.Id + " is not associated with the host's access group");
        }

        try
        {
            // A DecryptionException from the agents service returns 400 with its message, while
            // other exceptions propagate.
            IEnumerable<AgentInfoModel> agentModels = await _agentsService.GetDisconnectedAgentsInfoAsync(host.Id);
            return Ok(_mapper.Map<IEnumerable<AgentInfo>>(agentModels));
        }
        catch (DecryptionException ex)
        {
            return BadRequest(ex.Message);
        }
    }
}
