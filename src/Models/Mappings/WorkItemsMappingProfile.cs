/*
 * Registers an AutoMapper map that builds a WorkItem entity from its create model, matching
 * members by name.
 */
using AutoMapper;

using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkItem;

namespace Master.Models.Mappings
{
    public class WorkItemsMappingProfile : Profile
    {
        public WorkItemsMappingProfile()
        {
            CreateMap<WorkItemModelCreate, WorkItem>();
        }
    }
}
