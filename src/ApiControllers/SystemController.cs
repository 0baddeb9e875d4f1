/*
 * Offers one administrative action. It is hidden from the API explorer and reachable only with a
 * bearer token meeting the ApiTargetToken policy, and only while the SysAdminController feature is
 * enabled. The POST logs the request, asks the system service to run a garbage collection, and
 * answers 200 with no body.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace Master.ApiControllers
{
    [FeatureGate(nameof(Feature.SysAdminController))]
    [Route("api/[controller]/[action]")]
    [Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class SystemController : Controller
    {
        private readonly ILogger _logger;
        private readonly ISystemService _systemService;

        public SystemController(ILogger<SystemController> logger, ISystemService systemService)
        {
            _logger = logger;
            _systemService = systemService;
        }
        /// <summary>
        /// This method triggers a garbage collector request
        /// </summary>
        [HttpPost]
        public IActionResult CleanUpMemory()
        {
            _logger.LogInformation("Request CleanUpMemory method");
            _systemService.RequestGCCollect();
            return Ok();
        }
    }
}
