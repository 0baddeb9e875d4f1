/*
 * Names the work definition creation body and adds nothing to WorkDefinitionApiModel.
 */
using EVVIVIO.Master.Contracts.Models;

namespace EVVIVIO.Master.Contracts.Requests.V2.Works;

public class WorkDefinitionCreateRequest : WorkDefinitionApiModel
{
}
