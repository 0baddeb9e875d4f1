/*
 * Builds the HTML markup for the quick filter dropdowns on list pages. Each public Get…Select
 * method builds (text, value, isSelected) tuples, either from an enum's members or from a query on
 * the database context, and marks the tuple whose value equals the stored filter item's Value. It
 * then hands the tuples to GetSelect, which writes a select element whose change handler calls the
 * client-side FilterPanel.UpdateListCookies with the controller name, sort column and sort order.
 * GetLoadableSelect writes an empty select that loads its options when clicked instead. Controller
 * name, column, sort order, filter name and option text and value all pass through JsArg or Html
 * before they are written into the markup.
 */
using Master.Data;
using Master.Models;
using Master.Models.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System.Text;
using System.Text.Encodings.Web;

namespace Master.HtmlHelpers
{
    /// <summary>
    /// The async methods all use the single context held here, so each query must be awaited before
    /// the next starts, because an EF Core context does not run parallel operations.
    /// </summary>
    public class FastFilters
    {
        /// <summary>
        /// Obtained once in the constructor and read by the async methods: Agents, Tasks, Groups,
        /// Processes and RobotLicenses.
        /// </summary>
        private readonly RobotizationDbContextBase _db;
        /// <summary>
        /// Read only by GetPeriodSelect; every other enum list shows raw member names.
        /// </summary>
        private readonly IStringLocalizer<SharedResource> _localizer;

        public FastFilters(
            DbContextInstance dbContextInstance,
            IStringLocalizer<SharedResource> localizer
        )
        {
            _db = dbContextInstance.GetRobotizationDbContext();
            _localizer = localizer;
        }

        /// <summary>
        /// Period is the only list without a blank option, so it always shows a period. If
        /// periodList is null, the member named AllTime is preselected, if the enum has one.
        /// Otherwise the member whose name equals periodList.Value is preselected.
        /// </summary>
        public string GetPeriodSelect(string controllerName, FilterSetFastItem periodList, string currentColumn, string sortOrder)
        {
            // Options appear in the order Enum.GetValues returns, which is sorted by underlying
            // value. Each label is looked up under the key Fast_Filter_Period_ plus the member
            // name, so a member AllTime reads Fast_Filter_Period_AllTime.
            var items = Enum.GetValues(typeof(Period))
                .Cast<Period>()
                .Select(s => (
                    text: _localizer[$"Fast_Filter_Period_{s.ToString()}"].Value,
                    value: s.ToString(),
                    isSelected: periodList == null ? s.ToString() == "AllTime" : s.ToString() == periodList.Value))
                .ToList();

            // Passing false for HasDefaultOption leaves out the empty leading option.
            return GetSelect(controllerName, periodList?.Id, "period-list", items, false, currentColumn, sortOrder);
        }

        /// <summary>
        /// Text and value are both the member name. With a null filter item nothing is marked, so
        /// the browser shows the blank default option, which comes first.
        /// </summary>
        public string GetAuditLoggableActionSelect(string controllerName, FilterSetFastItem fastSearchAuditLoggableAction, string currentColumn, string sortOrder)
        {
            var items = Enum.GetValues(typeof(LoggableAction))
                .Cast<LoggableAction>()
                .Select(s => (text: s.ToString(), value: s.ToString(), isSelected: s.ToString() == fastSearchAuditLoggableAction?.Value))
                .ToList();

            return GetSelect(controllerName, fastSearchAuditLoggableAction?.Id, "audit-loggable-action", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// Uses the same Status enum as GetTaskStatusSelect; only the select name differs.
        /// </summary>
        public string GetStatusSelect(string controllerName, FilterSetFastItem fastSearchStatus, string currentColumn, string sortOrder)
        {
            var items = Enum.GetValues(typeof(Status))
                .Cast<Status>()
                .Select(s => (text: s.ToString(), value: s.ToString(), isSelected: s.ToString() == fastSearchStatus?.Value))
                .ToList();

            return GetSelect(controllerName, fastSearchStatus?.Id, "fast-search-status", items, true, currentColumn, sortOrder);
        }

        public string GetQueueItemStatusSelect(string controllerName, FilterSetFastItem fastSearchQueueItemStatus, string currentColumn, string sortOrder)
        {
            var items = Enum.GetValues(typeof(QueueItemStatus))
                .Cast<QueueItemStatus>()
                .Select(s => (text: s.ToString(), value: s.ToString(), isSelected: s.ToString() == fastSearchQueueItemStatus?.Value))
                .ToList();

            return GetSelect(controllerName, fastSearchQueueItemStatus?.Id, "fast-search-queue-item-status", items, true, currentColumn, sortOrder);
        }

        public string GetQueueItemErrorTypeSelect(string controllerName, FilterSetFastItem fastSearchQueueItemErrorType, string currentColumn, string sortOrder)
        {
            var items = Enum.GetValues(typeof(QueueItemErrorType))
                .Cast<QueueItemErrorType>()
                .Select(s => (text: s.ToString(), value: s.ToString(), isSelected: s.ToString() == fastSearchQueueItemErrorType?.Value))
                .ToList();

            return GetSelect(controllerName, fastSearchQueueItemErrorType?.Id, "fast-search-queue-item-error-type", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// Same options as GetStatusSelect under the name fast-search-task-status, so the client
        /// can keep the two filters apart.
        /// </summary>
        public string GetTaskStatusSelect(string controllerName, FilterSetFastItem fastSearchTaskStatus, string currentColumn, string sortOrder)
        {
            var items = Enum.GetValues(typeof(Status))
                .Cast<Status>()
                .Select(s => (text: s.ToString(), value: s.ToString(), isSelected: s.ToString() == fastSearchTaskStatus?.Value))
                .ToList();

            return GetSelect(controllerName, fastSearchTaskStatus?.Id, "fast-search-task-status", items, true, currentColumn, sortOrder);
        }

        public string GetScheduleModesSelect(string controllerName, FilterSetFastItem fastSearchScheduleMode, string currentColumn, string sortOrder)
        {
            var items = Enum.GetValues(typeof(ScheduleMode))
                .Cast<ScheduleMode>()
                .Select(s => (text: s.ToString(), value: s.ToString(), isSelected: s.ToString() == fastSearchScheduleMode?.Value))
                .ToList();

            return GetSelect(controllerName, fastSearchScheduleMode?.Id, "fast-search-schedule-mode", items, true, currentColumn, sortOrder);
        }

        public string GetLogLevelSelect(string controllerName, FilterSetFastItem fastSearchLogLevel, string currentColumn, string sortOrder)
        {
            // The LogLevel enum is named with its namespace so that the Master.Models type is the
            // one listed.
            var items = Enum.GetValues(typeof(Master.Models.LogLevel))
                .Cast<Master.Models.LogLevel>()
                .Select(s => (text: s.ToString(), value: s.ToString(), isSelected: s.ToString() == fastSearchLogLevel?.Value))
                .ToList();

            return GetSelect(controllerName, fastSearchLogLevel?.Id, "fast-search-log-level", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// Loads every agent as an id-name pair, in the order the database returns them. The id
        /// becomes the option value as a string, so an agent with Id 7 is preselected when the
        /// filter item's Value is "7".
        /// </summary>
        public async Task<string> GetAgentsSelect(string controllerName, FilterSetFastItem agentId, string currentColumn, string sortOrder)
        {
            // The whole table is read with no paging or filter, so the option count grows with the
            // number of rows.
            var pairs = await _db
                .Agents
                .Select(s => new KeyValuePair<string, string>(s.Id.ToString(), s.Name))
                .ToListAsync();

            var items = pairs
                .Select(s => (text: s.Value, value: s.Key, isSelected: agentId?.Value == s.Key))
                .ToList();

            return GetSelect(controllerName, agentId?.Id, "agent-id", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// Runs the same query as GetTasksSelect; only the select name differs.
        /// </summary>
        public async Task<string> GetQueueItemTasksSelect(string controllerName, FilterSetFastItem fastSearchQueueItemTask, string currentColumn, string sortOrder)
        {
            var pairs = await _db
                .Tasks
                .Select(s => new KeyValuePair<string, string>(s.Id.ToString(), s.Name))
                .ToListAsync();

            var items = pairs
                .Select(s => (text: s.Value, value: s.Key, isSelected: fastSearchQueueItemTask?.Value == s.Key))
                .ToList();

            return GetSelect(controllerName, fastSearchQueueItemTask?.Id, "fast-search-queue-item-task", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// Same pattern as the agent list, over Groups.
        /// </summary>
        public async Task<string> GetGroupsSelect(string controllerName, FilterSetFastItem fastSearchGroups, string currentColumn, string sortOrder)
        {
            var pairs = await _db
                .Groups
                .Select(s => new KeyValuePair<string, string>(s.Id.ToString(), s.Name))
                .ToListAsync();

            var items = pairs
                .Select(s => (text: s.Value, value: s.Key, isSelected: fastSearchGroups?.Value == s.Key))
                .ToList();

            return GetSelect(controllerName, fastSearchGroups?.Id, "fast-search-groups", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// Same query as GetQueueItemTasksSelect, written under the name fast-search-tasks.
        /// </summary>
        public async Task<string> GetTasksSelect(string controllerName, FilterSetFastItem fastSearchTask, string currentColumn, string sortOrder)
        {
            var pairs = await _db
                .Tasks
                .Select(s => new KeyValuePair<string, string>(s.Id.ToString(), s.Name))
                .ToListAsync();

            var items = pairs
                .Select(s => (text: s.Value, value: s.Key, isSelected: fastSearchTask?.Value == s.Key))
                .ToList();

            return GetSelect(controllerName, fastSearchTask?.Id, "fast-search-tasks", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// Same pattern as the agent list, over Processes.
        /// </summary>
        public async Task<string> GetProcessesSelect(string controllerName, FilterSetFastItem fastSearchProcesses, string currentColumn, string sortOrder)
        {
            var pairs = await _db
                .Processes
                .Select(s => new KeyValuePair<string, string>(s.Id.ToString(), s.Name))
                .ToListAsync();

            var items = pairs
                .Select(s => (text: s.Value, value: s.Key, isSelected: fastSearchProcesses?.Value == s.Key))
                .ToList();

            return GetSelect(controllerName, fastSearchProcesses?.Id, "fast-search-processes", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// Same query as GetAgentsSelect, but under the name fast-search-log-agent.
        /// </summary>
        public async Task<string> GetLogAgentsSelect(string controllerName, FilterSetFastItem fastSearchLogAgent, string currentColumn, string sortOrder)
        {
            var pairs = await _db
                .Agents
                .Select(s => new KeyValuePair<string, string>(s.Id.ToString(), s.Name))
                .ToListAsync();

            var items = pairs
                .Select(s => (text: s.Value, value: s.Key, isSelected: fastSearchLogAgent?.Value == s.Key))
                .ToList();

            return GetSelect(controllerName, fastSearchLogAgent?.Id, "fast-search-log-agent", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// Unlike the other lookups, the option value here is LicenseUID rather than Id, so the
        /// stored filter Value must hold a license UID.
        /// </summary>
        public async Task<string> GetLicenseUidSelect(string controllerName, FilterSetFastItem fastSearchLicenseUid, string currentColumn, string sortOrder)
        {
            var pairs = await _db
                .RobotLicenses
                .Select(s => new KeyValuePair<string, string>(s.LicenseUID, s.Name))
                .ToListAsync();

            var items = pairs
                .Select(s => (text: s.Value, value: s.Key, isSelected: fastSearchLicenseUid?.Value == s.Key))
                .ToList();

            return GetSelect(controllerName, fastSearchLicenseUid?.Id, "fast-search-license-uid", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// The caller supplies the statuses and their display text. The value is the enum member
        /// name, and nothing is preselected when the filter item is null.
        /// </summary>
        public string GetUserStatusSelect(List<KeyValuePair<UserStatus, string>> userStatuses, string controllerName, FilterSetFastItem fastSearchUserStatus, string currentColumn, string sortOrder)
        {
            var items = userStatuses
                .Select(s => (text: s.Value, value: s.Key.ToString(), isSelected: fastSearchUserStatus != null ? fastSearchUserStatus.Value == s.Key.ToString() : false))
                .ToList();

            return GetSelect(controllerName, fastSearchUserStatus?.Id, "fast-search-user-status", items, true, currentColumn, sortOrder);
        }

        /// <summary>
        /// Writes a select with no options. It has the same change handler as GetSelect, plus an
        /// onclick that asks FilterPanel.getFastSearchIdNamePairs for this controller's and
        /// filter's pairs. The returned false keeps the click's default action from running.
        /// </summary>
        public string GetLoadableSelect(string controllerName, int? id, string fastFilterName, string currentColumn, string sortOrder)
        {
            var sb = new StringBuilder();
            // The handler text matches GetSelect's, so both kinds of dropdown update the list
            // cookies with the same arguments. The first argument is the text of the element
            // filterSetLabel, or null when the page has none.
            sb.AppendLine("<select onchange=\"FilterPanel.UpdateListCookies(");
            sb.AppendLine("document.getElementById('filterSetLabel') != null ? document.getElementById('filterSetLabel').innerText : null,");
            sb.AppendLine($"'{JsArg(controllerName)}',");
            sb.AppendLine("'filterConditions',");
            sb.AppendLine("'fastFilterConditions',");
            sb.AppendLine("false,");
            sb.AppendLine($"'{JsArg(currentColumn)}',");
            sb.AppendLine($"'{JsArg(sortOrder)}',");
            sb.AppendLine("'1');");
            sb.AppendLine("return false;\"");
            sb.AppendLine("class=\"fast-search-input fast-search-input-others\"");
            // A null id leaves the id attribute empty. The filter name goes through Html here,
            // while the onclick below puts it through JsArg because there it sits inside a
            // JavaScript string literal.
            sb.AppendLine($"id=\"{id?.ToString() ?? ""}\" name=\"{Html(fastFilterName)}\"");
            sb.AppendLine($"onclick=\"FilterPanel.getFastSearchIdNamePairs('{JsArg(controllerName)}', '{JsArg(fastFilterName)}'); return false;\">");
            sb.AppendLine("</select>");

            return sb.ToString();
        }

        /// <summary>
        /// Encodes for a single-quoted JavaScript string inside a double-quoted attribute.
        /// JavaScriptEncoder.Default escapes quotes, backslashes and HTML-sensitive characters.
        /// Null becomes an empty string.
        /// </summary>
        private static string JsArg(string value) => JavaScriptEncoder.Default.Encode(value ?? "");

        /// <summary>
        /// Encodes attribute values and option text for HTML; null becomes an empty string.
        /// </summary>
        private static string Html(string value) => HtmlEncoder.Default.Encode(value ?? "");

        /// <summary>
        /// Shared writer for every populated dropdown. It writes the select tag and its change
        /// handler, then an optional empty option, then one option per tuple in the given order.
        /// </summary>
        private string GetSelect(string controllerName, int? id, string fastFilterName, List<(string text, string value, bool isSelected)> items, bool HasDefaultOption, string currentColumn, string sortOrder)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<select onchange=\"FilterPanel.UpdateListCookies(");
            sb.AppendLine("document.getElementById('filterSetLabel') != null ? document.getElementById('filterSetLabel').innerText : null,");
            sb.AppendLine($"'{JsArg(controllerName)}',");
            sb.AppendLine("'filterConditions',");
            sb.AppendLine("'fastFilterConditions',");
            sb.AppendLine("false,");
            sb.AppendLine($"'{JsArg(currentColumn)}',");
            sb.AppendLine($"'{JsArg(sortOrder)}',");
            sb.AppendLine("'1');");
            sb.AppendLine("return false;\"");
            sb.AppendLine("class=\"fast-search-input fast-search-input-others\"");
            // With no id the expression yields null and then "", giving id="". An id of 12 gives
            // id="12".
            sb.AppendLine($"id=\"{(id.HasValue ? id.ToString() : null) ?? ""}\" name=\"{Html(fastFilterName)}\">");

            // The empty option has no value attribute, so choosing it submits its empty text as
            // the value and clears the filter.
            if (HasDefaultOption)
            {
                sb.AppendLine("<option></option>");
            }

            foreach (var item in items)
            {
                // The bare selected attribute is added only to marked tuples; unmarked ones get an
                // empty string, leaving just an extra space in the tag.
                var selected = item.isSelected ? "selected" : "";
                sb.AppendLine($"<option value=\"{Html(item.value)}\" {selected}>{Html(item.text)}</option>");
            }

            // Each line ends with a newline from AppendLine, which HTML treats as whitespace
            // between tags.
            sb.AppendLine("</select>");

            return sb.ToString();
        }
    }
}
