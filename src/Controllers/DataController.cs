/*
 * Serves the MVC pages that list, export, create, edit and delete Data records. Each record has a
 * key, a description, a DataType, a value, and an optional comma-separated list of group ids.
 * Every action is gated by a PermissionAuthorize attribute. Actions that load a single record also
 * ask UsersService whether the current user's groups cover that record. Index and ExportToCsv
 * build in-memory DataViewModel rows with resolved group names and drop rows outside the user's
 * groups unless the user is an admin. They then pass the rows, a FilterSet, and a separate match
 * on group names and type to the inherited table helpers. SecureData and AuthCredential values are
 * encrypted with the first CredentialInfo row before saving, and listing and changing actions
 * write audit records.
 */
using Master.Data;
using Master.Filters;
using Master.Models;
using Master.Models.Enums;
using Master.Models.InputModels;
using Master.ViewModels;
using Master.Resources;
using Master.Services;
using Master.Services.Extensions;
using Master.UserAuth;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System.Text;


namespace Master.Controllers
{
    [Authorize]
    public class DataController : AbstractTableController
    {
        private readonly AuditService _auditService;
        private readonly CredentialManager _credentialManager;
        private readonly IStringLocalizer<DataController> _localizer;
        private readonly UsersService _usersService;
        private readonly TasksService _tasksService;

        /// <summary>
        /// Used both as the controller name that saved filter sets are keyed by and as the section
        /// name in every audit record written here.
        /// </summary>
        private const string SECTION = "Data";

        protected override string ControllerName => SECTION;
        protected override string[] Fields => new string[] { };
        /// <summary>
        /// FullName values are property paths on DataViewModel: "Data.Key" reaches into the entity,
        /// while "Description" and "GroupNames" sit on the view model itself. The list is rebuilt
        /// on every read, so each access queries all keys and waits synchronously on the group-name
        /// call.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields
        {
            get
            {
                List<FilterTypeDescription> filterFields = new List<FilterTypeDescription>();

                filterFields.AddRange(new List<FilterTypeDescription>
                {
                    new FilterTypeDescription
                    {
                        // Offers every Key in the table as a selectable value for this filter.
                        DisplayName = _localizer["Key"],
                        FullName = "Data.Key",
                        TypeName = "String",
                        EnumNames = _db.Data.Select(s => s.Key).ToArray()
                    },
                    new FilterTypeDescription { DisplayName = _localizer["Description"], FullName = "Description", TypeName = "String" },
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["Type"],
                        FullName = "Data.Type",
                        TypeName = "Enum",
                        EnumNames = Enum.GetNames(typeof(DataType))
                    },
                    new FilterTypeDescription { DisplayName = _localizer["Value"], FullName = "Data.Value", TypeName = "String" },
                    new FilterTypeDescription
                    {
                        DisplayName = _localizer["Group"],
                        FullName = "GroupNames",
                        TypeName = "Collection",
                        EnumNames = _usersService.GetCurrentUserFilterGroupNames().Result
                    }

                   });

                return filterFields;
            }
        }

        public DataController(DbContextInstance dbContextInstance, AuditService auditService, CredentialManager credentialManager, IStringLocalizer<DataController> localizer, UsersService usersService, TasksService tasksService)
        {
            _db = dbContextInstance.GetRobotizationDbContext();
            _auditService = auditService;
            _credentialManager = credentialManager;
            _localizer = localizer;
            _usersService = usersService;
            _tasksService = tasksService;
        }


        /// <summary>
        /// Requires only DataRead. Writes a read audit record and loads all Data rows into memory
        /// as view models. It picks the filter set, refreshes its choice lists, and hands
        /// everything to PrepareVM for filtering, sorting and paging.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.DataRead)]
        public async Task<IActionResult> Index(int filterSetId = 0)
        {
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION);
            // Id-to-name map so GetGroupNames can turn each record's stored group ids into display
            // names.
            Dictionary<int, string> groupsDictionary = await _db.Groups.ToDictionaryAsync(k => k.Id, v => v.Name);
            var dataView = await _db.Data.Select(s => new DataViewModel {
                Data = s,
                Description = s.Description ?? string.Empty,
                GroupNames = s.GetGroupNames(groupsDictionary)
            }).ToListAsync();

            // Group visibility is applied in memory because the check runs in C# on the loaded
            // list, not in the database query.
            dataView = await ApplyUserGroupFilter(dataView);

            var requestSettings = HttpContext.GetRequestSettings();
            FilterSet filterSet = requestSettings.FilterSet;

            // Zero means keep the filter set from the request settings. A nonzero id loads that
            // saved set with both item collections, or null when no set has that id.
            if (filterSetId != 0)
            {
                filterSet = await _db.FilterSets
                .Include(f => f.FilterSetItems).Include(f => f.FilterSetFastItems)
                .FirstOrDefaultAsync(f => f.Id == filterSetId);
            }

            // Falls back to sorting by Data.Id when the request names no sort column.
            requestSettings.SortColumnName = !string.IsNullOrEmpty(requestSettings.SortColumnName) ? requestSettings.SortColumnName : "Data.Id";

            filterSet = await UpdateEnumNames(filterSet);
            // Null when there is no filter set or it has no fast items. Otherwise this holds the
            // rows whose group names or type text contain the fast-search text, and it is passed
            // to PrepareVM beside the full list.
            var itemsFromCollectionAndEnumFilters = ApplyFastSearchForCollectionAndEnumFields(dataView.AsQueryable(), filterSet);

            // Only the current user's saved filter sets for this controller are offered in the
            // view.
            ViewData["filterSets"] = await _db.FilterSets
                .Where(f => f.User == User.Identity.Name && f.ControllerName == ControllerName)
                .ToListAsync();
            ViewData["filters"] = filterSet?.FilterSetItems;
            ViewData["fastFilters"] = filterSet?.FilterSetFastItems;
            var dataVM = this.PrepareVM(dataView.AsQueryable(), requestSettings.SortColumnName, requestSettings.SortType,
                                        requestSettings.PageNumber, filterSet, itemsFromCollectionAndEnumFilters: itemsFromCollectionAndEnumFilters);

            return View(dataVM);
        }

        /// <summary>
        /// Builds the same in-memory, group-filtered rows as Index but takes the filter set, its
        /// items and the sort from the posted form. It runs them through FilterAndSortItems and
        /// returns a CSV file.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.DataRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(FilterSet filterSet, List<FilterSetItem> filterSetItems, List<FilterSetFastItem> filterSetFastItems, string sortColumnName, SortType sortType = SortType.Asc)
        {
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION, message: "Data - export to CSV");
            Dictionary<int, string> groupsDictionary = await _db.Groups.ToDictionaryAsync(k => k.Id, v => v.Name);
            var data = await _db.Data.Select(s => new DataViewModel
            {
                Data = s,
                Description = s.Description ?? string.Empty,
                GroupNames = s.GetGroupNames(groupsDictionary)
            }).ToListAsync();
            data = await ApplyUserGroupFilter(data);

            // The filter set's item collections arrive as separate form values, so they are
            // attached here before any filtering reads them.
            filterSet.FilterSetItems = filterSetItems;
            filterSet.FilterSetFastItems = filterSetFastItems;

            var itemsFromCollectionAndEnumFilters = ApplyFastSearchForCollectionAndEnumFields(data.AsQueryable(), filterSet);

            var items = this.FilterAndSortItems(data.AsQueryable(), sortColumnName, sortType, filterSet, itemsFromCollectionAndEnumFilters: itemsFromCollectionAndEnumFilters).ToList();

            var csvExportLimit = await GetCsvExportLimitAsync();
            // The limit is checked after filtering, so only the number of rows that would be
            // exported counts. Over the limit, the response is a 400 with the message followed by
            // the limit.
            if (items.Count > csvExportLimit)
            {
                return BadRequest($"{ValidationMessages.CsvExportLimitExceededMessage} {csvExportLimit}");
            }

            // CSV columns in order are key, description, type name, value (stored form, so
            // encrypted types stay encrypted), and group names joined by commas.
            var csvString = this.PrepairCsvString(items,
                d => d.Data.Key,
                d => d.Data.Description,
                d => d.Data.Type.ToString(),
                d => d.Data.Value,
                d => d.GroupNames.Join(",")
                );

            // Encoding.GetBytes emits no byte-order mark, so the file is plain UTF-8 bytes.
            return File(UTF8Encoding.UTF8.GetBytes(csvString), "text/csv");
        }

        [PermissionAuthorize(PermissionEnum.DataCreate)]
        public async Task<IActionResult> Create()
        {
            // The empty form only needs the current user's groups for the group selector.
            DataInputModel dataInput = new DataInputModel
            {
                GroupsList = await _usersService.GetCurrentUserGroupsSelectListAsync()
            };
            return View(dataInput);
        }



        /// <summary>
        /// Validates the posted record, encrypts sensitive types, stores the chosen groups, saves,
        /// and audits. On invalid input it audits the concatenated errors and redisplays the form.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.DataCreate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(DataInputModel dataInput)
        {
            var data = dataInput.Data;
            if (ModelState.IsValid)
            {
                // Both sensitive types are encrypted with the key and salt of the first
                // CredentialInfo row. Other types keep the posted value, except Text, where null
                // becomes an empty string.
                if (data.Type == DataType.SecureData || data.Type == DataType.AuthCredential)
                {
                    CredentialInfo credentialInfo = await _db.CredentialInfos.FirstOrDefaultAsync();
                    data.Value = _credentialManager.EncryptCredential(data.Value, credentialInfo.SecretKey, credentialInfo.Salt);
                }
                else if (data.Type == DataType.Text)
                {
                    data.Value = data.Value ?? "";
                }

                if (dataInput.SelectedGroups != null && dataInput.SelectedGroups.Count() > 0)
                {
                    // Selected group ids are stored comma-joined, e.g. ["3","7"] becomes "3,7".
                    // With none selected, Groups is left as posted.
                    data.Groups = string.Join(',', dataInput.SelectedGroups);
                }

                _db.Add(data);
                await _db.SaveChangesAsync();

                //Audit
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Create, SECTION, data.Id.ToString(), "Data item was created successfully", data.Key);

                return RedirectToAction(nameof(Index));
            }


            //Audit
            string errorString = "";
            // All validation messages are concatenated with no separator into one audit message.
            foreach (var item in ModelState.Values)
            {
                foreach (var error in item.Errors)
                {
                    errorString += error.ErrorMessage;
                }
            }
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Create, SECTION, errorMessage: errorString);

            return View(dataInput);
        }


        // GET: Data/Edit/5

        [PermissionAuthorize(PermissionEnum.DataRead)]
        public async Task<IActionResult> Edit(int? id)
        {
            if (!id.HasValue || !id.HasValue)
            {
                return NotFound();
            }

            var sourceData = _db.Data.Find(id);
            if (sourceData == null)
            {
                return NotFound();
            }

            if (sourceData.Type == DataType.AuthCredential)
            {
                // AuthCredential values are decrypted for display, while SecureData stays in its
                // stored form. The entity is changed in memory only, since this action never calls
                // SaveChanges.
                sourceData.Value = _tasksService.GetDecryptedValue(sourceData.Value);
            }

            // Returns 403 when the current user's groups do not authorize the record's Groups.
            var userHasGroup = await _usersService.CheckCurrectUserGroupAuthorization(sourceData.Groups);
            if (!userHasGroup)
            {
                return Forbid();
            }

            // Turns the stored "3,7" into [3, 7] so the group selector can preselect them. This is
            // null when the record has no groups.
            var userGroups = sourceData.Groups?.Split(',').Select(s => int.Parse(s)).ToList();

            // Dependent tasks are those in TasksService's current task list whose id appears in a
            // TaskParams row pointing at this record. Each is flattened into a
            // DependentTaskInputModel for display.
            var dependentTaskParams = await _db.TaskParams.Where(w => w.DataId == id).ToArrayAsync();
            TaskElementViewModel[] dependentTaskParamViewModels = (await _tasksService.GetActualTaskList()).ToArray();
            dependentTaskParamViewModels = dependentTaskParamViewModels.ToArray().Where(w => dependentTaskParams.Any(a => a.TaskId == w.Task.Id)).ToArray();
            var dependentTasksData = dependentTaskParamViewModels.Select(s => new DependentTaskInputModel
            {
                Id = s.Task.Id,
                Name = s.Task.Name,
                Description = s.Task.Description,
                GroupNames = s.GroupNames,
                ProjectName = s.Project.Name,
                Status = s.Status.ToString()
            }).ToList();

            DataInputModel dataInput = new DataInputModel
            {
                Data = sourceData,
                IsEdit = true,
                DependentTasksData = dependentTasksData,
                GroupsList = await _usersService.GetCurrentUserGroupsSelectListAsync(userGroups)
            };

            ViewBag.IsDisabled = !User.HasPermission(PermissionEnum.DataUpdate.ToString());

            return View(dataInput);
        }

        // POST: Data/Edit/5

        [PermissionAuthorize(PermissionEnum.DataUpdate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(DataInputModel dataInput)
        {
            var data = dataInput.Data;
            var sourceData = await _db.Data.FindAsync(data.Id);
            if (sourceData == null)
            {
                return NotFound();
            }

            var userHasGroup = await _usersService.CheckCurrectUserGroupAuthorization(sourceData.Groups);
            if (!userHasGroup)
            {
                return Forbid();
            }

            // A record switching into SecureData must come with a value. A record that is already
            // SecureData may post an empty value to keep its existing ciphertext.
            if (sourceData.Type != DataType.SecureData && data.Type == DataType.SecureData && string.IsNullOrEmpty(data.Value))
            {
                ModelState.AddModelError("Data.Value", _localizer["Data_Value_RequiredErrorMessage"]);                
            }

            if (ModelState.IsValid)
            {
                try
                {
                    // Captured before Type is overwritten, because the encryption decision below
                    // depends on the old type.
                    bool wasEncrypted = sourceData.Type == DataType.SecureData || sourceData.Type == DataType.AuthCredential;
                    sourceData.Key = data.Key;
                    sourceData.Description = data.Description;
                    sourceData.Type = data.Type;

                    if (data.Type == DataType.SecureData || data.Type == DataType.AuthCredential)
                    {
                        // Encrypts when a new value was posted or when the old value was plain.
                        // For example, SecureData to SecureData with an empty value keeps the old
                        // ciphertext, while Text to AuthCredential with an empty value stores the
                        // encryption of "".
                        if (!string.IsNullOrEmpty(data.Value) || !wasEncrypted)
                        {
                            CredentialInfo credentialInfo = await _db.CredentialInfos.FirstOrDefaultAsync();
                            sourceData.Value = _credentialManager.EncryptCredential(data.Value ?? "", credentialInfo.SecretKey, credentialInfo.Salt);
                        }
                    }
                    else
                    {
                        // Moving to a plain type replaces the value outright. An empty post stores
                        // "" and discards any previous ciphertext.
                        sourceData.Value = data.Value ?? "";
                    }

                    // Groups marked both selected and disabled in the posted GroupsList are
                    // appended to the user's choices. For example, picked ["3"] plus
                    // disabled-selected "7" is stored as "3,7".
                    List<string> disabledGroups = dataInput.GroupsList == null ? new List<string>() : dataInput.GroupsList.Where(w => w.Selected && w.Disabled).Select(s => s.Value).ToList();
                    dataInput.SelectedGroups ??= new List<string>();
                    dataInput.SelectedGroups.AddRange(disabledGroups);

                    if (dataInput.SelectedGroups.Count() > 0)
                    {
                        sourceData.Groups = string.Join(',', dataInput.SelectedGroups);
                    }
                    else
                    {
                        // Clearing every group stores null rather than an empty string.
                        sourceData.Groups = null;
                    }

                    _db.Update(sourceData);
                    await _db.SaveChangesAsync();

                    //Audit
                    await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Update, SECTION, data.Id.ToString(), "Data item was edited successfully", data.Key);
                }
                catch (DbUpdateConcurrencyException ex)
                {

                    // On a concurrency conflict the message is audited, then the record is
                    // reloaded. If it is gone the result is 404, otherwise the exception is
                    // rethrown.
                    await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Update, SECTION, data.Id.ToString(), ex.Message, data.Key);
                    var exData = await _db.Data.FindAsync(data.Id);
                    if (exData == null)
                    {
                        return NotFound();
                    }
                    else
                    {
                        throw;
                    }
                }
                return RedirectToAction(nameof(Index));
            }


            //Audit
            string errorString = "";
            // Validation failure path: messages are concatenated for the audit record and the form
            // is redisplayed.
            foreach (var item in ModelState.Values)
            {
                foreach (var error in item.Errors)
                {
                    errorString += error.ErrorMessage;
                }
            }

            ViewBag.IsDisabled = !User.HasPermission(PermissionEnum.DataUpdate.ToString());

            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Update, SECTION, data.Id.ToString(), errorString, data.Key);

            return View(dataInput);
        }

        // GET: Data/Delete/5
        [PermissionAuthorize(PermissionEnum.DataDelete)]
        public async Task<ActionResult> Delete(int? id, string message = null, string dependentTasksJson = null, string dependentProcessesJson = null)
        {
            if (!id.HasValue)
            {
                return NotFound();
            }

            var data = await _db.Data.FindAsync(id);
            if (data == null)
            {
                return NotFound();
            }

            var userHasGroup = await _usersService.CheckCurrectUserGroupAuthorization(data.Groups);
            if (!userHasGroup)
            {
                return Forbid();
            }

            if (!string.IsNullOrEmpty(message))
            {
                ViewBag.ErrorMessage = message;
            }
            if (!string.IsNullOrEmpty(dependentTasksJson))
            {
                // Each JSON string is an id-to-name map produced by DeleteConfirmed, turned back
                // into a dictionary for the view.
                ViewBag.DependentTasks = JsonConvert.DeserializeObject<Dictionary<int, string>>(dependentTasksJson);
            }
            if (!string.IsNullOrEmpty(dependentProcessesJson))
            {
                ViewBag.DependentProcesses = JsonConvert.DeserializeObject<Dictionary<int, string>>(dependentProcessesJson);
            }
            return View(data);
        }

        // POST: Data/Delete/5

        [PermissionAuthorize(PermissionEnum.DataDelete)]
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(int id)
        {

            var data = await _db.Data.FindAsync(id);
            if (data == null)
            {
                return NotFound();
            }

            var userHasGroup = await _usersService.CheckCurrectUserGroupAuthorization(data.Groups);
            if (!userHasGroup)
            {
                return Forbid();
            }

            // References from tasks or processes flagged IsDeleted are ignored, so they do not
            // block deletion.
            var dependentTaskParams = await _db.TaskParams.Where(w => w.DataId == id && !w.Task.IsDeleted).Include(i => i.Task).ToArrayAsync();
            var dependentProcessData = await _db.ProcessData.Where(w => w.DataId == id && !w.Process.IsDeleted).Include(i => i.Process).ToArrayAsync();
            try
            {

                if (dependentTaskParams.Length + dependentProcessData.Length > 0)
                {

                    string dependentTasksJson = null;
                    string dependentProcessesJson = null;
                    if (dependentTaskParams.Length > 0)
                    {
                        // Several parameters can point at the same task, so Distinct collapses
                        // them before ToDictionary builds one id-to-name entry per task.
                        dependentTasksJson = JsonConvert.SerializeObject(dependentTaskParams.Select(s => s.Task).Distinct().ToDictionary(k => k.Id, v => v.Name));
                    }
                    if (dependentProcessData.Length > 0)
                    {
                        dependentProcessesJson = JsonConvert.SerializeObject(dependentProcessData.Select(s => s.Process).Distinct().ToDictionary(k => k.Id, v => v.Name));
                    }
                    // The dependents travel as JSON in the redirect's query string, together with
                    // a localized error message.
                    return RedirectToAction(nameof(Delete), new { id = data.Id, message = _localizer["DependentEntitiesPresentErrorMessage"], dependentTasksJson = dependentTasksJson, dependentProcessesJson = dependentProcessesJson });
                }

                _db.Data.Remove(data);
                await _db.SaveChangesAsync();

                //Audit
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, SECTION, data.Id.ToString(), "Data item was deleted successfully", data.Key);

                return RedirectToAction(nameof(Index));
            }
            catch (DbUpdateException ex)
            {
                // A failed save is audited with the exception message, and the Index view is
                // rendered without a model.
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, SECTION, data.Id.ToString(), ex.Message, data.Key);
                return View(nameof(Index));
            }
        }

        /// <summary>
        /// Admins see every row. Other users keep only rows whose IsRecordAvailable accepts their
        /// groups.
        /// </summary>
        private async Task<List<DataViewModel>> ApplyUserGroupFilter(List<DataViewModel> dataView)
        {
            if (!User.IsAdmin())
            {
                var userGroups = await _usersService.GetCurrentUserGroupsAsync();
                dataView = dataView.Where(w => w.Data.IsRecordAvailable(userGroups)).ToList();
            }
            return dataView;
        }

        /// <summary>
        /// Refreshes the choice lists stored on saved filter items that already have EnumNames, so
        /// they match current data. Items for other fields, and items with empty EnumNames, are
        /// left untouched.
        /// </summary>
        private async Task<FilterSet> UpdateEnumNames(FilterSet filterSet)
        {
            if (filterSet != null && filterSet.FilterSetItems != null)
            {
                foreach (var item in filterSet.FilterSetItems)
                {
                    if (!string.IsNullOrEmpty(item.EnumNames))
                    {
                        if (item.FullName == "Data.Key")
                        {
                            var dataKeys = _db.Data.Select(s => s.Key).ToList();

                            // The operator match ignores case. When an equals filter names a key
                            // that no longer exists, that key is kept in the list, e.g. keys A,B
                            // with saved value Old gives "A,B,Old".
                            if (item.ConditionOperator.ToLower() == "equals" && !dataKeys.Contains(item.Value))
                            {
                                dataKeys.Add(item.Value);
                            }

                            item.EnumNames = string.Join(",", dataKeys);
                        }

                        if (item.FullName == "GroupNames")
                        {
                            List<string> groupNames = (await _usersService.GetCurrentUserFilterGroupNames()).ToList();

                            // Unlike the key list, the saved group value is appended whatever the
                            // operator is, whenever it is not a current group name.
                            if (!groupNames.Contains(item.Value))
                            {
                                groupNames.Add(item.Value);
                            }

                            item.EnumNames = string.Join(",", groupNames);
                        }
                    }
                }
            }
            return filterSet;
        }

        /// <summary>
        /// Returns null when there is no filter set or no fast items. It returns an empty result
        /// when the fast-search field is absent or blank. Otherwise it returns the union of rows
        /// matched by group name and rows matched by type.
        /// </summary>
        private IQueryable<DataViewModel> ApplyFastSearchForCollectionAndEnumFields(IQueryable<DataViewModel> dataView, FilterSet filterSet)
        {
            if (filterSet != null && filterSet.FilterSetFastItems != null)
            {
                IEnumerable<DataViewModel> itemsFromCollectionAndEnumFilters = new List<DataViewModel>();
                var fastSearchField = filterSet.FilterSetFastItems.FirstOrDefault(i => i.Name == "fast-search-field");

                if (fastSearchField != null && !string.IsNullOrEmpty(fastSearchField.Value))
                {
                    // The queryable wraps an in-memory list, so these lambdas run in C#.
                    // string.Contains here is ordinal and case-sensitive.
                    itemsFromCollectionAndEnumFilters = itemsFromCollectionAndEnumFilters.Union(dataView.Where(d => d.GroupNames.Where(g => g.Contains(fastSearchField.Value)).Count() > 0));

                    // Matches on the enum name, e.g. "Secure" selects rows of type SecureData.
                    itemsFromCollectionAndEnumFilters = itemsFromCollectionAndEnumFilters.Union(dataView.Where(d => d.Data.Type.ToString().Contains(fastSearchField.Value)));
                }

                return itemsFromCollectionAndEnumFilters.AsQueryable();
            }
            return null;
        }
    }
}
