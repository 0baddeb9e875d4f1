using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A user's saved settings of one list table: column settings, success period and auto refresh.
/// </summary>
public class TableSettingsViewModel
{
    public long Id { get; set; }

    public string ListName { get; set; }

    public IEnumerable<TableColumnSettingViewModel> ColumnSettings { get; set; }

    public PeriodExt? SuccessPeriod { get; set; }

    public bool AutoRefreshEnabled { get; set; }

    public int AutoRefreshInterval { get; set; }

    public TableExtendedSettings ExtendedSettings { get; set; }
}
