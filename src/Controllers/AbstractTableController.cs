/*
 * Base MVC controller for list pages that keeps the current user and the settings service and
 * gives derived controllers shared helpers. A list page wraps its query in an IndexViewModel that
 * carries the controller name, and it can fill in a default sort. CSV export takes its header from
 * FieldNames and works out a row cap from two settings. It then writes semicolon-separated rows
 * either to a stream the caller supplies or straight into the HTTP response. Permission helpers
 * ask the current user whether an edit view should be read-only and which access groups can be
 * offered in a dropdown.
 */
using Master.Extensions;
using Master.Services.Extensions;
using Master.Services.Presentation.Lists;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using System.Runtime.CompilerServices;
using System.Text;

namespace Master.Controllers
{
    public abstract class AbstractTableController : Controller
    {
        /// <summary>
        /// Set once in the constructor and used by the permission and access-group helpers further
        /// down.
        /// </summary>
        protected IMasterUser _currentUser;
        protected ISettingsService _settingsService;
        protected AbstractTableController(
            IMasterUser user,
            ISettingsService settingsService
            )
        {
            _currentUser = user;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Name placed into every view model that PrepareVM builds.
        /// </summary>
        protected abstract string ControllerName { get; }
        /// <summary>
        /// Columns whose display names form the CSV header for every action except
        /// ExportItemsToCsv.
        /// </summary>
        protected abstract List<FilterTypeDescription> FilterFields { get; }

        /// <summary>
        /// Header source for the ExportItemsToCsv action; a derived class that serves that action
        /// supplies it.
        /// </summary>
        protected virtual List<FilterTypeDescription> DetailsFilterFields { get; }

        protected virtual IndexViewModel<T> PrepareVM<T>(IQueryable<T> items)
            where T : class
        {
            var itemsVM = new IndexViewModel<T>
            {
                ControllerName = ControllerName,
                ModelItems = items,
            };

            return itemsVM;
        }

        protected void SetDefaultSorting(
            ref RequestSettings requestSettings,
            string sortColumn,
            SortType sortType = SortType.Ascending
            )
        {
            // Only an empty sort column is replaced, so a column and direction the user chose are
            // kept; e.g. SortColumnName "Name" stays even when sortColumn is "Id".
            if (string.IsNullOrEmpty(requestSettings.SortColumnName))
            {
                requestSettings.SortColumnName = sortColumn;
                requestSettings.SortType = sortType;
            }
        }

        protected async Task<int> GetCsvExportLimitAsync()
        {
            var maxRecords = await _settingsService.GetCsvExportLimitAsync();
            return maxRecords;
        }

        protected async Task<bool> GetUseCsvExportRecordsLimitAsync()
        {
            var setting = await _settingsService.GetSettingAsync(SettingType.UseCsvExportRecordsLimit);
            // A missing setting, or a value that bool.TryParse rejects, turns the limit on; only
            // text that parses to false, such as "false" or "False", turns it off.
            if (setting == null || !bool.TryParse(setting.Value, out var value))
            {
                return true;
            }

            return value;
        }

        /// <summary>
        /// Merges the two settings into the maxRecords argument of the CSV writers: null means no
        /// cap, otherwise the configured count applies.
        /// </summary>
        protected async Task<int?> GetEffectiveCsvExportLimitAsync()
        {
            var useLimit = await GetUseCsvExportRecordsLimitAsync();
            if (!useLimit)
            {
                return null;
            }

            var maxRecords = await GetCsvExportLimitAsync();
            return maxRecords;
        }

        protected virtual string[] FieldNames()
        {
            // The current action name chooses the header set, so the name of an export action
            // decides which columns are listed.
            var route = this.ControllerContext.RouteData.Values["action"]?.ToString();
            var fields = route == "ExportItemsToCsv" ? DetailsFilterFields : FilterFields;
            return fields.Select(p => p.DisplayName).ToArray();
        }

        protected void PrepareCsvString<T>(
                                            Stream stream,
                                            IEnumerable<T> items,
                                            int? maxRecords = null,
                                            params Func<T, string>[] valueDelegates)
                                            where T : class
        {
            // leaveOpen keeps the caller's stream usable after the writer is disposed; disposing
            // the writer flushes the buffered rows into that stream.
            using (var sw = new StreamWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                sw.WriteLine(FieldNames().Join(";"));

                int counter = 0;
                foreach (var item in items)
                {
                    // The cap is checked before a row is written, so exactly maxRecords data rows
                    // follow the header; maxRecords 0 writes only the header line.
                    if (maxRecords.HasValue && counter >= maxRecords.Value)
                    {
                        break;
                    }

                    var strings = new List<string>();
                    // Values are written in delegate order, so the delegates must match the order
                    // of the header columns from FieldNames.
                    foreach (var d in valueDelegates)
                    {
                        strings.Add(d(item));
                    }

                    sw.WriteLine(strings.ToArray().Join(";"));
                    counter++;
                }
            }
        }

        protected async Task StreamCsvResponseAsync<T>(
                                                    IAsyncEnumerable<T> items,
                                                    CancellationToken cancellationToken,
                                                    int? maxRecords = null,
                                                    params Func<T, string>[] valueDelegates
                                                    )
                                                    where T : class
        {
            // Starting the response sends the status and headers, so the caller must set the
            // content type and any download headers before this call.
            await Response.StartAsync(cancellationToken);

            await using var writer = new StreamWriter(Response.Body, Encoding.UTF8, leaveOpen: true);
            await writer.WriteLineAsync(FieldNames().Join(";").AsMemory(), cancellationToken);

            int counter = 0;
            await foreach (var item in items.WithCancellation(cancellationToken))
            {
                // Stops between rows even when the source itself ignores the token.
                cancellationToken.ThrowIfCancellationRequested();
                if (maxRecords.HasValue && counter >= maxRecords.Value)
                {
                    break;
                }

                await writer.WriteLineAsync(
                    valueDelegates
                        .Select(d => d(item))
                        .ToArray()
                        .Join(";")
                        .AsMemory(),
                    cancellationToken);

                counter++;
                // Sends output to the client every 1000 rows; e.g. 2500 rows flush at rows 1000
                // and 2000, and the final flush below sends the last 500.
                if (counter % 1000 == 0)
                {
                    await writer.FlushAsync(cancellationToken);
                }
            }

            await writer.FlushAsync(cancellationToken);
        }

        protected string GetModelStateErrors()
        {
            var result = new StringBuilder();
            foreach (var r in ModelState.Values)
            {
                foreach (var error in r.Errors)
                {
                    result.Append(error.ErrorMessage);
                }
            }

            return result.ToString();
        }

        /// <summary>
        ///     Получение прав текущего пользователя
        /// </summary>
        protected async Task<bool> CurrentUserHasPermissionAsync(PermissionEnum permission)
            => await _currentUser.HasPermissionAsync(permission);

        /// <summary>
        /// Returns true when the edit form should be read-only. When an access group is given, the
        /// permission is checked for that group; otherwise it is checked as a plain user
        /// permission.
        /// </summary>
        protected async Task<bool> IsDisableEditViewModelAsync(long? accessGroupId, PermissionEnum permissionEnum)
        {
            bool havePermissions;
            if (accessGroupId != null)
            {
                havePermissions = await _currentUser.CheckAccessGroupAsync(accessGroupId, permissionEnum);
            }
            else
            {
                havePermissions = await CurrentUserHasPermissionAsync(permissionEnum);
            }
            return !havePermissions;
        }
        
        protected async Task<List<SelectListItem>> GetAvailableAccessGroupsAsync(long? selectedItemId = null)
        {
            var accessGroups = await _currentUser.ListAvailableGroupsAsync();
            return accessGroups.ToSelectListItemList(selectedItemId);
        }

        /// <summary>
        /// Offers the user's available groups only when the user may set access groups under this
        /// permission; otherwise the list is empty and nothing can be chosen.
        /// </summary>
        protected async Task<List<SelectListItem>> GetAvailableAccessGroupsAsync(PermissionEnum permission, long? selectedItemId = default)
        {
            var hasPermissions = await _currentUser.CanSetAccessGroupsAsync(permission);
            
            if (hasPermissions)
            {
                var accessGroups = await _currentUser.ListAvailableGroupsAsync();
                return accessGroups.ToSelectListItemList(selectedItemId);    
            }

            return [];
        }
    }
}
