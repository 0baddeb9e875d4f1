/*
 * Registers AutoMapper maps both ways between UserNavBarSettings and UserSettings, so either
 * converts into the other by matching member names.
 */
using AutoMapper;
using Master.Models.Admin;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Mappings
{
    public class AppStateMappingProfile: Profile
    {
        public AppStateMappingProfile()
        {
            CreateMap<UserNavBarSettings, UserSettings>();
            CreateMap<UserSettings, UserNavBarSettings>();
        }
    }
}
