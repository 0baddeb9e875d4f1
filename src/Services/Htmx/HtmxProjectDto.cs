/*
 * Positional record of a project's id, name and optional access group.
 */
namespace Master.Services.Htmx;

public record HtmxProjectDto(
    long Id,
    string Name,
    long? AccessGroupId);
