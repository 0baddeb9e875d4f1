/*
 * Serves schedule types over a bearer-token API: a list of titles filtered by schedule mode, and
 * the calendar dates of one schedule type looked up by name. Both calendar endpoints, the GET with
 * a query string and the POST with a JSON body, pass the name to one private helper, so the
 * lookup, the 404 rule and the audit record live in one place. Every data call goes through the
 * injected schedule type service. Audit records are written through the base controller's
 * AddAuditRecord.
 */
using System;
using Master.Attributes;
using Master.Models.ScheduleTypes.Response;
using Master.UserAuth.Permissions;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Master.ApiModels;
using Microsoft.FeatureManagement;

namespace Master.ApiControllers
{
    /// <summary>
    /// Actions are routed by method name, so GetList answers at /api/ScheduleTypes/GetList. Callers
    /// need a bearer token that satisfies the ApiTargetToken policy, and exceptions escaping an
    /// action go to the ApiExceptionFilterAttribute registered for this controller.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
    [Route("api/ScheduleTypes/[action]")]
    [ServiceFilter(typeof(ApiExceptionFilterAttribute<ScheduleTypesApiController>))]
    [ApiController]
    [AuditDisplayName(Sections.ScheduleTypes)]
    public class ScheduleTypesApiController : AbstractApiControllerBase
    {
        private readonly IScheduleTypeService _scheduleTypeService;

        /// <summary>
        /// Reports the same ScheduleTypes section that the AuditDisplayName attribute names.
        /// </summary>
        protected override Sections Section => Sections.ScheduleTypes;

        public ScheduleTypesApiController(IScheduleTypeService scheduleTypeService, IAuditService auditService,
            IMasterUser user, IFeatureManager featureManager) : base(
            auditService, user, featureManager)
        {
            _scheduleTypeService = scheduleTypeService;
        }


        /// <summary>
        /// Get schedule types list by type
        /// </summary>
        /// <remarks>
        /// Sample request using HttpGet:
        /// <code>/api/ScheduleTypes/GetList?scheduleMode={scheduleMode}</code>
        /// </remarks>        
        /// <response code="200">Success</response>
        [PermissionAuthorize(PermissionEnum.Event_ScheduleType_View)]
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(List<string>))]
        public async Task<IActionResult> GetList([FromQuery] ScheduleTypeMode scheduleMode)
        {

            // The read is audited before the lookup, so a record is written even if the service
            // call then throws.
            await AddAuditRecord(LoggableAction.Read);
            var scheduleTypes = await _scheduleTypeService.FindByModeAsync(scheduleMode);

            // Only titles leave the endpoint, in the order the service returned them; an empty
            // result from the service gives an empty JSON array.
            return Ok( scheduleTypes.Select(p=>p.Title).ToList());
        }


        /// <summary>
        /// Get calendar by schedule type name
        /// </summary>
        /// <remarks>
        /// Sample request using HttpGet:
        /// <code>/api/ScheduleTypes/GetCalendar?name={name}</code>
        /// </remarks>
        /// <response code="200">Success</response>
        /// <response code="403">
        /// The user has no permission
        /// </response>
        /// <response code="404">
        /// Schedule file not found
        /// </response>
        [PermissionAuthorize(PermissionEnum.Event_ScheduleType_View)]
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(Calendar))]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> GetCalendar([FromQuery] string name)
        {
            return await GetCalendarInternalAsync(name);
        }

        /// <summary>
        /// Get calendar by schedule type name
        /// </summary>
        /// <remarks>
        /// Sample request using HttpPost:
        /// <code>/api/ScheduleTypes/GetCalendarExt</code>
        /// <code>
        /// {
        ///     "Name": "name"
        /// }
        /// </code>
        /// <br/>
        /// </remarks>
        /// <response code="200">Success</response>
        /// <response code="403">
        /// The user has no permission
        /// </response>
        /// <response code="404">
        /// Schedule file not found
        /// </response>
        [PermissionAuthorize(PermissionEnum.Event_ScheduleType_View)]
        [HttpPost]
        [ProducesResponseType(200, Type = typeof(Calendar))]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> GetCalendarExt([FromBody] ScheduleTypeGetGetCalendarByNameApiData inputData)
        {
            // Gives the same result as GetCalendar; only the way the name arrives differs.
            return await GetCalendarInternalAsync(inputData.Name);
        }

        private async Task<IActionResult> GetCalendarInternalAsync(
            string name)
        {
            var scheduleType = await _scheduleTypeService.FindByNameAsync(name);
            // An unknown name returns a bare 404 before any audit record is written, so only
            // successful calendar reads are audited.
            if (scheduleType == null)
            {
                return StatusCode(404);
            }


            // Only the calendar dates are put in the response; no other field of the schedule type
            // is sent back.
            var calendar = new Calendar()
            {
                Dates= scheduleType.CalendarDates
            };
            #region Save Audit Record

            // The audit record carries the schedule type's id and name, so the read can be traced
            // to one specific type.
            await AddAuditRecord(LoggableAction.Read, scheduleType.Id,
                $"Scheldule type \"{scheduleType.Name}\" was read.",
                scheduleType.Name);

            #endregion
            return Ok(calendar);
        }

    }
}
