using System.Threading.Tasks;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Settings;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;
using Master.ApiModels;

namespace Master.ApiControllers
{
    [Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
    [Route("api/Settings/[action]")]
    [ApiController]
    [Attributes.AuditDisplayName(Sections.Settings)]
    public class SettingsApiController : Controller
    {
        private readonly ISettingsService _settingsService;
        private readonly ILogger<SettingsApiController> _logger;

        public SettingsApiController(ISettingsService settingsService, ILogger<SettingsApiController> logger)
        {
            _settingsService = settingsService;
            _logger = logger;
        }

        /// <summary>
        /// Set emergency mode operation
        /// </summary>
        /// <remarks>
        /// Sample request using HttpPost:
        /// <code>
        /// /api/Settings/SetEmergencyMode
        /// </code>
        /// </remarks>
        /// <response code="200">Mode operation successfull</response>
        /// <response code="400">Fails if something went wrong during operation</response>
        /// <response code="409">Mode has already been activated</response>
        [HttpPost]
        [PermissionAuthorize(PermissionEnum.System_Management)]
        public async Task<IActionResult> SetEmergencyMode()
            {
            // The mode is read and then changed in two separate calls, so two concurrent requests
            // can both pass this check.
            var currentMode = await _settingsService.GetMaintenanceModeAsync();
            if (currentMode == MaintenanceMode.Emergency)
            {
                return Conflict("The emergency mode is already active");
            }

            await _settingsService.EmergencyModeProcessStartAsync();
            return Ok();
        }


        /// <summary>
        /// Set normal mode operation
        /// </summary>
        /// <remarks>
        /// Sample request using HttpPost:
        /// <code>
        /// /api/Settings/SetNormalMode
        /// </code> 
        /// </remarks>
        /// <response code="200">Mode operation successfull</response>
        /// <response code="400">Fails if something went wrong during operation</response>
        /// <response code="409">Mode has already been activated</response>
        [HttpPost]
        [PermissionAuthorize(PermissionEnum.System_Management)]
        public async Task<IActionResult> SetNormalMode()
        {
            var currentMode = await _settingsService.GetMaintenanceModeAsync();
            // Only Normal counts as a conflict; from any emergency or maintenance state the
            // normal-mode process is started.
            if (currentMode == MaintenanceMode.Normal)
            {
                return Conflict("The normal mode is already active");
            }

            await _settingsService.NormalModeProcessStartAsync();

            return Ok();
        }


        /// <summary>
        /// Set maintenance mode operation
        /// </summary>
        /// <remarks>
        /// Sample request:
        /// <code>
        /// /api/Settings/SetMaintenanceMode
        /// </code>
        /// 
        /// Sample request body:
        /// <code>
        /// {
        ///      "softStop": true,
        ///      "delay" : 10
        /// }
        /// </code>
        /// </remarks>
        /// <response code="200">Mode operation successfull</response>
        /// <response code="400">Fails if something went wrong during operation</response>
        /// <response code="409">Mode has already been activated</response>
        [HttpPost]
        [PermissionAuthorize(PermissionEnum.System_Management)]
        public async Task<IActionResult> SetMaintenanceMode([FromBody] SetMaintenanceModeRequest request)
        {
            // Both values are nullable in the request so that a missing field gives a 400 here
            // instead of silently binding to false or 0.
            if (!request.SoftStop.HasValue)
            {
                _logger.LogWarning("Validation error: softStop parameter sould not be null.");
                return BadRequest("softStop parameter sould not be null");
            }

            if (!request.Delay.HasValue)
            {
                _logger.LogWarning("Validation error: delay parameter sould not be null.");
                return BadRequest("delay parameter sould not be null");
            }

            // Delay must be at least 10; for example 9 is refused and 10 is accepted.
            if (request.Delay < 10)
            {
                _logger.LogWarning("Validation error: delay parameter must be greater than or equal to 10.");
                return BadRequest("delay parameter must be greater than or equal to 10");
            }

            var currentMode = await _settingsService.GetMaintenanceModeAsync();
            // SoftStop, Maintenance and PostMaintenance all count as maintenance already running;
            // from Normal or Emergency the process is started.
            if (currentMode == MaintenanceMode.SoftStop || currentMode == MaintenanceMode.Maintenance || currentMode == MaintenanceMode.PostMaintenance)
            {
                return Conflict("The maintenance mode is already active");
            }

            await _settingsService.MaintenanceModeProcessStartAsync(new MaintenanceModeParams
            {
                SoftStop = request.SoftStop.Value,
                Delay = request.Delay.Value
            });
            return Ok();
        }

        /// <summary>
        /// Get values of maintenance mode properties for operation statue
        /// </summary>
        /// <remarks>
        /// Sample request using HttpGet:
        /// <code>
        /// /api/Settings/GetMaintenanceStatus
        /// </code>
        /// </remarks>
        /// <response code="200">Statue returned succesfully</response>
        /// <response code="400">Fails if something went wrong during operation</response>
        [HttpGet]
        [PermissionAuthorize(PermissionEnum.System_ViewProperties)]
        public async Task<JsonResult> GetMaintenanceStatus()
        {
            // Serialized with the default MVC JSON settings, not the cycle-ignoring options used
            // for the scheduler list.
            var statues = await _settingsService.GetMaintenanceStatusAsync();
            return Json(statues);
        }   
    }
}
