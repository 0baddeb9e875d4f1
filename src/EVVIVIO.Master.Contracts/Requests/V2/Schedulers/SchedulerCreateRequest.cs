/*
 * Names the scheduler creation body and adds nothing to SchedulerApiModel.
 */
using EVVIVIO.Master.Contracts.Models;

namespace EVVIVIO.Master.Contracts.Requests.V2.Schedulers;

public class SchedulerCreateRequest : SchedulerApiModel
{
}
