/*
 * Carries one data value by id, with optional description and optional type.
 */
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ApiModels;

public class DataSetValueByIdApiModel
{
    public long DataId { get; set; }

    public string Value { get; set; } = null!;

    public string? Description { get; set; }

    public DataType? Type { get; set; }
}
