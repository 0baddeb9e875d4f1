/*
 * Configures AutoMapper conversions for data queues and their items across entities, view models
 * and business-logic models. A queue goes from entity to view model, then to a create model and
 * back to an entity. Items map to cancel, clone and display view models, and a clone view model
 * feeds a clone model that maps on into the V2 clone model.
 */
using AutoMapper;
using Master.ViewModels.DataQueueItems;
using Master.ViewModels.DataQueues;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Mappings
{
    public class DataQueueMappingProfile: Profile
    {
        public DataQueueMappingProfile()
        {
            CreateMap<DataQueue, DataQueueViewModel>();
            CreateMap<DataQueue, DataQueueViewModelDelete>();
            CreateMap<DataQueueViewModel, DataQueueModelCreate>();
            CreateMap<DataQueueModelCreate, DataQueue>();

            CreateMap<DataQueueItemViewModelClone, DataQueueItemModelClone>();
            CreateMap<DataQueueItem, DataQueueItemViewModelCancel>();
            CreateMap<DataQueueItem, DataQueueItemViewModelClone>();
            CreateMap<DataQueueItem, DataQueueItemViewModel>();
            CreateMap<DataQueueItemAttachmentFile, AttachmentFileViewModel>();
            // Id is copied into OriginalDataQueueItemId; null dates become DateTime.MinValue and a
            // null Comment or Reference becomes an empty string, so these V2 members get non-null
            // values.
            CreateMap<DataQueueItemModelClone, DataQueueItemModelCloneV2>()
                .ForMember(m => m.OriginalDataQueueItemId, s=> s.MapFrom(m => m.Id))
                .ForMember(m => m.PostponeDate, s=> s.MapFrom(m => m.PostponeDate ?? DateTime.MinValue))
                .ForMember(m => m.DeadlineDate, s=> s.MapFrom(m => m.DeadlineDate ?? DateTime.MinValue))
                .ForMember(m => m.Comment, s=> s.MapFrom(m => m.Comment ?? String.Empty))
                .ForMember(m => m.Reference, s=> s.MapFrom(m => m.Reference ?? String.Empty));
        }
    }
}
