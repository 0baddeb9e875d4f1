/*
 * Work queue record with its enum type and an optional access group.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Services.Htmx;

public record HtmxWorkQueueDto(
    long Id,
    string Name,
    WorkQueueType Type,
    long? AccessGroupId);
