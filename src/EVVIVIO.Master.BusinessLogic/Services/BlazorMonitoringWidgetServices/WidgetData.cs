/*
 * Holds the helpers the widget services share: access-group filtering of work items, the start of
 * a period, status colours, localized labels with a fallback, and conversion of counts into chart
 * items and of id-name pairs into selector lists.
 */
using System.Drawing;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;

/// <summary>
/// What the monitoring widgets share: the work items the user may see, colours and labels.
/// </summary>
internal static class WidgetData
{
    /// <summary>
    /// The access groups the user is restricted to; null for an administrator.
    /// </summary>
    public static async Task<List<long>?> GroupsAsync(this IMasterUser user) => user.IsAdmin ? null : await user.GetAccessGroupIdsAsync();

    /// <summary>
    /// With no groups every work item passes. Otherwise an item passes when its work definition has
    /// no access group or one of the user's groups, so an empty list still shows items of ungrouped
    /// definitions.
    /// </summary>
    public static IQueryable<WorkItem> Visible(this IQueryable<WorkItem> query, List<long>? groupIds) =>
        groupIds == null
            ? query
            : query.Where(w => w.WorkDefinition.AccessGroupId == null || groupIds.Contains(w.WorkDefinition.AccessGroupId.Value));

    /// <summary>
    /// Gives the start of the period in UTC: a 24-hour period taken at 12:00 starts at 12:00 the
    /// day before.
    /// </summary>
    public static DateTime Since(this DatePeriod period) => DateTime.UtcNow.AddHours(-period.Hours);

    public static Color ColorOf(WorkStatus status) => status switch
    {
        WorkStatus.Ok => MonitoringSectorColor.Green,
        WorkStatus.InDeploy or WorkStatus.InWork => MonitoringSectorColor.Violet,
        WorkStatus.Failed or WorkStatus.ScriptError or WorkStatus.ExecutionTimeout or WorkStatus.ErrorLicenseNotVacant => MonitoringSectorColor.Orchid,
        _ => MonitoringSectorColor.Gray,
    };

    /// <summary>
    /// Without a localizer, or when its value is null, the key itself becomes the label.
    /// </summary>
    public static string Label(this IStringLocalizer? localizer, string key) => localizer?[key].Value ?? key;

    /// <summary>
    /// One item per work status of <paramref name="statuses"/>, with the counts found.
    /// </summary>
    public static List<MonitoringDataItem> ByStatus(this IStringLocalizer? localizer, Dictionary<WorkStatus, int> counts,
        IEnumerable<WorkStatus> statuses, string? link) =>
        statuses.Select(s => new MonitoringDataItem
        {
            Label = localizer.Label(s.ToString()),
            Value = counts.GetValueOrDefault(s),
            Color = ColorOf(s),
            Link = link!,
        }).ToList();

    /// <summary>
    /// Ids are converted to int for the combo box items.
    /// </summary>
    public static ParameterList ToParameters(this IEnumerable<(long Id, string Name)> items) =>
        new() { Items = items.Select(i => new ComboBoxItem { Id = (int)i.Id, Name = i.Name }).ToList() };

    /// <summary>
    /// Also sets the item order of the finished-tasks widget.
    /// </summary>
    public static readonly WorkStatus[] FinishedStatuses =
        [WorkStatus.Ok, WorkStatus.Failed, WorkStatus.ScriptError, WorkStatus.Aborted, WorkStatus.ExecutionTimeout, WorkStatus.ErrorLicenseNotVacant];
}
