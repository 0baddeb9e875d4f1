/*
 * Names the RPA parameter update body and adds nothing to RpaParameterApiModel.
 */
using EVVIVIO.Master.Contracts.Models;

namespace EVVIVIO.Master.Contracts.Requests.V2.RpaParameters;

public class RpaParameterUpdateRequest : RpaParameterApiModel
{
}
