/*
 * Serves the table page and CSV export for process log records, each loaded with its process
 * history and that history's process. Index builds a filter set from the request, falling back to
 * defaults, and lets a saved set id replace it. It then applies the process fast filter and hands
 * the query to the base-class PrepareVM for the view. ExportToCsv takes the filter set from the
 * posted form, applies the same fast filter and the base-class filtering and sorting, checks the
 * export limit and returns the rows as CSV. Both actions are audited as reads under the
 * ProcessLogs section.
 */
using Master.Data;
using Master.Extensions;
using Master.Filters;
using Master.Models;
using Master.Models.Enums;
using Master.Models.Identity;
using Master.Resources;
using Master.Services;
using Master.Services.Extensions;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Master.Controllers
{
    [Authorize]
    public class ProcessLogsController : AbstractTableController
    {
        private readonly AuditService _auditService;
        private readonly IStringLocalizer<ProcessLogsController> _localizer;
        /// <summary>
        /// Doubles as ControllerName, which scopes the saved filter sets listed on this page.
        /// </summary>
        private const string SECTION = "ProcessLogs";

        public ProcessLogsController(DbContextInstance dbContextInstanse, AuditService auditService, IStringLocalizer<ProcessLogsController> localizer)
        {
            _db = dbContextInstanse.GetRobotizationDbContext();
            _auditService = auditService;
            _localizer = localizer;
        }

        protected override string ControllerName {  get { return SECTION; } }
        protected override string[] Fields => new string[] { "ProcessHistory" };
        /// <summary>
        /// Several FullName values are paths through ProcessHistory, so the filters on process name
        /// and history id rely on that navigation being loaded.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields
        {
            get
            {
                List<FilterTypeDescription> filterFields = new()
                {
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["ProcessName"], FullName = $"ProcessHistory.Process.Name", TypeName = "String"
                    },
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["BlockId"], FullName = $"BlockId", TypeName = "String"
                    },
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["StartTime"], FullName = $"StartTime", TypeName = "datetime"
                    },
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["EndTime"], FullName = $"EndTime", TypeName = "datetime"
                    },
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["ProcessHistory"], FullName = $"ProcessHistory.Id", TypeName = "int32"
                    }
                };
                return filterFields;
            }
        }

        [PermissionAuthorize(PermissionEnum.ProcessLogRead)]
        public async Task<IActionResult> Index(int filterSetId = 0)
        {
            // Audited before any query runs, so every page request is recorded.
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION, null, null, null);

            // Both the history and its process are included because the fast filter, the filter
            // fields and the CSV columns all read ProcessHistory.Process.
            IQueryable<ProcessLog> processLogs = _db.ProcessesLog
                .Include(l => l.ProcessHistory).ThenInclude(h => h.Process).AsQueryable();

            // Runs a query at once, listing the distinct processes across all logs before any
            // filter is applied, so the view gets every process that has logs.
            ViewData["Processes"] = processLogs.Select(l => l.ProcessHistory.Process).Distinct().ToList();

            foreach (var item in Fields)
            {
                processLogs = processLogs.Include(item);
            }
            RequestSettings requestSettings = HttpContext.GetRequestSettings();
            ViewData["RequestSetings"] = requestSettings;

            FilterSet filterSet = requestSettings.FilterSet;
            // Without filters in the request, the default set with period-list set to Day is used.
            if (filterSet == null) filterSet = SetDefaultFilters();
            
            // A saved set id replaces the request filters. An unknown id keeps the request
            // filters.
            if (filterSetId != 0)
            {
                filterSet = await _db.FilterSets
                    .Include(f => f.FilterSetItems)
                    .Include(f => f.FilterSetFastItems)
                    .FirstOrDefaultAsync(f => f.Id == filterSetId) ?? filterSet;
            }

            ViewData["filterSets"] = await _db.FilterSets
            .Where(f => f.User == User.Identity.Name && f.ControllerName == ControllerName)
            .ToListAsync();

            // The filter items go into ViewData before the fast filter runs; the saved sets listed
            // above are only the current user's for this controller.
            ViewData["filters"] = filterSet?.FilterSetItems;
            ViewData["fastFilters"] = filterSet?.FilterSetFastItems;

            // Narrows logs to one process through the history's process id; unlike the history
            // page, this is the only fast filter used here.
            processLogs = await ApplyFastFilterById(processLogs, filterSet.FilterSetFastItems, "fast-search-processlogs-processes", "ProcessHistory.Process.Id");

            IndexViewModel<ProcessLog> indexViewModel = PrepareVM(
                processLogs,
                requestSettings.SortColumnName,
                requestSettings.SortType,
                requestSettings.PageNumber,
                filterSet,
                "StartTime");

            return View(indexViewModel);
        }

        [PermissionAuthorize(PermissionEnum.ProcessLogRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(
            FilterSet filterSet,
            List<FilterSetItem> filterSetItems,
            List<FilterSetFastItem> filterSetFastItems,
            string sortColumnName = "StartTime",
            SortType sortType = SortType.Desc)
        {
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION, null, $"ProcessLogs - export to CSV", null);

            IQueryable<ProcessLog> processLogs = _db.ProcessesLog
                .Include(l => l.ProcessHistory).ThenInclude(h => h.Process).AsQueryable();

            // The posted item lists are attached to the bound set before filtering, so the base
            // helper sees them.
            filterSet.FilterSetItems = filterSetItems;
            filterSet.FilterSetFastItems = filterSetFastItems;

            foreach (string item in Fields)
            {
                processLogs = processLogs.Include(item);
            }

            processLogs = await ApplyFastFilterById(processLogs, filterSet.FilterSetFastItems, "fast-search-processlogs-processes", "ProcessHistory.Process.Id");
            // ToListAsync loads every matching row before its count is checked against the export
            // limit; exceeding the limit returns 400 naming it.
            List<ProcessLog> items = await FilterAndSortItems(processLogs, sortColumnName, sortType, filterSet, "StartTime").ToListAsync();

            int csvExportResultLimit = await GetCsvExportLimitAsync();
            if (items.Count > csvExportResultLimit)
            {
                return BadRequest($"{ValidationMessages.CsvExportLimitExceededMessage} {csvExportResultLimit}");
            }

            int clientTimeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;

            // Times are written in the client's zone as short date plus time of day, and the last
            // column is the history id as text.
            string csvString = PrepairCsvString(
                 items,
                 p => p.ProcessHistory.Process.Name,
                 p => p.BlockId,
                 p => p.StartTime.ToClientTime(clientTimeZoneOffset).ToShortDateString() + " " + 
                     p.StartTime.ToClientTime(clientTimeZoneOffset).TimeOfDay.ToString(),
                 p => p.EndTime.ToClientTime(clientTimeZoneOffset).ToShortDateString() + " " +
                     p.EndTime.ToClientTime(clientTimeZoneOffset).TimeOfDay.ToString(),
                 p => p.ProcessHistory.Id.ToString());
            return File(Encoding.UTF8.GetBytes(csvString), "text/csv");
        }
        /// <summary>
        /// Used when the request carries no filter set; holds one fast item setting period-list to
        /// Day.
        /// </summary>
        private FilterSet SetDefaultFilters()
        {
            FilterSet filterSet = new();
            filterSet.FilterSetFastItems = new List<FilterSetFastItem>()
                    {
                        new FilterSetFastItem { Name = "period-list", Value = "Day" },
                    };
            return filterSet;
        }
    }

}
