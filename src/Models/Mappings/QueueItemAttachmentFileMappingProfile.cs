/*
 * Maps queue item attachment file entities to a light model and to the API response item, relying
 * only on matching property names.
 */
using AutoMapper;
using Master.ApiModels.QueuesApi;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Queues;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.RPA.Contracts.SignalR.Model;

namespace Master.Models.Mappings;

public sealed class QueueItemAttachmentFileMappingProfile : Profile
{
    public QueueItemAttachmentFileMappingProfile()
    {
        CreateMap<DataQueueItemAttachmentFile, QueueItemAttachmentFileLightModel>();
        CreateMap<DataQueueItemAttachmentFile, GetAttachmentFileResponseItem>();
    }
}
