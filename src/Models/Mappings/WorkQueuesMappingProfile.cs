/*
 * Defines AutoMapper maps that move work queues between view models, business models and the
 * entity. Create and edit forms map into the business models, and business models map back out to
 * the edit and delete forms.
 */
using AutoMapper;

using EVVIVIO.Master.Common.Models.Entities;

using Master.ViewModels.WorkQueues;

using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkQueues;

namespace Master.Models.Mappings
{
    using WorkQueue = EVVIVIO.Master.Common.Models.Entities.WorkQueue;

    public class WorkQueuesMappingProfile : Profile
    {
        public WorkQueuesMappingProfile()
        {
            CreateMap<WorkQueueViewModelCreate, WorkQueueModelNew>();

            CreateMap<WorkQueueViewModelEdit, WorkQueueModelEdit>();

            CreateMap<WorkQueueModel, WorkQueueViewModelEdit>();

            CreateMap<WorkQueueModel, WorkQueueViewModelDelete>();

            // Flattens the queue's robot-license links into a list of their license ids; the other
            // members match by name.
            CreateMap<WorkQueue, WorkQueueModel>()
            .ForMember(m => m.RobotLicensesIds, o => o.MapFrom(p => p.WorkQueueRobotLicenses.Select(s => s.RobotLicenseId).ToList()));

            CreateMap<WorkQueueModelNew, WorkQueue>();
        }
    }
}
