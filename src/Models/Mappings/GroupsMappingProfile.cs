/*
 * Registers AutoMapper maps between group view models and the AccessGroup, UserGroup and
 * AgentGroup entities and detail models. Most maps rely on matching member names. The user-group
 * maps also convert admins between a flat collection of user ids on the view model and
 * UserGroupAdmin link objects on the entity.
 */
using AutoMapper;
using Master.ViewModels;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Mappings;

public class GroupsMappingProfile : Profile
{
  public GroupsMappingProfile()
  {
    //Access groups
    CreateMap<AccessGroupViewModel, AccessGroup>();
    CreateMap<AccessGroup, AccessGroupViewModel>();

    //User groups
    CreateMap<UserGroupViewModelCreate, UserGroup>()
      .ForMember(dest => dest.UserGroupAdmins, x => x.MapFrom(x => x.UserGroupAdmins.Select(userGuid => new UserGroupAdmin
      {
        UserGroupId = x.Id,
        UserId = userGuid
      })))
      .ForSourceMember(s => s.AssignableUsers, s => s.DoNotValidate())
      ;

    // Admins become a list of their UserId values, and a null admin collection yields an empty
    // list instead of failing. AssignableUsers is not filled here, so the caller must set it.
    CreateMap<UserGroup, UserGroupViewModelEdit>()
      .ForMember(dest => dest.AssignableUsers, src => src.Ignore())
      .ForMember(dest => dest.UserGroupAdmins, x => x.MapFrom(x => (x.UserGroupAdmins ?? new List<UserGroupAdmin>()).Select(uga => uga.UserId).ToList()))
      ;

    // Each user id becomes a UserGroupAdmin tied to the edited group's Id. AssignableUsers on the
    // view model is exempt from unmapped-source validation.
    CreateMap<UserGroupViewModelEdit, UserGroup>()
      .ForMember(dest => dest.UserGroupAdmins, x => x.MapFrom(x => x.UserGroupAdmins.Select(userGuid => new UserGroupAdmin
      {
        UserGroupId = x.Id,
        UserId = userGuid
      })))
      .ForSourceMember(s => s.AssignableUsers, s => s.DoNotValidate());

    CreateMap<UserGroup, UserGroupViewModelDelete>()
      .ForMember(dest => dest.AssignableUsers, src => src.Ignore())
      .ForMember(dest => dest.UserGroupAdmins, x => x.MapFrom(x => (x.UserGroupAdmins ?? new List<UserGroupAdmin>()).Select(uga => uga.UserId).ToList()));

    CreateMap<UserGroup, UserGroupItemViewModel>();

    //Agent groups
    CreateMap<AgentGroupViewModelCreate, AgentGroup>();
    CreateMap<AgentGroup, AgentGroupViewModelEdit>();
    CreateMap<AgentGroupViewModelEdit, AgentGroup>();
    CreateMap<AgentGroup, AgentGroupViewModelDelete>();
    CreateMap<AgentGroup, AgentGroupItemViewModel>();
    CreateMap<GroupDetailsModel, GroupSettingsViewModel>();
    // Name is taken from DisplayName rather than from a member with the same name.
    CreateMap<UserGroup, UserGroupItemViewModel>()
      .ForMember(m=>m.Name, m=>m.MapFrom(p=>p.DisplayName));
    CreateMap<UserGroupDetailsModel, UserGroupItemViewModel>();
  }
}
