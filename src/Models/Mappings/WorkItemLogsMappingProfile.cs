/*
 * Registers an AutoMapper map that builds a WorkItemLog entity from its create model, matching
 * members by name.
 */
using AutoMapper;

using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkItemLog;

namespace Master.Models.Mappings
{
    public class WorkItemLogsMappingProfile : Profile
    {
        public WorkItemLogsMappingProfile()
        {
            CreateMap<WorkItemLogModelCreate, WorkItemLog>();
        }
    }
}
