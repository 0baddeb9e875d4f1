/*
 * Parameter record carrying a description, with Value declared non-nullable.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Services.Htmx;

public record HtmxRpaParameterHydratedDto(
    long Id,
    string Key,
    string Description,
    DataType Type,
    string Value);
