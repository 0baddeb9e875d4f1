/*
 * Serves the pages and AJAX endpoints for business process schemes: listing with saved and quick
 * filters, CSV export, creating, editing, soft deleting, running and stopping processes, and the
 * block metadata that the scheme editor needs. Each action reads and writes processes through the
 * database context it inherits, and calls ProcessesService for execution, history and the task and
 * data links found in the scheme JSON. Changes that succeed or fail are written to AuditService
 * under the "BPM" section. The list and export actions share one filtering path: the filter set is
 * loaded, Status quick-search matches are computed, and the base table controller's helpers then
 * do the rest.
 */
using Master.Data;
using Master.Extensions;
using Master.Filters;
using Master.Models;
using Master.Models.Enums;
using Master.Processes;
using Master.Resources;
using Master.Services;
using Master.Services.Extensions;
using Master.UserAuth;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Master.ViewModels.ProcessModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Master.Controllers
{
    [Authorize]
    public class BPMController : AbstractTableController
    {
        private readonly ProcessesService _processesService;
        private readonly TasksService _tasksService;
        private readonly AuditService _auditService;
        private readonly IStringLocalizer<BPMController> _localizer;
        private readonly ILogger<BPMController> _logger;
        private readonly UsersService _usersService;

        /// <summary>
        /// Serves as the controller name, the audit section, and the ControllerName key that saved
        /// filter sets are stored under.
        /// </summary>
        private const string SECTION = "BPM";

        protected override string ControllerName => SECTION;

        /// <summary>
        /// Empty, so the base table controller gets no plain field list for this table; filtering
        /// is described only by FilterFields.
        /// </summary>
        protected override string[] Fields => new string[0];

        /// <summary>
        /// Built again on every read. The Process.Name options come from the current process list,
        /// fetched by blocking on the async call, and the Status options are the names of the
        /// Status enum.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields
        {
            get
            {
                var result = new List<FilterTypeDescription>
                {
                    new()
                    {
                        DisplayName = _localizer["Name"],
                        FullName = "Process.Name",
                        TypeName = "String",
                        EnumNames = _processesService.GetActualProcessList().Result
                            .Select(s => s.Name).ToArray()
                    },
                    new()
                    {
                        DisplayName = _localizer["CreateDate"],
                        FullName = "Process.CreateDate",
                        TypeName = "datetime"
                    },

                    new()
                    {
                        DisplayName = _localizer["Status"],
                        FullName = "Status",
                        TypeName = "Enum",
                        EnumNames = Enum.GetNames(typeof(Status))
                    }
                };

                return result;
            }
        }

        /// <summary>
        /// The database context is taken from the shared instance and assigned to the inherited _db
        /// field, which all the queries below use.
        /// </summary>
        public BPMController(DbContextInstance dbContextInstance, ProcessesService processessService, TasksService tasksService, AuditService auditService, IStringLocalizer<BPMController> localizer, ILogger<BPMController> logger, UsersService usersService)
        {
            _db = dbContextInstance.GetRobotizationDbContext();
            _processesService = processessService;
            _tasksService = tasksService;
            _auditService = auditService;
            _localizer = localizer;
            _logger = logger;
            _usersService = usersService;
        }

        /// <summary>
        /// Builds the process list page: the request's own filter set is used unless a saved one is
        /// asked for by id.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProcessRead)]
        public async Task<IActionResult> Index(int filterSetId = 0)
        {
            var schemes = await _processesService.GetActualProcessList();
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION);
            var requestSettings = HttpContext.GetRequestSettings();
            ViewData["RequestSetings"] = requestSettings;

            var filterSet = requestSettings.FilterSet;
            // A saved filter set is loaded only if it belongs to the current user; if no set
            // matches, filterSet becomes null and the page shows no filters.
            if (filterSetId != 0)
            {
                filterSet = await _db.FilterSets
                    .Include(f => f.FilterSetItems)
                    .Include(f => f.FilterSetFastItems)
                    .FirstOrDefaultAsync(f => f.Id == filterSetId && f.User == User.Identity.Name);
            }

            // Sorts by Id when the request names no sort column.
            requestSettings.SortColumnName =
                !string.IsNullOrEmpty(requestSettings.SortColumnName) ? requestSettings.SortColumnName : "Id";

            // The Process.Name options must be refreshed before the filters go to the view, so a
            // saved set shows the current process names.
            filterSet = await UpdateEnumNames(filterSet);
            // Null when the set has no quick-search items; otherwise it holds the processes whose
            // Status text matches, and PrepareVM receives it together with the full list.
            var itemsFromCollectionAndEnumFilters = ApplyFastSearchForCollectionAndEnumFields(schemes, filterSet);

            ViewData["filterSets"] = await _db.FilterSets.Where(f =>
                f.User == User.Identity.Name && f.ControllerName == ControllerName).ToListAsync();
            ViewData["filters"] = filterSet?.FilterSetItems;
            ViewData["fastFilters"] = filterSet?.FilterSetFastItems;

            var vm = PrepareVM(schemes, requestSettings.SortColumnName, requestSettings.SortType,
                requestSettings.PageNumber, filterSet, "", itemsFromCollectionAndEnumFilters);
            return View(vm);
        }

        /// <summary>
        /// Exports the filtered, sorted list as UTF-8 CSV, using the same filter pipeline as Index
        /// but with the filter items posted by the client.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProcessRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(FilterSet filterSet, List<FilterSetItem> filterSetItems,
            List<FilterSetFastItem> filterSetFastItems, string sortColumnName, SortType sortType = SortType.Asc)
        {
            var schemes = await _processesService.GetActualProcessList();
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION, null, "BPM - export to CSV");

            // The posted item lists are attached to the set here, because the filtering helpers
            // read them from the set.
            filterSet.FilterSetItems = filterSetItems;
            filterSet.FilterSetFastItems = filterSetFastItems;

            var itemsFromCollectionAndEnumFilters = ApplyFastSearchForCollectionAndEnumFields(schemes, filterSet);

            var items = FilterAndSortItems(schemes, sortColumnName, sortType, filterSet, "", null,
                itemsFromCollectionAndEnumFilters).ToList();

            var limit = await GetCsvExportLimitAsync();
            // Nothing is written once the filtered count is above the configured limit; the 400
            // response names the limit.
            if (items.Count > limit)
                return BadRequest($"{ValidationMessages.CsvExportLimitExceededMessage} {limit}");

            var clientTimeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;
            // Three columns are written: the name, the creation date in client time, and the
            // status with its time in parentheses. A failed process with no StatusTime gives
            // "Failed ()".
            var csvString = PrepairCsvString(items, p => p.Name, p => p.CreationDate.ToClientTime(clientTimeZoneOffset).ToString(), p => p.Status + " (" + (p.StatusTime.HasValue ? p.StatusTime.Value.ToClientTime(clientTimeZoneOffset).ToString() : "") + ")");

            return File(Encoding.UTF8.GetBytes(csvString), "text/csv");
        }

        [PermissionAuthorize(PermissionEnum.ProcessRead)]
        public async Task<IActionResult> Execution(int? id)
        {
            if (id == null)
            {
                return StatusCode(400);
            }
            // A missing id still renders the view, with a null model.
            var process = await _db.Processes.FirstOrDefaultAsync(x => x.Id == id);
            return View(process);
        }

        /// <summary>
        /// Starts a process by hand and returns 200. Any exception is logged, the running history
        /// record (if there is one) is closed as Failed with the exception message, listeners are
        /// notified that the process finished, and 500 is returned.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProcessRead)]
        public async Task<ActionResult> ExecutePage(int? id)
        {
            if (id == null)
            {
                return StatusCode(400);
            }
            try
            {
                await _processesService.Execute(id.Value, StartType.Manually);
                return Ok();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Process execution error");
                var processHistory = await _processesService.GetActualProcessHistory(id.Value);
                if (processHistory != null)
                {
                    await _processesService.FinishProcessHistory(processHistory, Status.Failed, e.Message);
                }
                await _processesService.NotifyProcessFinishedAsync(id.Value);
            }
            return StatusCode(500);
        }

        /// <summary>
        /// Opens the editor, prefilled with an existing process when copiedProcessId matches one;
        /// an unknown id falls back to an empty form.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProcessCreate)]
        public async Task<IActionResult> Create(int? copiedProcessId)
        {
            await PrepareViewBag();

            if (copiedProcessId != null)
            {
                var copiedProcess = await _db.Processes.Where(x => x.Id == copiedProcessId).FirstOrDefaultAsync();
                if (copiedProcess != null)
                {
                    return View(copiedProcess);
                }
            }

            return View();
        }

        /// <summary>
        /// Fills the editor's dropdowns. Admins see every task, data item, queue and schedule type;
        /// other users see only records that IsRecordAvailable allows for their groups.
        /// </summary>
        private async Task PrepareViewBag()
        {
            var tasks = await _tasksService.GetAvailableTasks();

            var data = await _db.Data.ToArrayAsync();

            var queues = await _db.Queues.ToArrayAsync();

            var scheduleTypes = await _db.ScheduleTypes.ToArrayAsync();

            if (!User.IsAdmin())
            {
                var groupsList = await _usersService.GetCurrentUserGroupsAsync();

                tasks = tasks.Where(w => w.IsRecordAvailable(groupsList)).ToArray();

                data = data.Where(w => w.IsRecordAvailable(groupsList)).ToArray();
                queues = queues.Where(w => w.IsRecordAvailable(groupsList)).ToArray();
                scheduleTypes = scheduleTypes.Where(w => w.IsRecordAvailable(groupsList)).ToArray();
            }

            ViewBag.TaskList = new SelectList(tasks, "Id", "Name");
            // Only tasks that have a TaskQueueId are offered as linked tasks.
            ViewBag.LinkedTaskList = new SelectList(tasks.Where(task => task.TaskQueueId != null), "Id", "Name");
            ViewBag.DataList = new SelectList(data, "Id", "Key");
            // Queues are selected by Name, which serves as both value and text.
            ViewBag.QueueList = new SelectList(queues, "Name", "Name");
            ViewBag.ScheduleTypesList = new SelectList(scheduleTypes, "Id", "Name");
        }

        /// <summary>
        /// Saves a new process and links it to the tasks and data it uses. Empty name or JSON gives
        /// 400.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProcessCreate)]
        [HttpPost]
        [ActionName("CreateBPMScheme")]
        public async Task<IActionResult> CreateBPMScheme(string name, string schemeJSON, bool execution)
        {
            if (string.IsNullOrEmpty(schemeJSON) || string.IsNullOrEmpty(name))
            {
                return StatusCode(400);
            }
            var scheme = new Process()
            {
                Name = name,
                Scheme = schemeJSON,
                CreateDate = DateTime.UtcNow
            };

            try
            {
                _db.Add(scheme);
                // Saving first assigns scheme.Id, which the audit record and the dependency links
                // need.
                await _db.SaveChangesAsync();
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Create, SECTION, scheme.Id.ToString(), "Created successfully", scheme.Name);

                var taskIds = new List<int>();
                var dataIds = new List<int>();
                // Walks the scheme JSON and fills both lists with the ids of referenced tasks and
                // data; the process row is already stored before these links are written.
                _processesService.GetProcessDependencies(scheme.Scheme, ref taskIds, ref dataIds);
                await _processesService.AddProcessTasks(scheme.Id, taskIds);
                await _processesService.AddProcessData(scheme.Id, dataIds);

                if (execution)
                {
                    // With execution set, the saved process, including its new Id, is returned so
                    // the caller can go on to run it; otherwise a bare 200 is sent.
                    return new ObjectResult(scheme);
                }
                else
                {
                    return StatusCode(200);
                }
            }
            catch (DbUpdateException ex)
            {
                // The failure is audited with the exception message, and the client gets 500.
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Create, SECTION, scheme.Id.ToString(), ex.Message, scheme.Name);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns a task's parameters for the editor. A parameter bound to a Data record reports
        /// source "Data", that record's type and id, and an empty value; any other parameter
        /// reports source "Value", type Text, dataId 0 and its stored value.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetTaskParameters(int taskId)
        {
            var task = await _db.Tasks.Include(i => i.TaskParams).ThenInclude(t => t.Data).FirstOrDefaultAsync(f => f.Id == taskId);

            var result = task.TaskParams.Select(s =>
            {
                string source = string.Empty;
                string type = string.Empty;
                int dataId = 0;
                string value = string.Empty;

                if (s.Data != null)
                {
                    source = "Data";
                    type = s.Data.Type.ToString();
                    dataId = s.Data.Id;
                }
                else
                {
                    source = "Value";
                    type = DataType.Text.ToString();
                    value = s.ParameterValue;
                }
                return new { source, s.Name, type, s.Id, dataId, value };
            });

            return Json(result);
        }

        /// <summary>
        /// Opens a process in the editor. A missing id gives 400; an unknown or soft-deleted
        /// process gives 404.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProcessRead)]
        public async Task<IActionResult> Edit(int? id, bool startExecution = false)
        {
            if (!id.HasValue)
            {
                return StatusCode(400);
            }

            var scheme = await _db.Processes.Where(x => x.Id == id).FirstOrDefaultAsync();
            if (scheme == null) return NotFound();
            try
            {
                if (scheme.IsDeleted) return NotFound();
                await PrepareViewBag();

                // The stored scheme is passed through the service before it is rendered.
                _processesService.UpdateProcessScheme(scheme);
                var processHistory = await _processesService.GetActualProcessHistory(scheme.Id);
                // A non-null current history means a run is in progress; the view receives both
                // the flag and the record.
                ViewBag.IsExecuting = processHistory != null;
                ViewBag.StartExecution = startExecution;
                ViewBag.ProcessHistory = processHistory;
                // Users without ProcessUpdate get the editor in read-only mode.
                ViewBag.IsDisabled = !User.HasPermission(PermissionEnum.ProcessUpdate.ToString());

                return View(scheme);
            }
            catch (Exception ex)
            {
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Update, SECTION, id.ToString(), ex.Message, scheme.Name);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Saves edits from the editor. The route needs only ProcessRead, but the row is written
        /// only when the user also holds ProcessUpdate; either way the response is 200.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProcessRead)]
        [HttpPost]
        [ActionName("SaveEdit")]
        public async Task<IActionResult> Edit(int? id, string schemeJSON, string schemeName)
        {
            if (string.IsNullOrEmpty(schemeJSON) || !id.HasValue || string.IsNullOrEmpty(schemeName))
            {
                return StatusCode(400);
            }
            var scheme = await _db.Processes.Where(x => x.Id == id).FirstOrDefaultAsync();
            if (scheme == null) return NotFound();
            // These assignments change only the tracked entity; nothing reaches the database
            // unless the permission check below passes.
            scheme.Scheme = schemeJSON;
            scheme.Name = schemeName;

            try
            {

                if (User.HasPermission(PermissionEnum.ProcessUpdate.ToString()))
                {
                    _db.Update(scheme);
                    await _db.SaveChangesAsync();
                    await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Update, SECTION, scheme.Id.ToString(), "Updated successfully", scheme.Name);

                    var taskIds = new List<int>();
                    var dataIds = new List<int>();

                    _processesService.GetProcessDependencies(scheme.Scheme, ref taskIds, ref dataIds);
                    // Unlike creation, the task and data links are reconciled against the ids
                    // found in the new scheme, not simply added.
                    await _processesService.ApplyProcessTaskChanges(scheme.Id, taskIds);
                    await _processesService.ApplyProcessDataChanges(scheme.Id, dataIds);
                }

                return Ok();
            }
            catch (DbUpdateException ex)
            {
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Update, SECTION, scheme.Id.ToString(), ex.Message, scheme.Name);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Shows the delete confirmation. After a refused delete, the redirect carries an error
        /// message and a JSON map of the blocking schedulers, which is decoded back into a
        /// dictionary for the view.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProcessDelete)]
        [HttpGet]
        public async Task<IActionResult> Delete(int? id, string message = null, string dependentSchedulersJson = null)
        {
            if (id == null)
            {
                return NotFound();
            }

            var process = await _db.Processes.FindAsync(id);
            if (process == null || process.IsDeleted)
            {
                return NotFound();
            }

            if (!string.IsNullOrEmpty(message)) ViewBag.ErrorMessage = message;
            if (!string.IsNullOrEmpty(dependentSchedulersJson)) ViewBag.DependentSchedulers = JsonConvert.DeserializeObject<Dictionary<int, string>>(dependentSchedulersJson);

            return View(process);
        }

        /// <summary>
        /// Soft-deletes a process, but only when no scheduler points at it.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ProcessDelete)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(int? id)
        {
            var scheme = await _db.Processes.Where(x => x.Id == id).FirstOrDefaultAsync();
            try
            {
                var attachedSchedulers = await _db.Schedulers.Where(w => w.ProcessID == id).ToArrayAsync();
                // With schedulers attached, nothing changes. Their ids are sent to the
                // confirmation page as a JSON map of id to id text; schedulers 3 and 5 give
                // {"3":"3","5":"5"}.
                if (attachedSchedulers.Length > 0)
                {
                    var dependentSchedulers = attachedSchedulers.ToDictionary(k => k.Id, v => v.Id.ToString());
                    var dependentSchedulersJson = JsonConvert.SerializeObject(dependentSchedulers);
                    return RedirectToAction("Delete", new { id = scheme.Id, message = _localizer["DependentEntitiesPresentErrorMessage"], dependentSchedulersJson });
                }


                // The row is kept and renamed. A process "Report" with Id 7 becomes
                // "Deleted_Report_7", which frees the old name; IsDeleted hides it from Edit and
                // Delete.
                scheme.Name = $"Deleted_{scheme.Name}_{scheme.Id}";
                scheme.IsDeleted = true;
                _db.Update(scheme);
                await _db.SaveChangesAsync();
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, SECTION, scheme.Id.ToString(), "Deleted successfully", scheme.Name);

                var taskIds = new List<int>();
                var dataIds = new List<int>();
                _processesService.GetProcessDependencies(scheme.Scheme, ref taskIds, ref dataIds);
                // All task and data links of the process are removed by process id.
                await _processesService.RemoveProcessDependenciesByProcessId(scheme.Id);

                return RedirectToAction(nameof(Index));
            }
            catch (DbUpdateException ex)
            {
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, SECTION, scheme.Id.ToString(), ex.Message, scheme.Name);
                // A database failure is audited, and the user is still sent back to the list.
                return RedirectToAction(nameof(Index));
            }
        }

        [PermissionAuthorize(PermissionEnum.ProcessRead)]
        [HttpGet]
        public async Task<IActionResult> StopProcess(int? id)
        {
            // Stops the process with this id through the service and returns 200.
            await _processesService.StopAsync(id.Value);
            return Ok();
        }

        /// <summary>
        /// Validates the scheme JSON and returns one result per problem found by the service. Each
        /// message comes back as a localization key and is replaced by its localized text.
        /// </summary>
        [HttpPost]
        public List<BlockValidationResult> ValidateProcessScheme(string schemeJson)
        {
            var validationResults = _processesService.ValidateProcessScheme(schemeJson);

            foreach (var item in validationResults)
            {
                item.ValidationMessage = _localizer[item.ValidationMessage];
            }

            return validationResults;
        }

        /// <summary>
        /// Parses the scheme with the custom ProcessSchemeConverter and returns, for the given
        /// block, the parameter names available from earlier blocks, keyed by string.
        /// </summary>
        [HttpPost]
        public Dictionary<string, List<string>> GetPreviousParametersForBlock(string schemeJson, string blockId)
        {
            var processSchema = JsonConvert.DeserializeObject<ProcessScheme>(schemeJson, new ProcessSchemeConverter());

            return processSchema.GetPreviousParametersForBlock(blockId);
        }

        /// <summary>
        /// Lists the palette blocks for the editor. The "start" block is left out, and each
        /// description is localized from the key "{Type}_label".
        /// </summary>
        [HttpGet]
        public List<PanelBlockViewModel> GetBlockDescriptions()
        {
            return BlocksHelper.AllBlocks.Where(w => w.Type != "start").Select(s => new PanelBlockViewModel()
            {
                Type = s.Type,
                Group = s.Group,
                Position = s.Position,
                Description = _localizer[$"{s.Type}_label"],
                Icon = s.Icon,
                Color = s.Color
            }).ToList();
        }

        /// <summary>
        /// Creates a fresh block of the given type with default settings, named by its localized
        /// "{Type}_label" text.
        /// </summary>
        [HttpGet]
        public AbstractBlock GetBlockByType(string blockType)
        {
            var blockInstance = BlocksHelper.InitNewBlockByBlockType(blockType);
            blockInstance.BlockName = _localizer[$"{blockInstance.Type}_label"];
            return blockInstance;
        }

        /// <summary>
        /// Refreshes the comma-separated options of every Process.Name filter that has options from
        /// the current process list; other filters are left as they are. The list is fetched again
        /// for each such filter.
        /// </summary>
        private async Task<FilterSet> UpdateEnumNames(FilterSet filterSet)
        {
            if (filterSet != null && filterSet.FilterSetItems != null)
            {
                foreach (var filter in filterSet.FilterSetItems)
                {
                    if (!string.IsNullOrEmpty(filter.EnumNames) && filter.FullName == "Process.Name")
                    {
                        var allNames = (await _processesService.GetActualProcessList())
                            .Select(s => s.Name).ToList();
                        // The filter's value is kept among the options only for an "equals" filter
                        // (the operator is compared in any case). Processes A and B with a saved
                        // value C give "A,B,C".
                        if (filter.ConditionOperator.ToLower() == "equals" && !allNames.Contains(filter.Value))
                        {
                            allNames.Add(filter.Value);
                        }

                        filter.EnumNames = string.Join(",", allNames);
                    }
                }
            }

            return filterSet;
        }

        /// <summary>
        /// Returns null when the set has no quick-search items. Otherwise it returns the processes
        /// whose Status text contains the value of the "fast-search-field" item, or an empty
        /// sequence when that item is missing or blank.
        /// </summary>
        private IQueryable<ProcessElementViewModel> ApplyFastSearchForCollectionAndEnumFields(
            IQueryable<ProcessElementViewModel> schemes, FilterSet filterSet)
        {
            if (filterSet != null && filterSet.FilterSetFastItems != null)
            {
                // The result starts as an empty list, so the Union below yields only the Status
                // matches, with duplicates removed.
                IEnumerable<ProcessElementViewModel> result = new List<ProcessElementViewModel>();

                var fastSearchField =
                    filterSet.FilterSetFastItems.FirstOrDefault(i => i.Name == "fast-search-field");
                if (fastSearchField != null && !string.IsNullOrEmpty(fastSearchField.Value))
                {
                    result = result
                        .Union(schemes.Where(p => p.Status.ToString().Contains(fastSearchField.Value)));
                }

                return result.AsQueryable();
            }

            return null;
        }
    }
}
