/*
 * Describes one task parameter by name, description, type text, data type, an optional value and
 * optional linked data, given both as an id and as a model. Browsable(false) hides Id and DataId
 * from property listings.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Entities;
using Master.ViewModels.Data;

namespace Master.ViewModels.Tasks;

public record TaskParamViewModel
{
    [Browsable(false)]
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? Type { get; set; }
    public DataType DataType { get; set; }
    [Browsable(false)]
    public int? DataId { get; set; } = null;
    public string? ParameterValue { get; set; } = null;
    public DataViewModel2? Data { get; set; } = null;
}
