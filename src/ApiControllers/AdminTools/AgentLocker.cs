/*
 * Offers admin endpoints over the agent lock service: one returns its current status unchanged,
 * the other releases an agent by id. The release action checks the id, loads the agent through the
 * agents service and only then asks the locker to release it. Each failure step maps to its own
 * response: a bad id gives 400, an unknown agent gives 404, and an agent with no task gives a
 * second, differently worded 404.
 */
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;

namespace Master.ApiControllers.AdminTools;

/// <summary>
/// Requires a bearer token passing the "ApiTargetToken" policy plus the Read permission on read
/// actions and the System_Management permission on actions that change state.
/// </summary>
[Route("api/system/[controller]/[action]")]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ApiExplorerSettings(IgnoreApi = false)]
public sealed class AgentLocker(IAgentLocker agentLocker, IAgentsService agentsService) : ControllerBase
{
    private readonly IAgentLocker _agentLocker = agentLocker;
    private readonly IAgentsService _agentsService = agentsService;

    [HttpGet]
    [PermissionAuthorize(PermissionEnum.Read)]
    public IActionResult GetStatus()
    {
        var result = _agentLocker.GetStatus();

        return Ok(result);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.System_Management)]
    public async Task<IActionResult> ManualRelease(long agentId)
    {
        // Without [ApiController], a missing query value binds as 0 and is rejected here, as is
        // any negative id.
        if (agentId <= 0)
        {
            return BadRequest($"The agentID parameter is missing or invalid (there must be a valid value of type long > 0).");
        }

        // Looking the agent up first lets an unknown id be told apart from an agent that holds no
        // lock.
        var agent = await _agentsService.GetAgentByIdAsync(agentId);

        if (agent == null)
        {
            return NotFound($"The agent with ID = {agentId} was not found.");
        }

        var result = _agentLocker.ManualRelease(agent);

        // A false result means the locker had no task for this agent to release.
        if (!result)
        {
            return NotFound($"The agent with ID = {agentId} is not performing any task.");
        }

        return Ok();
    }
}
