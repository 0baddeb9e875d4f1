/*
 * Provides versioned, bearer-authenticated list, read, create, update and delete endpoints for
 * schedule definitions, backed by the schedule type service. Writes check the action's permission
 * through BaseRequestValidationAsync, validate the body with the shared validator, map the request
 * to a business model and call the service. Update reads the stored definition before saving,
 * compares its cron expression and calendar dates with the request, and passes any differences
 * through AuditVar to the audit comment template. Create and Delete pass the created id or the
 * deleted object's name to their ApiAudit templates.
 */
using Asp.Versioning;
using AutoMapper;
using FluentValidation;
using Master.Api.Extensions;
using Master.Attributes;
using Master.Controllers;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.SchedulerDefinitions;
using EVVIVIO.Master.Contracts.Responses.V2.ScheduleDefinitions;
using System.Globalization;
using IMapper = AutoMapper.IMapper;

namespace Master.Api.Controllers.V2;

[ApiVersion("2.0")]
[AuditDisplayName(Sections.ApiV2SchedulerDefinition)]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<ScheduleDefinitionsApiNewController>))]
[ApiController]
[ApiAudit(Sections.ScheduleTypes)]
[Route("api/v{version:apiVersion}/scheduleDefinitions")]
public class ScheduleDefinitionsApiNewController: AbstractApiController
{
    private readonly IScheduleTypeService _scheduleDefinitionService;
    private readonly IValidator<ScheduleDefinitionApiModel> _validator;
    private readonly IMapper _mapper;
    
    protected override Sections Section => Sections.ApiV2SchedulerDefinition;

    public ScheduleDefinitionsApiNewController(
        IScheduleTypeService scheduleDefinitionService,
        IAccessGroupsService accessGroupsService,
        IAuditService auditService,
        IMasterUser user,
        Microsoft.FeatureManagement.IFeatureManager featureManager,
        IValidator<ScheduleDefinitionApiModel> validator,
        IMapper mapper)
        : base(auditService, accessGroupsService, user, featureManager)
    {
        _scheduleDefinitionService = scheduleDefinitionService;
        _validator = validator;
        _mapper = mapper;
    }

    [HttpGet]
    [ProducesResponseType(200, Type = typeof(ScheduleDefinitionListResponse))]
    [PermissionAuthorize(PermissionEnum.ApiV2SchedulerDefinitionView)]
    public async Task<IActionResult> List([FromQuery] ScheduleDefinitionListRequest request)
    {
        if (!ModelState.IsValid)
        {
            // Query-string binding errors return an audited 400 before the filter is mapped.
            return await ReturnBadRequestAuditAsync(nameof(List), GetValidationErrors());
        }

        var filter = _mapper.Map<ScheduleDefinitionListFilter>(request);
        // The service receives the current request's UI culture name, such as "en-US", along with
        // an empty collection, 0 and int.MaxValue. No paging values come from the request, and
        // every returned item is mapped into the response.
        var result = await _scheduleDefinitionService.ListAsync(filter, [], 0, int.MaxValue, CultureInfo.CurrentUICulture.Name);

        var response = _mapper.Map<List<ScheduleDefinitionListResponseItem>>(result.Items);

        return Ok(new ScheduleDefinitionListResponse(response));
    }
    
    [HttpGet("{id}")]
    [ProducesResponseType(200, Type = typeof(ScheduleDefinitionDetailsResponse))]
    [PermissionAuthorize(PermissionEnum.ApiV2SchedulerDefinitionView)]
    public async Task<IActionResult> GetById([BindRequired] int id)
    {
        // No type filter applies here: whatever the service returns is mapped and returned with
        // 200.
        var schedule = await _scheduleDefinitionService.GetByIdAsync(id);
        var response = _mapper.Map<ScheduleDefinitionDetailsResponse>(schedule);

        return Ok(response);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.ApiV2SchedulerDefinitionCreate)]
    [ApiAudit(changedObjectTemplate: "{Locals[\"createdId\"]}")]
    public async Task<IActionResult> Create([FromBody] ScheduleDefinitionCreateRequest request, string? fields)
    {
        // Unlike in the parameters controller, no access group is passed. Validator messages are
        // joined with ", " into one audited 400.
        await BaseRequestValidationAsync(PermissionEnum.ApiV2SchedulerDefinitionCreate, LoggableAction.Create);
        var validationResult = _validator.Validate(request);

        if (!validationResult.IsValid)
        {
            return await ReturnBadRequestAuditAsync(LoggableAction.Create,
                string.Join(", ", validationResult.Errors.Select(x => x.ErrorMessage)));
        }
        
        var schedule = _mapper.Map<EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes.ScheduleDefinitionModelCreate>(request);
        var createdId = await _scheduleDefinitionService.AddAsync(schedule);
        // The saved record is read back by its new id, so the 201 body shows what the service
        // stored.
        var result = _mapper.Map<ScheduleDefinitionDetailsResponse>(await _scheduleDefinitionService.GetByIdAsync(createdId));

        SetCreatedLocations(createdId, "scheduleDefinitions", "ScheduleTypes");
        
        // Stored under the key this action's changedObjectTemplate reads.
        this.AuditVar(createdId, "createdId");
        return result.CreatedResponse(fields);
    }

    /// <summary>
    /// The success comment adds the cron sentence and the calendar-dates sentence only when the
    /// matching Locals flag is non-null. Update sets each flag, with its old and new values, only
    /// when that value changed.
    /// </summary>
    [HttpPut("{id}")]
    [PermissionAuthorize(PermissionEnum.ApiV2SchedulerDefinitionEdit)]
    [ApiAudit(successCommentTemplate: """
                             User {UserDisplay}{IpDisplay} updated {ObjectDisplayFull}{SectionDisplay}.{
                                     (Locals["cronExpressionChanged"] != null ? " CronExpression changed from '" + Locals["oldCronExpression"] + "' to '" + Locals["newCronExpression"] + "'." : "")
                                 }{
                                     (Locals["calendarDatesChanged"] != null ? " CalendarDates changed from [" + Locals["oldCalendarDates"] + "] to [" + Locals["newCalendarDates"] + "]." : "")
                                 }
                             """)]
    public async Task<IActionResult> Update([BindRequired] long id, [FromBody] ScheduleDefinitionUpdateRequest request)
    {
        await BaseRequestValidationAsync(PermissionEnum.ApiV2SchedulerDefinitionEdit, LoggableAction.Edit);
        var validationResult = _validator.Validate(request);

        if (!validationResult.IsValid)
        {
            return await ReturnBadRequestAuditAsync(LoggableAction.Edit,
                string.Join(", ", validationResult.Errors.Select(x => x.ErrorMessage)));
        }

        // Get existing schedule to compare cron expression
        var existingSchedule = await _scheduleDefinitionService.GetByIdAsync(id);

        // existingSchedule was read before UpdateAsync, so it still holds the old values compared
        // below. The route id is set on the edit model after mapping.
        var schedule = _mapper.Map<EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes.ScheduleDefinitionModelEdit>(request);
        schedule.Id = id;

        // The change values below are recorded only after this call returns. If it throws, no
        // change flags are set.
        await _scheduleDefinitionService.UpdateAsync(schedule);

        // Track cron expression change
        if (existingSchedule.CronExpression != request.CronExpression)
        {
            this.AuditVar(true, "cronExpressionChanged");
            // This is an ordinal string comparison, so a difference only in case or spacing counts
            // as a change. A null value is shown as "(empty)", e.g. null to "0 0 * * *" logs
            // "CronExpression changed from '(empty)' to '0 0 * * *'".
            this.AuditVar(existingSchedule.CronExpression ?? "(empty)", "oldCronExpression");
            this.AuditVar(request.CronExpression ?? "(empty)", "newCronExpression");
        }

        // Track calendar dates change
        var oldDates = string.Join(", ", existingSchedule.CalendarDates);
        // Both lists are joined with ", " and compared as text, so order matters. Stored [A, B]
        // against requested [B, A] gives "A, B" versus "B, A" and is logged as a change. Both
        // lists must be non-null, because string.Join throws on a null sequence.
        var newDates = string.Join(", ", request.CalendarDates);
        if (oldDates != newDates)
        {
            this.AuditVar(true, "calendarDatesChanged");
            this.AuditVar(oldDates, "oldCalendarDates");
            this.AuditVar(newDates, "newCalendarDates");
        }

        return Ok();
    }
    
    [HttpDelete("{id}")]
    [PermissionAuthorize(PermissionEnum.ApiV2SchedulerDefinitionDelete)]
    [ApiAudit(changedObjectNameTemplate: "{Locals[\"objName\"]}")]
    public async Task<IActionResult> Delete([BindRequired] long id)
    {
        // The name is read before DeleteAsync removes the record, and is stored for the
        // changedObjectNameTemplate.
        this.AuditVar(await GetObjectNameByIdAsync(id.ToString()), "objName");
        await _scheduleDefinitionService.DeleteAsync(id);
        return Ok();
    }
    
    public override async Task<string?> GetObjectNameByIdAsync(string? id)
    {
        // A blank id gives null without a lookup. long.Parse throws on non-numeric or out-of-range
        // text, and a missing definition yields null through schedule?.Name.
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        var schedule = await _scheduleDefinitionService.GetByIdAsync(long.Parse(id));
        return schedule?.Name;
    }
}
