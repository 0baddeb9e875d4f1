using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

/// <summary>
/// A user's settings of one list table.
/// </summary>
public class TableSettings : IEntity
{
    public long Id { get; set; }
    public string? UserId { get; set; }

    /// <summary>
    /// The name of the list.
    /// </summary>
    public string ControllerName { get; set; } = null!;
    public DateTime CreationTime { get; set; }
    public List<TableColumnSetting> ColumnSettings { get; set; } = new();
    public PeriodExt? SuccessPeriod { get; set; }
    public bool AutoRefreshEnabled { get; set; }
    public int AutoRefreshInterval { get; set; }

    /// <summary>
    /// The extended settings as JSON.
    /// </summary>
    public string? ExtendedSettings { get; set; }
}
