namespace EVVIVIO.Master.Common.SerializationTypes;

/// <summary>
/// Body of the V1 API's POST GetQueueItemsByFilters.
/// </summary>
public class GetQueueItemsByFiltersApiInputData : QueueItemFilterApiInputData;
