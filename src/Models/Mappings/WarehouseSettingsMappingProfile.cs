/*
 * Registers AutoMapper conversions for warehouse settings, cleaning Path on the way into business
 * models and building drop-down items from the entity.
 */
using System.Text.RegularExpressions;
using AutoMapper;
using Master.ViewModels;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Mappings;

public class WarehouseSettingsMappingProfile: Profile
{
    public WarehouseSettingsMappingProfile()
    {
        CreateMap<WarehouseSettingViewModelCreate, WarehouseSettingsModel>()
            .ForMember(m => m.Path, 
                opt => opt.MapFrom(p => Regex.Replace(p.Path, @"(\p{C}+)", string.Empty).Trim()));

        CreateMap<WarehouseSettingViewModelEdit, WarehouseSettingsModelEdit>()
            .ForMember(m => m.Path, 
                opt => opt.MapFrom(p => Regex.Replace(p.Path, @"(\p{C}+)", string.Empty).Trim()));
        
        CreateMap<WarehouseSetting, WarehouseSettingViewModelEdit>();
        
        CreateMap<WarehouseSetting, WarehouseSettingViewModelDelete>()
            .ForMember(m => m.Path, 
                opt => opt.MapFrom(p => p.Path));

        // Text is the name alone when Path is null or empty, otherwise, for example, Name "Main"
        // and Path "/srv" give "Main (/srv)"; Value is the Id as a string.
        CreateMap<WarehouseSetting, SelectListItem>()
            .ForMember(m => m.Text, 
                opt => opt.MapFrom(p => p.Name + (string.IsNullOrEmpty(p.Path) ? string.Empty : $" ({p.Path})")))
            .ForMember(m => m.Value, 
                opt => opt.MapFrom(p => p.Id.ToString()));
    }
}
