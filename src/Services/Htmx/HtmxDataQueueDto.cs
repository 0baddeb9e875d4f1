/*
 * Record pairing a data queue's id and name with a nullable access group id.
 */
namespace Master.Services.Htmx;

public record HtmxDataQueueDto(long Id, string Name, long? AccessGroupId);
