/*
 * An MVC controller that lists, exports to CSV and deletes task history records, limited to the
 * histories a non-admin user's groups may see. Index and ExportToCsv build the same query in the
 * same order: load the related Task, apply the group filter, then apply the fast filters from a
 * filter set. They then hand the query to the inherited filter, sort and page helpers, sorting by
 * StartTime by default. The group filter runs before a lookup by record id, so a record outside
 * the user's groups is treated as missing. Fields, FilterFields and ControllerName are overrides
 * read by the base class.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Master.Data;
using Master.Filters;
using Master.Models;
using Master.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Master.Services.Extensions;
using Master.Services;
using Master.ViewModels;
using System.Text;
using Master.Resources;
using Master.Extensions;
using Master.UserAuth.Permissions;

namespace Master.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, and most also carry a PermissionAuthorize
    /// attribute; GetFastSearchIdNamePairs relies on this class attribute alone.
    /// </summary>
    [Authorize]
    public class TaskHistoriesController : AbstractTableController
    {
        private readonly AuditService _auditService;
        private readonly UsersService _usersService;

        private readonly IStringLocalizer<TaskHistoriesController> _localizer;

        /// <summary>
        /// Used as the controller name for saved filter sets and as the section name on every audit
        /// record written here.
        /// </summary>
        private const string SECTION = "TaskHistories";
        protected override string ControllerName => SECTION;

        /// <summary>
        /// Navigation property names passed to Include, so each history row comes with its Task,
        /// whose Name is used by the CSV export and the Task.Name filter.
        /// </summary>
        protected override string[] Fields => new[] { "Task" };
        /// <summary>
        /// A new list is built on each read, and the Task entry runs a database query for distinct
        /// task names across all TasksHistory rows each time.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields => new List<FilterTypeDescription>()
        {
            new FilterTypeDescription
            {
                DisplayName = _localizer["Task"],
                FullName = "Task.Name",
                TypeName = "String",
                EnumNames = _db.TasksHistory.Include(i => i.Task).Select(s => s.Task.Name).Distinct().ToArray()
            },
            new FilterTypeDescription
            {
                DisplayName = _localizer["StartType"],
                FullName = "StartType",
                TypeName = "Enum",
                EnumNames = Enum.GetNames(typeof(StartType))
            },
            new FilterTypeDescription
            {
                DisplayName = _localizer["Status"],
                FullName = "Status",
                TypeName = "Enum",
                EnumNames = Enum.GetNames(typeof(Status))
            },
            new FilterTypeDescription
            {
                DisplayName = _localizer["StartTime"],
                FullName = "StartTime",
                TypeName = "datetime",
            },
            new FilterTypeDescription
            {
                DisplayName = _localizer["EndTime"],
                FullName = "EndTime",
                TypeName = "datetime",
            },
            new FilterTypeDescription
            {
                DisplayName = _localizer["Comment"],
                FullName = "Comment",
                TypeName = "String",
            }
        };

        public TaskHistoriesController(DbContextInstance dbContextInstance, AuditService auditService, UsersService usersService, IStringLocalizer<TaskHistoriesController> localizer)
        {
            // _db is not declared here; it is filled from the injected DbContextInstance before
            // any action uses it.
            _db = dbContextInstance.GetRobotizationDbContext();
            _auditService = auditService;
            _usersService = usersService;
            _localizer = localizer;
        }

        // GET: TaskHistories
        [PermissionAuthorize(PermissionEnum.TaskHistoryRead)]
        public async Task<IActionResult> Index(int filterSetId = 0, int taskHistoryId = 0)
        {
            // The audit record is written before any query, so a read is logged even when the
            // action later returns NotFound.
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION);

            var taskHistories = _db.TasksHistory.AsQueryable();

            foreach (var field in Fields)
            {
                taskHistories = taskHistories.Include(field);
            }

            // Applied before the id lookup below, so a record whose task is outside the user's
            // groups yields 404.
            taskHistories = await ApplyUserGroupFilter(taskHistories);

            //request settings
            var requestSettings = HttpContext.GetRequestSettings();
            ViewData["RequestSetings"] = requestSettings;

            // With no filter set in the request, the default limits the list to the "Day" period.
            var filterSet = requestSettings.FilterSet ?? SetDefaultFilters();

            // A taskHistoryId replaces any filter set. filterSetId is checked afterwards, so when
            // both are given, the saved set wins.
            if (taskHistoryId != 0)
            {
                filterSet = await SetFilterByTaskHistoryId(taskHistoryId, taskHistories);
                if (filterSet == null)
                    return NotFound();
            }

            if (filterSetId != 0)
            {
                // If no saved set has this id, filterSet becomes null, which the null-conditional
                // accesses below allow for.
                filterSet = await _db.FilterSets.Include(f => f.FilterSetItems)
                                                .Include(f => f.FilterSetFastItems)
                                                .FirstOrDefaultAsync(f => f.Id == filterSetId);
            }

            taskHistories = await ApplyFastFilters(taskHistories, filterSet);

            // Only the current user's saved sets for this controller are offered in the view.
            ViewData["filterSets"] = await _db.FilterSets.Where(f => f.User == User.Identity.Name && f.ControllerName == this.ControllerName).ToListAsync();
            ViewData["filters"] = filterSet?.FilterSetItems;
            ViewData["fastFilters"] = filterSet?.FilterSetFastItems;

            var indexVM = PrepareVM(taskHistories, requestSettings.SortColumnName, requestSettings.SortType,
                                    requestSettings.PageNumber, filterSet, "StartTime");

            return View(indexVM);
        }

        [PermissionAuthorize(PermissionEnum.TaskHistoryRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(FilterSet filterSet, List<FilterSetItem> filterSetItems, List<FilterSetFastItem> filterSetFastItems, string sortColumnName = "StartTime", SortType sortType = SortType.Desc)
        {
            // The export gets its own audit entry, separate from the one written by Index.
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION, null, $"TaskHistories - export to CSV");

            var taskHistories = _db.TasksHistory.AsQueryable();

            foreach (var field in Fields)
            {
                taskHistories = taskHistories.Include(field);
            }

            var taskHistoriesQuery = await ApplyUserGroupFilter(taskHistories);

            taskHistories = taskHistoriesQuery;

            // The posted form binds the item lists separately from the set, so they are attached
            // here before the fast filters read them.
            filterSet.FilterSetItems = filterSetItems;
            filterSet.FilterSetFastItems = filterSetFastItems;

            taskHistories = await ApplyFastFilters(taskHistories, filterSet);

            // All matching rows are loaded before the limit check, so the limit is compared with
            // the full count. With a limit of 1000, 1001 rows are refused and exactly 1000 pass.
            var items = FilterAndSortItems(taskHistories, sortColumnName, sortType, filterSet, "StartTime").ToList();

            var limit = await GetCsvExportLimitAsync();

            if (items.Count > limit)
            {
                return BadRequest($"{ValidationMessages.CsvExportLimitExceededMessage} {limit}");
            }

            // Start and end times are shifted by the client offset taken from the request
            // settings.
            var clientTimeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;

            // Columns are task name, start type, status, start time, end time and comment, one
            // selector each.
            string csvString = PrepairCsvString(items, t => t.Task.Name, t => t.StartType.ToString(),
                                                        t => t.Status.ToString(), t => t.StartTime.ToClientTime(clientTimeZoneOffset).ToString(),
                                                        t => t.EndTime.ToClientTime(clientTimeZoneOffset).ToString(), t => t.Comment);

            return File(Encoding.UTF8.GetBytes(csvString), "text/csv");
        }

        [PermissionAuthorize(PermissionEnum.TaskHistoryDelete)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(int? id)
        {
            var taskHistory = await _db.TasksHistory.FindAsync(id);
            if (taskHistory == null)
                return NotFound();

            // The check uses the history record's own Groups, while the list filter checks the
            // groups of the related task.
            var isGroupAvaliable = await _usersService.CheckCurrectUserGroupAuthorization(taskHistory.Groups);

            if (!isGroupAvaliable)
                return Forbid();
            try
            {
                var deletedObjectName = $"Deleted_TaskHistory_{taskHistory.Id}";

                _db.TasksHistory.Remove(taskHistory);
                await _db.SaveChangesAsync();

                // The Id is read from the removed entity for the audit record after
                // SaveChangesAsync.
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, SECTION, taskHistory.Id.ToString(), "Task history was deleted successfully", deletedObjectName);

            }
            catch (DbUpdateException e)
            {
                // A failed save is audited with the exception message and rethrown, so the failure
                // still reaches the caller.
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, SECTION, taskHistory.Id.ToString(), e.Message);
                throw;
            }

            var headers = Request.Headers["Referer"].ToString();
            if (Uri.TryCreate(headers, UriKind.Absolute, out var refererUri)
                && string.Equals(refererUri.Authority, Request.Host.Value, StringComparison.OrdinalIgnoreCase)
                && Url.IsLocalUrl(refererUri.PathAndQuery))
            {
                return LocalRedirect(refererUri.PathAndQuery);
            }

            if (Url.IsLocalUrl(headers))
                return LocalRedirect(headers);

            return RedirectToAction(nameof(Index));
        }

        [HttpGet]
        public async Task<ActionResult> GetFastSearchIdNamePairs(string listName)
        {
            // A null result means the list name is not known to the inherited helper, which gives
            // a 400.
            var pairsList = await GetFastSearchIdNamePairsAsync(listName);
            if (pairsList != null)
            {
                return Ok(pairsList);
            }
            return BadRequest("The list doesn't exist");
        }

        /// <summary>
        /// Admins get the query unchanged. Other users are limited to histories whose TaskID
        /// belongs to a task that IsRecordAvailable accepts for their groups.
        /// </summary>
        private async Task<IQueryable<TaskHistory>> ApplyUserGroupFilter(IQueryable<TaskHistory> taskHistories)
        {
            //checking privileges
            if (!User.IsAdmin())
            {
                var userGroups = await _usersService.GetCurrentUserGroupsAsync();

                // All tasks are loaded because IsRecordAvailable runs in memory. Only the
                // resulting id array goes back into the database query as a Contains condition.
                var tasks = await _db.Tasks.ToArrayAsync();
                var availableTaskIds = tasks.Where(w => w.IsRecordAvailable(userGroups)).Select(s => s.Id).ToArray();

                taskHistories = taskHistories.Where(w => availableTaskIds.Contains(w.TaskID));
            }

            return taskHistories;
        }

        private FilterSet SetDefaultFilters()
        {
            // Holds one fast item, a "period-list" of "Day", and no regular filter items.
            return new FilterSet()
            {
                FilterSetFastItems = new List<FilterSetFastItem>()
                {
                    new FilterSetFastItem
                    {
                        Name = "period-list",
                        Value = "Day",
                    }
                }
            };
        }

        private async Task<FilterSet> SetFilterByTaskHistoryId(int taskHistoryId, IQueryable<TaskHistory> taskHistories)
        {
            // Narrows the query it is given, so the group filter applied by the caller still
            // holds.
            taskHistories = taskHistories.Where(t => t.Id == taskHistoryId);
            // If the id matches nothing or is outside the user's groups, taskHistory is null and
            // no filter set is returned.
            var taskHistory = await taskHistories.FirstOrDefaultAsync();
            if (taskHistory == null)
                return null;

            // The two fast items select this record by id and preselect its task in the task fast
            // search.
            var filterSet = new FilterSet()
            {
                FilterSetFastItems = new List<FilterSetFastItem>()
                {
                    new FilterSetFastItem
                    {
                        Name = "task-history-ids",
                        Value = taskHistory.Id.ToString()
                    },
                    new FilterSetFastItem
                    {
                        Name = "fast-search-tasks",
                        Value = taskHistory.TaskID.ToString()
                    }
                }
            };

            return filterSet;
        }

        private async Task<IQueryable<TaskHistory>> ApplyFastFilters(IQueryable<TaskHistory> taskHistories, FilterSet filterSet)
        {
            // Each call gets the fast item list, which may be null when the set is null. The
            // filters run in order: record ids on Id, task ids on TaskID, then the status fast
            // search on Status with Status.NotActive passed as given.
            taskHistories = await ApplyFastFilterById<TaskHistory>(taskHistories, filterSet?.FilterSetFastItems, "task-history-ids", "Id");
            taskHistories = await ApplyFastFilterById<TaskHistory>(taskHistories, filterSet?.FilterSetFastItems, "fast-search-tasks", "TaskID");
            taskHistories = ApplyFastFilterByEnum<TaskHistory, Status>(taskHistories, filterSet?.FilterSetFastItems, "fast-search-task-status", "Status", Status.NotActive);

            return taskHistories;
        }
    }
}
