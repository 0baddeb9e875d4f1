/*
 * Parameter record whose Value and AccessGroupId may both be null.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Services.Htmx;

public record HtmxRpaParameterDto(
    long Id,
    string Key,
    DataType Type,
    string? Value,
    long? AccessGroupId);
