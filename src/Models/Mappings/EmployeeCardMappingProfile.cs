/*
 * Registers AutoMapper maps for employee cards. Edit view models and edit models map in both
 * directions, and the entity maps to each of them, all by same-name member matching.
 */
using AutoMapper;

using EVVIVIO.Master.BusinessLogic.Abstractions.Models.EmployeeCards;
using EVVIVIO.Master.Common.Models.Entities;

using Master.ViewModels;

namespace Master.Models.Mappings;

public class EmployeeCardMappingProfile : Profile
{
    public EmployeeCardMappingProfile()
    {
        CreateMap<EmployeeCardViewModelEdit, EmployeeCardModelEdit>();

        CreateMap<EmployeeCardModelEdit, EmployeeCardViewModelEdit>();

        CreateMap<EmployeeCard, EmployeeCardModelEdit>();
        
        CreateMap<EmployeeCard, EmployeeCardViewModelEdit>();
    }
}
