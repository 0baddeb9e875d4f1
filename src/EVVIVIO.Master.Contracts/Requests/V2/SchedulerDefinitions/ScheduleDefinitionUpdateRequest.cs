/*
 * Names the schedule definition update body and adds nothing to its ScheduleDefinitionApiModel
 * base.
 */
using EVVIVIO.Master.Contracts.Models;

namespace EVVIVIO.Master.Contracts.Requests.V2.SchedulerDefinitions;

public class ScheduleDefinitionUpdateRequest : ScheduleDefinitionApiModel
{
}
