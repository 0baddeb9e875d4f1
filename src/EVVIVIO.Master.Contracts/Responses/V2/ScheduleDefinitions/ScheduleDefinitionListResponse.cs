namespace EVVIVIO.Master.Contracts.Responses.V2.ScheduleDefinitions;

/// <summary>
/// The schedule definitions of a list request.
/// </summary>
public record ScheduleDefinitionListResponse(List<ScheduleDefinitionListResponseItem> Items);
