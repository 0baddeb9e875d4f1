/*
 * Maps robot license entities to the removal view model and converts between entity and business
 * model in both directions by matching property names.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RobotLicenses;
using EVVIVIO.Master.Common.Models.Entities;
using Master.ViewModels.RobotLicenses;

namespace Master.Models.Mappings
{
    public class RobotLicensesMappingProfile : Profile
    {
        public RobotLicensesMappingProfile()
        {
            CreateMap<RobotLicense, RobotLicenseViewModelRemove>();

            CreateMap<RobotLicenseModel, RobotLicense>();
            CreateMap<RobotLicense, RobotLicenseModel>();
        }
    }
}
