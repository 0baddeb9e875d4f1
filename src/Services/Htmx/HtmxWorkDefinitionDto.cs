/*
 * Holds a work definition's id and name, plus a nullable access group id.
 */
namespace Master.Services.Htmx;

public record HtmxWorkDefinitionDto(long Id, string Name, long? AccessGroupId);
