/*
 * Registers AutoMapper maps that move host data between the Host entity, business models and view
 * models. View models call the host key HostKey while business models call it Key, so each map
 * between the two renames it explicitly.
 */
using AutoMapper;
using Master.ViewModels.Hosts;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.Common.Models.Entities;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace Master.Models.Mappings;

public class HostsMappingProfile : Profile
{
  public HostsMappingProfile()
  {
    CreateMap<HostViewModelCreate, HostModelNew>()
      .ForMember(m => m.Key, m => m.MapFrom(p => p.HostKey));
    CreateMap<HostViewModelEdit, HostModelEdit>()
      .ForMember(m => m.Key, m => m.MapFrom(p => p.HostKey));
    CreateMap<Host, HostModelEdit>();
    CreateMap<HostModelEdit, HostViewModelEdit>()
      .ForMember(m => m.HostKey,m=>m.MapFrom(p=>p.Key));

    CreateMap<HostModelEdit, HostFacadeViewModel>()
      .ForMember(m => m.HostKey, m => m.MapFrom(p => p.Key));
  }
}
