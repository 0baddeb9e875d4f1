/*
 * Holds a workflow schema's id and name, plus a nullable access group id.
 */
namespace Master.Services.Htmx;

public record HtmxWorkflowSchemaDto(long Id, string Name, long? AccessGroupId);
