using EVVIVIO.Master.Common.Enums.WarehouseStatic;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.ViewModels;

/// <summary>
/// The settings page: the current value of each single setting, the mail accounts to choose the
/// default from, and the warehouse settings that each stored entity can be kept in.
/// </summary>
public class SettingsViewModel
{
    public bool NotifyAboutRobotErrors { get; set; }

    public int DefaultDataQueueItemAwaitingTime { get; set; }

    public int CsvExportRecordsLimit { get; set; }

    public bool UseCsvExportRecordsLimit { get; set; }

    public int AdMinimumFilterLength { get; set; }

    public bool AdGroupsSynchronization { get; set; }

    public long? DefaultMailAccountId { get; set; }

    public List<IdNameItem> MailAccounts { get; set; } = [];

    public List<IdNameItem> WarehouseSettings { get; set; } = [];

    public WarehouseEntities[] WarehouseEntities { get; set; } = [];
}
