/*
 * Positional record pairing a project version's id with its version string.
 */
namespace Master.Services.Htmx;

public record HtmxProjectVersionDto(long Id, string Version);
