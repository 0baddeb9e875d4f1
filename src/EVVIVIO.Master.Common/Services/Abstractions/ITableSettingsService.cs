using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.Common.Services.Abstractions;

/// <summary>
/// Table settings of the current user, by list name.
/// </summary>
public interface ITableSettingsService
{
    Task<TableSettings?> ListTableSettingsAsync(string listName);

    Task UpdateTableSettingsAsync(TableSettings settings);

    Task UpdateTimerStatusAsync(string listName, bool autoRefreshEnabled, IMasterUser user);

    Task ResetSuccessPeriodAsync();
}
