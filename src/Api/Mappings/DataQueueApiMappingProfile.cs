/*
 * Registers an AutoMapper map from the data queue clone request to the V2 clone model, with
 * members matched by name.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.Contracts.Requests.V2.DataQueueItems;

namespace Master.Api.Mappings;

public sealed class DataQueueApiMappingProfile : Profile
{
    public DataQueueApiMappingProfile()
    {
        CreateMap<DataQueueItemCloneRequest, DataQueueItemModelCloneV2>();
    }
}
