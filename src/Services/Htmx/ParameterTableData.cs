/*
 * Pairs the available parameters with hydrated values keyed by long; record equality compares both
 * collections by reference.
 */
namespace Master.Services.Htmx;

public record ParameterTableData(
    List<HtmxRpaParameterDto> AvailableParameters,
    Dictionary<long, HtmxRpaParameterHydratedDto> HydratedValues
);
