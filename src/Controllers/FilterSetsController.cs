/*
 * Saves and deletes named filter sets, scoped to the signed-in user and to the controller each set
 * belongs to. CreateOrUpdate looks for an existing set by name, controller and user. If it finds
 * one with the same Id, it merges the posted items into that tracked entity through UpdateFilters
 * and UpdateFastFilters. If it finds one with a different Id, it rejects the request, and if it
 * finds none, it adds a new set. Each successful path saves first and audits afterwards, so an
 * audit record is written only after its save succeeds.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Master.Data;
using Master.Filters;
using Master.Models;
using Master.Resources;
using Master.Services;
using Master.ViewModels;
using Master.UserAuth;
using Master.UserAuth.Permissions;
using Master.Models.Enums;

namespace Master.Controllers
{
    [Authorize]
    public class FilterSetsController : Controller
    {
        private readonly RobotizationDbContextBase _db;
        private readonly AuditService _auditService;
        private const string SECTION = "FilterSet";

        public FilterSetsController(DbContextInstance dbContextInstance, AuditService auditService)
        {
            _db = dbContextInstance.GetRobotizationDbContext();
            _auditService = auditService;
        }

        [HttpPost]
        public async Task<IActionResult> CreateOrUpdate(FilterSet filterSet)
        {
            // A null or empty name skips the lookup, so such a set is always created as new.
            // Because the lookup includes the current user, two users can each own a set with the
            // same name.
            FilterSet? dbFilterSet = string.IsNullOrEmpty(filterSet.Name) ? null :
                await _db.FilterSets.Include(f => f.FilterSetItems).Include(f => f.FilterSetFastItems).FirstOrDefaultAsync(f => f.Name == filterSet.Name && f.ControllerName == filterSet.ControllerName && f.User == User.Identity.Name);
            if (dbFilterSet != null)
            {
                // A matching Id means the caller is editing this very set. A different Id means
                // the name clashes with another set the same user owns for this controller.
                if (dbFilterSet.Id == filterSet.Id)
                {
                    UpdateFilters(filterSet, dbFilterSet);
                    UpdateFastFilters(filterSet, dbFilterSet);
                    await _db.SaveChangesAsync();
                    await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Update, SECTION, filterSet.Id.ToString(), $"Filter set has been updated", filterSet.Name);
                    return Ok(filterSet.Id);
                }
                else
                {
                    // -1 tells the caller the name is taken; nothing is saved or audited.
                    return Ok(-1);
                }
            }
            await CreateNewFilterSet(filterSet);
            await _db.SaveChangesAsync();
            // Id is read after SaveChangesAsync, because CreateNewFilterSet resets it to 0 so the
            // database can assign the real key.
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Create, SECTION, filterSet.Id.ToString(), $"Filter set has been created", filterSet.Name);
            return Ok(filterSet.Id);
        }

        public async Task<IActionResult> Remove(int filterSetId, string actionSection)
        {
            FilterSet? filterSet = await _db.FilterSets.FirstOrDefaultAsync(f => f.Id == filterSetId);
            // A missing set and a set owned by someone else both get the same BadRequest.
            if (filterSet != null && User.Identity.Name == filterSet.User)
            {
                // The name is captured before removal so it can go into the audit record.
                string filterSetName = filterSet.Name;
                _db.FilterSets.Remove(filterSet);
                await _db.SaveChangesAsync();

                // The audit section comes from the caller's actionSection, not from SECTION.
                await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Delete, actionSection, filterSetId.ToString(), $"Filter Set was deleted", filterSetName);

                return Ok();
            }
            return BadRequest("Wrong FilterSet Id");
        }

        /// <summary>
        /// Merges the posted items into the tracked database items. Posted items with Id 0 are
        /// inserted under the parent, posted items with a known Id get ConditionOperator and Value
        /// copied over, and database items missing from the post are deleted. For example, database
        /// {5,6} and posted {0,5} gives one insert, an update of 5 and a removal of 6. A posted
        /// nonzero Id that is not in the database set is ignored, and a null list deletes every
        /// item.
        /// </summary>
        private void UpdateFilters(FilterSet filterSet, FilterSet dbFilterSet)
        {
            filterSet.FilterSetItems ??= new List<FilterSetItem>();
            List<FilterSetItem> addFilterSetItems = filterSet.FilterSetItems.Where(f => f.Id == 0).ToList();
            addFilterSetItems.ForEach(f => f.FilterSetId = dbFilterSet.Id);
            _db.FilterSetItems.AddRange(addFilterSetItems);
            var updateFilterSetItems = filterSet.FilterSetItems.Except(addFilterSetItems).ToList();
            var updateFilterSetItemsDb = dbFilterSet.FilterSetItems.Where(f => updateFilterSetItems.FirstOrDefault(x => x.Id == f.Id) != null).ToList();
            updateFilterSetItemsDb.ForEach(filterSetItemDb =>
            {
                var filterSetItem = updateFilterSetItems.FirstOrDefault(x => x.Id == filterSetItemDb.Id);
                filterSetItemDb.ConditionOperator = filterSetItem.ConditionOperator;
                filterSetItemDb.Value = filterSetItem.Value;
            });
            // This checks against the whole posted list. New items have Id 0 and never match a
            // stored Id, so only stored items that were left out of the post are removed.
            var removeFilterSetItems = dbFilterSet.FilterSetItems.Where(f => filterSet.FilterSetItems.FirstOrDefault(x => x.Id == f.Id) == null).ToList();
            _db.FilterSetItems.RemoveRange(removeFilterSetItems);
        }

        /// <summary>
        /// Same merge as UpdateFilters, but for fast items only Value is copied on update.
        /// </summary>
        private void UpdateFastFilters(FilterSet filterSet, FilterSet dbFilterSet)
        {
            filterSet.FilterSetFastItems ??= new List<FilterSetFastItem>();
            List<FilterSetFastItem> addFilterSetFastItems = filterSet.FilterSetFastItems.Where(f => f.Id == 0).ToList();
            addFilterSetFastItems.ForEach(f => f.FilterSetId = dbFilterSet.Id);
            _db.FilterSetFastItems.AddRange(addFilterSetFastItems);
            var updateFilterSetFastItems = filterSet.FilterSetFastItems.Except(addFilterSetFastItems).ToList();
            var updateFilterSetFastItemsDb = dbFilterSet.FilterSetFastItems.Where(f => updateFilterSetFastItems.FirstOrDefault(x => x.Id == f.Id) != null).ToList();
            updateFilterSetFastItemsDb.ForEach(filterSetFastItemDb =>
            {
                var filterSetFastItem = updateFilterSetFastItems.FirstOrDefault(x => x.Id == filterSetFastItemDb.Id);
                filterSetFastItemDb.Value = filterSetFastItem.Value;
            });
            var removeFilterSetFastItems = dbFilterSet.FilterSetFastItems.Where(f => filterSet.FilterSetFastItems.FirstOrDefault(x => x.Id == f.Id) == null).ToList();
            _db.FilterSetFastItems.RemoveRange(removeFilterSetFastItems);
        }

        private async Task CreateNewFilterSet(FilterSet filterSet)
        {
            // The Ids of the set and its items are reset so the database assigns them, and the
            // owner always comes from the signed-in user, never from the posted data.
            filterSet.Id = 0;
            filterSet.FilterSetItems?.ToList().ForEach(i => i.Id = 0);
            filterSet.FilterSetFastItems?.ToList().ForEach(i => i.Id = 0);
            filterSet.User = User.Identity.Name;
            // This only stages the insert of the set and its items; the caller's SaveChangesAsync
            // writes them.
            await _db.FilterSets.AddAsync(filterSet);
        }
    }
}
