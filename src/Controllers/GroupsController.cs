/*
 * Serves the admin pages for groups: a filtered and paged list, CSV export, create, edit and
 * delete. Each action is gated by a permission attribute and writes an audit record under the
 * Groups section. The list and the export run through base-class helpers, and FilterFields
 * declares Name and Description as the string columns users can filter on. Deleting a group also
 * removes its id from every user's groups claim before the deletion is saved. Invalid form posts
 * are audited with the validation messages joined together.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Master.Data;
using Master.Filters;
using Master.Helpers;
using Master.Models;
using Master.Resources;
using Master.Services;
using Master.Services.Extensions;
using Master.ViewModels;
using Master.UserAuth;
using Master.UserAuth.Permissions;
using System.Text;
using Master.Models.Enums;

namespace Master.Controllers
{
    public class GroupsController : AbstractTableController
    {
        /// <summary>
        /// Matches SECTION, so filter sets saved from this page are stored and listed under
        /// "Groups".
        /// </summary>
        protected override string ControllerName => SECTION;

        protected override string[] Fields => new string[] { };

        /// <summary>
        /// Built fresh on each read, so display names follow the current request's culture, while
        /// FullName and TypeName stay fixed.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields
        {
            get
            {
                var res = new List<FilterTypeDescription>();
                res.Add(new FilterTypeDescription { DisplayName = _localizer["Name"], FullName = "Name", TypeName = "String" });
                res.Add(new FilterTypeDescription { DisplayName = _localizer["Description"], FullName = "Description", TypeName = "String" });
                return res;
            }
        }

        private readonly UserManager<IdentityUser> _userManager;
        private readonly AuditService _auditService;
        private readonly IStringLocalizer<GroupsController> _localizer;
        private const string SECTION = "Groups";

        public GroupsController(DbContextInstance dbInstance, UserManager<IdentityUser> userManager, AuditService auditService, IStringLocalizer<GroupsController> localizer)
        {
            _db = dbInstance.GetRobotizationDbContext();
            _userManager = userManager;
            _auditService = auditService;
            _localizer = localizer;
        }

        [PermissionAuthorize(PermissionEnum.AdminGroupsRead)]
        public async Task<ActionResult> Index(int filterSetId = 0)
        {
            // Every visit to the list is audited as a read before any filtering happens.
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION);
            RequestSettings requestSettings = HttpContext.GetRequestSettings();
            FilterSet filterSet = requestSettings.FilterSet;
            // A saved set replaces the request's filter set only if the current user owns it;
            // otherwise filterSet becomes null and the filter ViewData entries are null.
            if (filterSetId != 0)
            {
                filterSet = await _db.FilterSets.Include(f => f.FilterSetItems).Include(f => f.FilterSetFastItems).FirstOrDefaultAsync(f => f.Id == filterSetId && f.User == User.Identity.Name);
            }
            // Sorting defaults to the Id column when the request names none.
            requestSettings.SortColumnName = !string.IsNullOrEmpty(requestSettings.SortColumnName) ? requestSettings.SortColumnName : "Id";
            // The dropdown offers only the current user's sets for this controller.
            ViewData["filterSets"] = await _db.FilterSets.Where(f => f.User == User.Identity.Name && f.ControllerName == ControllerName).ToListAsync();
            ViewData["filters"] = filterSet?.FilterSetItems;
            ViewData["fastFilters"] = filterSet?.FilterSetFastItems;
            var indexVM = PrepareVM(_db.Groups, requestSettings.SortColumnName, requestSettings.SortType,
                requestSettings.PageNumber, filterSet);
            return View(indexVM);
        }

        [PermissionAuthorize(PermissionEnum.AdminGroupsRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(FilterSet filterSet, List<FilterSetItem> filterSetItems, List<FilterSetFastItem> filterSetFastItems, string sortColumnName, SortType sortType = SortType.Asc)
        {
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, SECTION, null, "Groups - export to CSV");
            // The items are bound as separate form lists and attached to the set, so the export
            // filters the same way the list does.
            filterSet.FilterSetItems = filterSetItems;
            filterSet.FilterSetFastItems = filterSetFastItems;
            // The whole filtered result is loaded before the limit check. For example, with a
            // limit of 1000, a result of 1001 rows returns BadRequest with the limit appended to
            // the message.
            List<Group> items = FilterAndSortItems(_db.Groups, sortColumnName, sortType, filterSet).ToList();
            int limit = await GetCsvExportLimitAsync();
            if (items.Count > limit)
            {
                return BadRequest($"{ValidationMessages.CsvExportLimitExceededMessage} {limit}");
            }
            // Each function gives one CSV column, in order: Name, then Description.
            string fileAsCsvString = PrepairCsvString(items,
                new Func<Group, string>[]
                {
                    g => g.Name,
                    g => g.Description
                });
            // Encoding.UTF8.GetBytes writes no byte-order mark.
            return File(Encoding.UTF8.GetBytes(fileAsCsvString), "text/csv");
        }

        [PermissionAuthorize(PermissionEnum.AdminGroupsCreate)]
        public IActionResult Create()
        {
            return View(new Group());
        }
        
        [PermissionAuthorize(PermissionEnum.AdminGroupsCreate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(Group group)
        {
            if (ModelState.IsValid)
            {
                // The Id is generated on save, so the audit record below can include it.
                _db.Add(group);
                await _db.SaveChangesAsync();

                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Create, SECTION, group.Id.ToString(), "Group has been created", group.Name);

                return RedirectToAction(nameof(Index));
            }
            else
            {
                var errors = "";
                foreach (var state in ModelState.Values)
                {
                    foreach (var error in state.Errors)
                    {
                        // Messages are concatenated with no separator between them.
                        errors += error.ErrorMessage;
                    }
                }
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Create, SECTION, null, errors);
            }

            return View(group);
        }

        [PermissionAuthorize(PermissionEnum.AdminGroupsRead)]
        public async Task<IActionResult> Edit(int id)
        {
            var group = await _db.Groups.FindAsync(id);
            if (group == null)
            {
                return NotFound();
            }
            // Users with read permission can open the page; the form is shown disabled when they
            // lack update permission, which is checked by the enum's name.
            ViewBag.IsDisabled = !User.HasPermission(PermissionEnum.AdminGroupsUpdate.ToString());
            return View(group);
        }

        [PermissionAuthorize(PermissionEnum.AdminGroupsUpdate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(Group group)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    // Loads the tracked row and copies only Name and Description onto it, so other
                    // posted fields never reach the database.
                    var groupFromDb = await _db.Groups.FindAsync(group.Id);
                    if (groupFromDb == null)
                    {
                        return NotFound();
                    }
                    // Each changed field is appended after a <br>. For example, renaming to "B"
                    // gives: Group has been edited<br>"Name" changed to "B".
                    string auditMessage = "Group has been edited";
                    if (groupFromDb.Name != group.Name)
                    {
                        auditMessage += $"<br>\"Name\" changed to \"{group.Name}\"";
                    }
                    if (groupFromDb.Description != group.Description)
                    {
                        auditMessage += $"<br>\"Description\" changed to \"{group.Description}\"";
                    }

                    groupFromDb.Name = group.Name;
                    groupFromDb.Description = group.Description;

                    _db.Update(groupFromDb);
                    await _db.SaveChangesAsync();

                    await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Update, SECTION, group.Id.ToString(), auditMessage, group.Name);
                }
                catch (DbUpdateConcurrencyException ex)
                {
                    // On a concurrency conflict the message is audited first. A group that has
                    // since vanished returns NotFound; otherwise the exception is rethrown.
                    await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Update, SECTION, group.Id.ToString(), ex.Message, group.Name);
                    var grp = await _db.Groups.FindAsync(group.Id);
                    if (grp == null)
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
            else
            {
                var errors = "";
                foreach (var state in ModelState.Values)
                {
                    foreach (var error in state.Errors)
                    {
                        errors += error.ErrorMessage;
                    }
                }
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Update, SECTION, group.Id.ToString(), errors, group.Name);
            }
            // An invalid edit redirects to the list instead of showing the form again, so its
            // validation messages reach only the audit record.
            return RedirectToAction(nameof(Index));
        }

        [PermissionAuthorize(PermissionEnum.AdminGroupsDelete)]
        public async Task<IActionResult> Delete(int id)
        {
            // GET only shows the confirmation page; the POST below does the deletion.
            var group = await _db.Groups.FindAsync(id);
            if (group == null)
            {
                return NotFound();
            }

            return View(group);
        }

        [PermissionAuthorize(PermissionEnum.AdminGroupsDelete)]
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(int id)
        {
            var sourceData = await _db.Groups.FindAsync(id);
            if (sourceData == null)
            {
                return NotFound();
            }
            try
            {
                // The removal is only staged here and is committed by SaveChangesAsync after the
                // claims loop.
                _db.Groups.Remove(sourceData);

                // Every user is loaded and checked, so this loop grows with the number of users.
                IdentityUser[] users = await _userManager.Users.ToArrayAsync();
                foreach (var user in users)
                {
                    UserClaimsHelper claimsHelper = new UserClaimsHelper(_userManager, user);
                    var rawGroupsClaim = await claimsHelper.GetGroupsClaim();
                    // Only users whose groups claim holds this id get their claim rewritten.
                    if (rawGroupsClaim.Contains(id))
                    {
                        rawGroupsClaim.Remove(id);
                        await claimsHelper.UpdateGroupsClaim(rawGroupsClaim);
                    }
                };
                await _db.SaveChangesAsync();

                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, SECTION, sourceData.Id.ToString(), "Group has been deleted", sourceData.Name);

                return RedirectToAction(nameof(Index));
            }
            catch (DbUpdateException ex)
            {
                // A failed save is audited with the exception message, and the Index view is
                // returned without a model.
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, SECTION, sourceData.Id.ToString(), ex.Message, sourceData.Name);
                return View("Index");
            }
        }

    }
}
