/*
 * Registers one AutoMapper map that turns the business-layer AgentInfoModel into the API response
 * AgentInfo by matching member names.
 */
using AutoMapper;
using Master.Models.Hosts.Response;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.HostAgents;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;

namespace Master.Models.Mappings;

public class HostsApiMappingProfile : Profile
{
  public HostsApiMappingProfile()
  {
    CreateMap<AgentInfoModel, AgentInfo>();
  }
}
