/*
 * Serves the table page, CSV export and deletion for process history records, read through the
 * robotization database context. Index and ExportToCsv both start from the history set with
 * Process included. They narrow it by the history-id, status and process-id fast filters, then
 * pass it to base-class helpers for filtering, sorting and paging or CSV building. Index takes its
 * filter set from the request, a history id or a saved set, with each later source winning. Reads
 * and deletes are recorded through the audit service under the ProcessHistories section.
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
    public class ProcessHistoriesController : AbstractTableController
    {
        private readonly AuditService _auditService;
        private readonly IStringLocalizer<ProcessHistoriesController> _localizer;
        /// <summary>
        /// Used both as the audit section and as ControllerName, so saved filter sets are matched
        /// to this page by this exact string.
        /// </summary>
        private const string SECTION = "ProcessHistories";

        protected override string ControllerName { get { return SECTION; } }
        /// <summary>
        /// Navigation paths included by string in Index and ExportToCsv; Process must be loaded
        /// because the CSV and the Process filter read Process.Name.
        /// </summary>
        protected override string[] Fields => new string[] { "Process" };
        public ProcessHistoriesController(DbContextInstance dbContextInstanse, AuditService auditService, IStringLocalizer<ProcessHistoriesController> localizer)
        {
            _db = dbContextInstanse.GetRobotizationDbContext();
            _auditService = auditService;
            _localizer = localizer;
        }

        /// <summary>
        /// FullName is the property path each filter targets; the enum entries offer the member
        /// names of StartType and Status as their choices.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields
        {
            get
            {
                // The Process entry runs a database query every time this property is read,
                // collecting the distinct process names found in any history row to use as its
                // choices.
                List<FilterTypeDescription> filterFields = new()
                {
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["StartType"], FullName = $"StartType", TypeName = "Enum", EnumNames = Enum.GetNames(typeof(StartType))
                    },
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["Status"], FullName = $"Status", TypeName = "Enum", EnumNames = Enum.GetNames(typeof(Status))
                    },
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["StartTime"], FullName = "StartTime", TypeName = "datetime"
                    },
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["EndTime"], FullName = "EndTime", TypeName = "datetime"
                    },
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["Process"], FullName = $"Process.Name", TypeName = "String", EnumNames = _db.ProcessesHistorie.Include(p => p.Process).Select(s => s.Process.Name).Distinct().ToArray()
                    }
                };
                return filterFields;

            }
        }

        #region HttpGetMethoeds
        [PermissionAuthorize(PermissionEnum.ProcessHistoryRead)]
        public async Task<IActionResult> Index(int filterSetId = 0, int processHistoryId = 0)
        {
            // The read is audited before any filtering, so it is recorded even when the request
            // ends in NotFound below.
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION, null, null, null);

            IQueryable<ProcessHistory> processesHistoryList = _db.ProcessesHistorie.AsQueryable();
            foreach (string item in Fields)
            {
                processesHistoryList = processesHistoryList.Include(item);
            }
            RequestSettings requestSettings = HttpContext.GetRequestSettings();
            // Views read the request settings under this exact key.
            ViewData["RequestSetings"] = requestSettings;

            FilterSet filterSet = requestSettings.FilterSet;
            // With no filters in the request, the page opens on the default set whose only fast
            // item sets period-list to Day.
            if (filterSet == null) filterSet = SetDefaultFilters();

            // A history id replaces the request or default filters with fast filters pinned to
            // that history and its process; an id that matches no row returns 404 rather than an
            // empty table.
            if (processHistoryId != 0)
            {
                filterSet = await SetFilterByProcessHistoryId(processHistoryId, processesHistoryList);
                if (filterSet == null)
                    return NotFound();
            }

            // A saved filter set id wins over both the request and the history id. If no set has
            // that id, the default filters are used instead.
            if (filterSetId != 0)
            {
                filterSet = await _db.FilterSets
                    .Include(f => f.FilterSetItems)
                    .Include(f => f.FilterSetFastItems)
                    .FirstOrDefaultAsync(f => f.Id == filterSetId);
                if (filterSet == null) filterSet = SetDefaultFilters();

            }

            // Fast filters narrow the query here, before PrepareVM receives it together with the
            // request's sort column, sort type, page number, the chosen filter set and StartTime.
            processesHistoryList = await ApplyFastFilters(processesHistoryList, filterSet);


            // Only the current user's saved sets for this controller are put in ViewData.
            ViewData["filterSets"] = await _db.FilterSets
            .Where(f => f.User == User.Identity.Name && f.ControllerName == ControllerName)
            .ToListAsync();

            ViewData["filters"] = filterSet?.FilterSetItems;
            ViewData["fastFilters"] = filterSet?.FilterSetFastItems;

            IndexViewModel<ProcessHistory> indexViewModel = PrepareVM(
                processesHistoryList,
                requestSettings.SortColumnName,
                requestSettings.SortType,
                requestSettings.PageNumber,
                filterSet,
                "StartTime");

            return View(indexViewModel);
        }

        [PermissionAuthorize(PermissionEnum.ProcessHistoryRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(
            FilterSet filterSet,
            List<FilterSetItem> filterSetItems,
            List<FilterSetFastItem> filterSetFastItems,
            string sortColumnName = "StartTime",
            SortType sortType = SortType.Desc)
        {
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION, null, $"ProcessHistories - export to CSV", null);

            IQueryable<ProcessHistory> processesHistoryList = _db.ProcessesHistorie.AsQueryable();
            foreach (string item in Fields)
            {
                processesHistoryList = processesHistoryList.Include(item);
            }

            // The item lists are posted as separate parameters and attached to the bound filter
            // set here, before any filter reads them.
            filterSet.FilterSetItems = filterSetItems;
            filterSet.FilterSetFastItems = filterSetFastItems;

            // Same three fast filters, in the same order, as ApplyFastFilters uses for Index; a
            // change to one needs the same change in the other.
            processesHistoryList = await ApplyFastFilterById(processesHistoryList, filterSet.FilterSetFastItems, "fast-search-process-history-id", "Id");
            processesHistoryList = ApplyFastFilterByEnum(processesHistoryList, filterSet.FilterSetFastItems, "fast-search-status", "Status", Status.NotActive);
            processesHistoryList = await ApplyFastFilterById(processesHistoryList, filterSet.FilterSetFastItems, "fast-search-processes", "ProcessId");


            // ToList runs the query, so every matching row is loaded before the count is compared
            // with the export limit.
            List<ProcessHistory> items = FilterAndSortItems(processesHistoryList, sortColumnName, sortType, filterSet, "StartTime").ToList();

            int csvExportResultLimit = await GetCsvExportLimitAsync();
            // Example: with a limit of 1000, 1001 matching rows return 400 with the message
            // followed by the limit, while exactly 1000 rows are exported.
            if (items.Count > csvExportResultLimit)
            {
                return BadRequest($"{ValidationMessages.CsvExportLimitExceededMessage} {csvExportResultLimit}");
            }

            int clientTimeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;

            // Columns are StartType and Status as names, both times shifted by the client's offset
            // from the request settings, and the process name.
            string csvString = PrepairCsvString(
                 items,
                 p => p.StartType.ToString(),
                 p => p.Status.ToString(),
                 p => p.StartTime.ToClientTime(clientTimeZoneOffset).ToString(),
                 p => p.EndTime.ToClientTime(clientTimeZoneOffset).ToString(),
                 p => p.Process.Name);
            // The CSV text is encoded as UTF-8 and returned as a text/csv file.
            return File(Encoding.UTF8.GetBytes(csvString), "text/csv");
        }

        #endregion

        #region HttpPostMethoeds
        /// <summary>
        /// GET step of deletion: shows a confirmation view with Process loaded, or 404 when the id
        /// is missing or matches no row.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProcessHistoryDelete)]
        public async Task<IActionResult> Delete(int? id)
        {
            if (id == null)
            {
                return NotFound();
            }

            ProcessHistory processHistory = await _db.ProcessesHistorie
                .Include(p => p.Process)
                .FirstOrDefaultAsync(m => m.Id == id);

            if (processHistory == null)
            {
                return NotFound();
            }

            return View(processHistory);
        }

        [PermissionAuthorize(PermissionEnum.ProcessHistoryDelete)]
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(int id)
        {
            ProcessHistory processHistory = await _db.ProcessesHistorie.FindAsync(id);

            try
            {
                // The success record is audited only after SaveChangesAsync succeeds. A
                // DbUpdateException is audited with its message instead and sends the user back to
                // the confirmation page for the same id.
                _db.ProcessesHistorie.Remove(processHistory);
                await _db.SaveChangesAsync();

                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, SECTION, processHistory.Id.ToString(), "ProcessHistory was deleted successfully", null);

                return RedirectToAction(nameof(Index));

            }
            catch (DbUpdateException ex)
            {
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, SECTION, processHistory.Id.ToString(), ex.Message, null);
                return RedirectToAction("Delete", new { id });
            }

        }
        #endregion

        #region Additional methods
        private async Task<bool> ProcessHistoryExists(int id)
        {
            return await _db.ProcessesHistorie.AnyAsync(e => e.Id == id);
        }

        [HttpGet]
        public async Task<ActionResult> GetFastSearchIdNamePairs(string listName)
        {
            // A null result from the base helper means listName is not a known list, which yields
            // 400.
            var keyValuePairs = await GetFastSearchIdNamePairsAsync(listName);
            if (keyValuePairs != null)
                return Ok(keyValuePairs);
            else
                return BadRequest("The list doesn't exist");
        }
        /// <summary>
        /// Used when the request carries no filter set, and in Index when a saved set id is not
        /// found.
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

        private async Task<FilterSet> SetFilterByProcessHistoryId(int processHistoryId, IQueryable<ProcessHistory> processesHistoryList)
        {
            // The query passed in already includes Process, so it only needs narrowing to the one
            // id.
            processesHistoryList = processesHistoryList.Where(t => t.Id == processHistoryId);
            ProcessHistory processHistory = await processesHistoryList.FirstOrDefaultAsync();
            if (processHistory == null)
                return null;

            // Example: history 42 of process 7 yields fast items fast-search-process-history-id =
            // 42 and fast-search-processes = 7, which ApplyFastFilters then applies to Id and
            // ProcessId.
            FilterSet filterSet = new()
            {
                FilterSetFastItems = new List<FilterSetFastItem>()
                    {
                        new FilterSetFastItem { Name = "fast-search-process-history-id", Value = processHistory.Id.ToString()},
                        new FilterSetFastItem { Name = "fast-search-processes", Value = processHistory.ProcessId.ToString()},
                    }
            };
            return filterSet;
        }

        /// <summary>
        /// Applies the history-id, status and process-id fast filters in turn, each taking the
        /// previous result; the item names must match those built in SetFilterByProcessHistoryId.
        /// Status.NotActive is passed to the status filter as its extra argument.
        /// </summary>
        private async Task<IQueryable<ProcessHistory>> ApplyFastFilters(IQueryable<ProcessHistory> processesHistoryList, FilterSet filterSet)
        {
            processesHistoryList = await ApplyFastFilterById(processesHistoryList, filterSet.FilterSetFastItems, "fast-search-process-history-id", "Id");
            processesHistoryList = ApplyFastFilterByEnum(processesHistoryList, filterSet.FilterSetFastItems, "fast-search-status", "Status", Status.NotActive);
            processesHistoryList = await ApplyFastFilterById(processesHistoryList, filterSet.FilterSetFastItems, "fast-search-processes", "ProcessId");
            return processesHistoryList;
        }

        #endregion

    }


}
