/*
 * Lists, filters, sorts and pages log entries, exports them to CSV and serves id/name pairs for
 * fast-search lists. Index and ExportToCsv follow the same path. They write an audit record,
 * project Logs rows into LogsViewModel with task, project and agent names, and keep only rows of
 * tasks the user's groups may see unless the user is an admin. They then apply fast filters and
 * pass the query to base-class helpers for field filters, sorting and paging. Filter field
 * descriptions come through a shared memory cache under one key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Master.Data;
using Master.Filters;
using Master.Models;
using Master.Models.Enums;
using Master.Resources;
using Master.Services;
using Master.Services.Extensions;
using Master.UserAuth;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.Extensions.Localization;
using static Master.Extensions.DateTimeExtensions;

namespace Master.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user. Index and ExportToCsv also demand the TaskLogRead
    /// permission, while GetFastSearchIdNamePairs has no permission attribute of its own.
    /// </summary>
    [Authorize]
    public class LogsController : AbstractTableController
    {
        private readonly LogsService _logsService;
        private readonly AuditService _auditService;
        private readonly UsersService _usersService;
        private readonly IStringLocalizer<LogsController> _localizer;
        private readonly MemoryCacheService<List<FilterTypeDescription>> _memoryCacheService;

        /// <summary>
        /// Serves as the controller name, the audit section name and the key for matching saved
        /// filter sets in Index.
        /// </summary>
        private const string SECTION = "Logs";

        protected override string ControllerName => SECTION;
        protected override string[] Fields => new string[] { "Agent", "Project", "Task", "TaskHistory" };

        public LogsController(DbContextInstance dbContextInstance,
            LogsService logsService,
            AuditService auditService,
            UsersService usersService,
            IStringLocalizer<LogsController> localizer,
            MemoryCacheService<List<FilterTypeDescription>> memoryCacheService)
        {
            // _db is declared in the base class and must be set here before any action or helper
            // queries it.
            _db = dbContextInstance.GetRobotizationDbContext();
            _logsService = logsService;
            _auditService = auditService;
            _usersService = usersService;
            _localizer = localizer;
            _memoryCacheService = memoryCacheService;
        }

#pragma warning disable CA1416
        /// <summary>
        /// Blocks on the async lookup with .Result, so a synchronous caller waits for the cache
        /// and, on a miss, for the three name queries.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields => GetFilterFields().Result;

        protected async Task<List<FilterTypeDescription>> GetFilterFields()
        {
            // On a cache miss the factory builds seven descriptions. Task, Project and Agent carry
            // every current name from the database as their EnumNames. Their FullName values
            // (TaskName, ProjectName, AgentName) are LogsViewModel properties, not Logs columns,
            // so these filters act on the projected query.
            var result = await _memoryCacheService.GetCacheOrAddNewAsync("logs_fields", async () =>
            {
                var result = new List<FilterTypeDescription>()
                {
                    new FilterTypeDescription() { DisplayName = _localizer["Level"], FullName = nameof(Logs.Level), TypeName = "Enum", EnumNames = Enum.GetNames(typeof(LogLevel)) },
                    new FilterTypeDescription() { DisplayName = _localizer["Time"], FullName = nameof(Logs.Time), TypeName = "datetime" },
                    new FilterTypeDescription() { DisplayName = _localizer["Message"], FullName = nameof(Logs.Message), TypeName = "String" },
                    new FilterTypeDescription() { DisplayName = _localizer["Task"], FullName = "TaskName", TypeName = "String", EnumNames = await _db.Tasks.Select(s => s.Name).ToArrayAsync() },
                    new FilterTypeDescription() { DisplayName = _localizer["Project"], FullName = "ProjectName", TypeName = "String", EnumNames = await _db.Projects.Select(s => s.Name).ToArrayAsync() },
                    new FilterTypeDescription() { DisplayName = _localizer["Agent"], FullName = "AgentName", TypeName = "String", EnumNames = await _db.Agents.Select(s => s.Name).ToArrayAsync() },
                    new FilterTypeDescription() { DisplayName = _localizer["TaskHistory"], FullName = nameof(Logs.TaskHistoryID), TypeName = "Int32" }
                };
                return result;
            });
            return result;
        }

        [PermissionAuthorize(PermissionEnum.TaskLogRead)]
        public async Task<IActionResult> Index(int filterSetId = 0, int taskHistoryId = 0)
        {
            // The audit record is written before any query runs, so a read is logged even if a
            // later step throws.
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION);

            // Only a query is built here. The navigation names and deleted flags become joins when
            // the query finally runs.
            var logsViewModel = _db.Logs.Select(s => new LogsViewModel
            {
                Id = s.Id,
                Level = s.Level,
                Time = s.Time,
                Message = s.Message,
                TaskID = s.TaskID,
                TaskName = s.Task.Name,
                IsTaskDeleted = s.Task.IsDeleted,
                ProjectID = s.ProjectID,
                ProjectName = s.Project.Name,
                IsProjectDeleted = s.Project.IsDeleted,
                AgentID = s.AgentID,
                AgentName = s.Agent.Name,
                IsAgentDeleted = s.Agent.IsDeleted,
                TaskHistoryID = s.TaskHistoryID
            });

            // Group restriction comes first, so every later filter, count and page sees only
            // permitted rows.
            logsViewModel = await ApplyUserGroupFilter(logsViewModel);

            // Supplies the saved filter set, sort column, sort type and page number. The view also
            // reads it from ViewData.
            var requestSetings = HttpContext.GetRequestSettings();
            ViewData["RequestSetings"] = requestSetings;

            // Later branches override earlier ones. For example, filterSetId=5 with
            // taskHistoryId=12 uses set 5 and ignores 12. If set 5 does not exist, filterSet ends
            // up null and no filters apply.
            var filterSet = requestSetings.FilterSet;
            if(filterSet == null)
            {
                filterSet = SetDefaultFilters();
            }
            if(taskHistoryId != 0)
            {
                filterSet = SetFilterByTaskHistoryId(taskHistoryId);
            }
            if (filterSetId != 0)
            {
                filterSet = await _db.FilterSets.Include(f => f.FilterSetItems).Include(f => f.FilterSetFastItems).FirstOrDefaultAsync(f => f.Id == filterSetId);
            }

            // Only this user's saved sets for this controller are offered.
            ViewData["filterSets"] = await _db.FilterSets.Where(f => f.User == User.Identity.Name && f.ControllerName == ControllerName).ToListAsync();
            ViewData["filters"] = filterSet?.FilterSetItems;
            ViewData["fastFilters"] = filterSet?.FilterSetFastItems;

            // Fast filters are applied here. The set's FilterSetItems, sorting and paging are left
            // to PrepareVM, with Time as the default sort column.
            logsViewModel = await ApplyFastFilters(logsViewModel, filterSet);

            return View(PrepareVM(logsViewModel, requestSetings.SortColumnName, requestSetings.SortType,
                requestSetings.PageNumber, filterSet, nameof(LogsViewModel.Time)));
        }

        [PermissionAuthorize(PermissionEnum.TaskLogRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(FilterSet filterSet, List<FilterSetItem> filterSetItems,
            List<FilterSetFastItem> filterSetFastItems, string sortColumnName = nameof(LogsViewModel.Time),
            SortType sortType = SortType.Desc)
        {
            // The exportedTo text tells export audit entries apart from plain reads in the same
            // section.
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION, exportedTo: nameof(Logs) + " - export to CSV");
            var logsViewModel = _db.Logs.Select(s => new LogsViewModel
            {
                Id = s.Id,
                Level = s.Level,
                Time = s.Time,
                Message = s.Message,
                TaskID = s.TaskID,
                TaskName = s.Task.Name,
                IsTaskDeleted = s.Task.IsDeleted,
                ProjectID = s.ProjectID,
                ProjectName = s.Project.Name,
                IsProjectDeleted = s.Project.IsDeleted,
                AgentID = s.AgentID,
                AgentName = s.Agent.Name,
                IsAgentDeleted = s.Agent.IsDeleted,
                TaskHistoryID = s.TaskHistoryID
            });

            logsViewModel = await ApplyUserGroupFilter(logsViewModel);

            // Model binding delivers the items as separate lists, so they are attached to the set
            // before it is used as one filter set.
            filterSet.FilterSetItems = filterSetItems;
            filterSet.FilterSetFastItems = filterSetFastItems;
            logsViewModel = await ApplyFastFilters(logsViewModel, filterSet);

            // The whole filtered and sorted result is loaded before the limit check, so the check
            // counts every matching row.
            var logs = await FilterAndSortItems(logsViewModel, sortColumnName, sortType, filterSet, nameof(LogsViewModel.Time)).
                ToListAsync();

            // A count above the limit returns 400 with the message followed by the limit. For
            // example, a limit of 10000 and 10001 rows gives a rejection.
            var csvExportLimit = await GetCsvExportLimitAsync();
            if (logs.Count > csvExportLimit)
            {
                return BadRequest($"{ValidationMessages.CsvExportLimitExceededMessage} {csvExportLimit}");
            }
            var clientTimeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;

            // Columns run in this order: level, client-local date and time, message, task,
            // project, agent, task history id. Line breaks in messages become spaces so each entry
            // keeps to one CSV line.
            var csv = PrepairCsvString(logs, new Func<LogsViewModel, string>[]
            {
                l => l.Level.ToString(),
                l => $"{l.Time.ToClientTime(clientTimeZoneOffset).ToShortDateString()} {l.Time.ToClientTime(clientTimeZoneOffset).TimeOfDay.ToString()}",
                l => l.Message.ReplaceLineBreakWithSpace(),
                l => l.TaskName,
                l => l.ProjectName,
                l => l.AgentName,
                l => l.TaskHistoryID.ToString()
            });

            // The text is UTF-8 encoded, and no download file name is given.
            return File(Encoding.UTF8.GetBytes(csv), "text/csv");
        }

        [HttpGet]
        public async Task<ActionResult> GetFastSearchIdNamePairs(string listName)
        {
            // A null result means listName matched no known list, which answers 400.
            var idNamePair = await GetFastSearchIdNamePairsAsync(listName);

            if (idNamePair != null)
            {
                return Ok(idNamePair);
            }
            else
            {
                return BadRequest("The list doesn't exist");
            }
        }

        private async Task<IQueryable<LogsViewModel>> ApplyUserGroupFilter(IQueryable<LogsViewModel> logs)
        {
            // Admins skip the restriction and see logs of every task.
            if (!User.IsAdmin())
            {
                var userGroups = await _usersService.GetCurrentUserGroupsAsync();
                // All tasks are loaded into memory because IsRecordAvailable runs in C#. Only
                // their ids go back into the log query through Contains.
                var availableTaskIds =
                   (await _db.Tasks.ToArrayAsync())
                   .Where(w => w.IsRecordAvailable(userGroups))
                   .Select(s => s.Id).ToArray();

                // Logs of tasks outside the list are dropped, including those whose task id
                // matches no available task.
                logs = logs.Where(w => availableTaskIds.Contains(w.TaskID));
            }
            return logs;
        }

        private FilterSet SetDefaultFilters()
        {
            // The default is a single fast item selecting the last-day period.
            return new FilterSet()
            {
                FilterSetFastItems = new List<FilterSetFastItem>()
                {
                    new FilterSetFastItem()
                    {
                        Name = "period-list",
                        Value = "Day"
                    }
                }
            };
        }

        private FilterSet SetFilterByTaskHistoryId(int taskHistoryId)
        {
            return new FilterSet()
            {
                FilterSetFastItems = new List<FilterSetFastItem>()
                {
                    new FilterSetFastItem()
                    {
                        // Uses the same item name that ApplyFastFilters reads, so
                        // Index?taskHistoryId=12 shows only logs of history 12 instead of the
                        // default period.
                        Name = "fast-search-task-histories",
                        Value = taskHistoryId.ToString()
                    }
                }
            };
        }

        private async Task<IQueryable<LogsViewModel>> ApplyFastFilters(IQueryable<LogsViewModel> logsViewModel, FilterSet filterSet)
        {
            // A null set or a null fast-item list leaves the query unchanged.
            if (filterSet?.FilterSetFastItems != null)
            {
                // Three filters are chained, each looking up its own item name: log level, agent
                // id and task history id. Items with other names, such as period-list, are not
                // read by this method.
                logsViewModel = ApplyFastFilterByEnum(logsViewModel, filterSet.FilterSetFastItems,
                    "fast-search-log-level", nameof(LogsViewModel.Level), LogLevel.Fatal);
                logsViewModel = await ApplyFastFilterById(logsViewModel, filterSet.FilterSetFastItems,
                    "fast-search-log-agent", nameof(LogsViewModel.AgentID));
                logsViewModel = await ApplyFastFilterById(logsViewModel, filterSet.FilterSetFastItems,
                    "fast-search-task-histories", nameof(LogsViewModel.TaskHistoryID));
            }

            return logsViewModel;
        }
    }
}
