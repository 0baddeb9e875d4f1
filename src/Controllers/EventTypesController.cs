/*
 * Serves the admin pages and JSON endpoints for custom event types: a list page whose grid rows
 * come from a separate POST list call, create and edit forms, delete, and an active/inactive
 * toggle. Each action is gated by a permission attribute, and successful paths write an audit
 * entry through the base controller's AddAuditRecord. Writes and single lookups go through
 * ICustomEventTypeService, while the grid data comes from ICustomEventTypeListService. The access
 * group dropdown is rebuilt from IAccessGroupsService whenever a form is shown or redisplayed.
 */
using Asp.Versioning;
using AutoMapper;
using Master.Filters;
using Master.Models.EventHandling;
using Master.Models.EventHandling.Request;
using Master.Shared;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Models;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using Microsoft.Extensions.Localization;

namespace Master.Controllers
{
    /// <summary>
    /// Exceptions escaping any action are handed to CommonExceptionFilter, closed over this
    /// controller type.
    /// </summary>
    [TypeFilter(typeof(CommonExceptionFilter<EventTypesController>))]
    public class EventTypesController(
        IStringLocalizer<EventTypesController> localizer,
        IStringLocalizer<SharedResource> sharedLocalizer,
        IAuditService auditService,
        ISettingsService settingsService,
        IMasterUser user,
        IMapper mapper,
        IAccessGroupsService accessGroupsService,
        ICustomEventTypeService eventTypeService,
        ICustomEventTypeListService customEventTypeListService) : AbstractTabulatorController(
        localizer,
        sharedLocalizer,
        auditService,
        settingsService,
        user,
        mapper,
        accessGroupsService)
    {
        /// <summary>
        /// Only the constructor parameters this class uses directly are kept as fields; the rest
        /// are passed on to AbstractTabulatorController.
        /// </summary>
        private readonly IStringLocalizer<EventTypesController> _localizer = localizer;
        private readonly ICustomEventTypeService _eventTypeService = eventTypeService;
        private readonly IAccessGroupsService _accessGroupsService = accessGroupsService;
        private readonly ICustomEventTypeListService _customEventTypeListService = customEventTypeListService;


        /// <summary>
        /// Overrides consumed by the base tabulator controller to identify this area.
        /// </summary>
        protected override Sections Section => Sections.EventTypes;

        protected override string ControllerName => "EventTypes";

        /// <summary>
        /// The list is built anew on each read, so display names follow the current request UI
        /// culture. Category offers every EventCategory name as its choices, and AccessGroup is
        /// described as a collection filter.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields =>
        [
            new FilterTypeDescription { DisplayName = _localizer["Name"], FullName = "Name", TypeName = "String" },
            new FilterTypeDescription { DisplayName = _localizer["DisplayName"], FullName = "DisplayName", TypeName = "String" },
            new FilterTypeDescription
            {
                DisplayName = _localizer["Category"],
                FullName = "Category",
                TypeName = "Enum",
                EnumNames = Enum.GetNames<EventCategory>()
            },
            new FilterTypeDescription { DisplayName = _localizer["AccessGroup"], FullName = "AccessGroup", TypeName = "Collection" }
        ];

        #region Actions

        [PermissionAuthorize(PermissionEnum.EventTypesListView)]
        public async Task<IActionResult> Index()
        {
            await AddAuditRecord(LoggableAction.Show);

            // The page model is prepared from an empty sequence; the grid's rows arrive afterwards
            // through the List action.
            IndexViewModel<IndexViewModel> vm = PrepareVM(new List<IndexViewModel>().AsQueryable());

            return View(vm);
        }

        [PermissionAuthorize(PermissionEnum.EventTypesListView)]
        [HttpPost]
        public async Task<IActionResult> List(EventTypeListRequest request)
        {
            // Audited with no record id and empty description and name, since a list call concerns
            // no single event type.
            await AddAuditRecord(LoggableAction.Show, null, "", "");

            // Paging and filtering are delegated to the list service; CancellationToken.None means
            // a client disconnect does not stop the query.
            var listResult = await _customEventTypeListService.ListAsync(
                request.FiltersSet,
                request.Sorters,
                request.Skip,
                request.Take,
                CancellationToken.None);

            // The grid expects this shape: the current page under data and the unpaged count under
            // total, e.g. 10 items with a total of 57.
            return Ok(new
            {
                data = listResult.Items,
                total = listResult.Total
            });
        }

        [PermissionAuthorize(PermissionEnum.EventTypesCreate)]
        public async Task<IActionResult> Create()
        {
            await AddAuditRecord(LoggableAction.Show, null, "Open create page", "");

            var accessGroups = await _accessGroupsService.ListAsync();

            // New event types default to active; each access group key becomes the option value as
            // a string.
            EventTypeInputModel vm = new()
            {
                IsActive = true,
                AccessGroupsList = accessGroups.Select(g => new SelectListItem
                {
                    Value = g.Key.ToString(),
                    Text = g.Value
                }).ToList(),
            };

            return View(vm);
        }

        [PermissionAuthorize(PermissionEnum.EventTypesCreate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(EventTypeInputModel model)
        {
            // The dropdown options are not posted back, so they must be reloaded before the form
            // can be shown again.
            if (!ModelState.IsValid)
            {
                var accessGroups = await _accessGroupsService.ListAsync();
                model.AccessGroupsList = accessGroups.Select(g => new SelectListItem
                {
                    Value = g.Key.ToString(),
                    Text = g.Value
                }).ToList();
                return View(model);
            }

            // Category is always set to External here, whatever the form holds.
            var newModel = new CustomEventTypeModelNew
            {
                Name = model.Name,
                DisplayName = model.DisplayName,
                Description = model.Description,
                Category = EventCategory.External,
                DataSchema = model.DataSchema,
                IsActive = model.IsActive,
                AccessGroupId = model.AccessGroupId
            };

            var created = await _eventTypeService.CreateAsync(newModel);

            // The audit entry uses the id and name returned by the service after creation.
            await AddAuditRecord(LoggableAction.Save, created.Id, $"Custom event type '{created.Name}' created", created.Name);

            return RedirectToAction(nameof(Index));
        }

        [PermissionAuthorize(PermissionEnum.EventTypesEdit)]
        public async Task<IActionResult> Edit(long id)
        {
            var eventType = await _eventTypeService.GetByIdAsync(id);
            // A missing id returns 404 before any audit entry is written.
            if (eventType == null) return NotFound();

            await AddAuditRecord(LoggableAction.Show, id, "Open edit page", eventType.Name);

            var accessGroups = await _accessGroupsService.ListAsync();

            // The option matching the stored AccessGroupId is marked Selected so the form opens on
            // the current group.
            EventTypeInputModel vm = new()
            {
                Id = eventType.Id,
                Name = eventType.Name,
                DisplayName = eventType.DisplayName,
                Description = eventType.Description,
                DataSchema = eventType.DataSchema,
                IsActive = eventType.IsActive,
                AccessGroupId = eventType.AccessGroupId,
                AccessGroupsList = accessGroups.Select(g => new SelectListItem
                {
                    Value = g.Key.ToString(),
                    Text = g.Value,
                    Selected = g.Key == eventType.AccessGroupId
                }).ToList()
            };

            return View(vm);
        }

        [PermissionAuthorize(PermissionEnum.EventTypesEdit)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(long id, EventTypeInputModel model)
        {
            // The route id and the posted model id must agree; otherwise the request is rejected
            // before validation.
            if (id != model.Id) return BadRequest();

            if (!ModelState.IsValid)
            {
                // Same reload as in Create: options are lost on post and must be rebuilt for the
                // redisplayed form.
                var accessGroups = await _accessGroupsService.ListAsync();
                model.AccessGroupsList = accessGroups.Select(g => new SelectListItem
                {
                    Value = g.Key.ToString(),
                    Text = g.Value
                }).ToList();
                return View(model);
            }

            // The stored entity is fetched and updated field by field, so Category and any other
            // unlisted fields keep their stored values.
            var eventType = await _eventTypeService.GetByIdAsync(id);
            if (eventType == null) return NotFound();

            eventType.Name = model.Name;
            eventType.DisplayName = model.DisplayName;
            eventType.Description = model.Description;
            eventType.DataSchema = model.DataSchema;
            eventType.IsActive = model.IsActive;
            eventType.AccessGroupId = model.AccessGroupId;

            await _eventTypeService.UpdateAsync(eventType);

            // The audit message uses the new name, since the fields were already overwritten.
            await AddAuditRecord(LoggableAction.Modified, eventType.Id, $"Custom event type '{eventType.Name}' updated", eventType.Name);

            return RedirectToAction(nameof(Index));
        }

        [PermissionAuthorize(PermissionEnum.EventTypesDelete)]
        [HttpPost]
        public async Task<IActionResult> Delete(long id)
        {
            // Looked up first so a missing id gives 404 and the name is still available for the
            // audit entry after deletion.
            var eventType = await _eventTypeService.GetByIdAsync(id);
            if (eventType == null) return NotFound();

            await _eventTypeService.DeleteAsync(id);

            await AddAuditRecord(LoggableAction.Deleted, id, $"Custom event type '{eventType.Name}' deleted", eventType.Name);

            return Ok(new { success = true });
        }

        [PermissionAuthorize(PermissionEnum.EventTypesEdit)]
        [HttpPost]
        public async Task<IActionResult> ToggleStatus(long id)
        {
            var eventType = await _eventTypeService.GetByIdAsync(id);
            if (eventType == null) return NotFound();

            // The stored flag is inverted, e.g. an active type becomes inactive, and the whole
            // entity is saved back.
            eventType.IsActive = !eventType.IsActive;
            await _eventTypeService.UpdateAsync(eventType);

            await AddAuditRecord(LoggableAction.Modified, id, $"Custom event type '{eventType.Name}' status changed to {(eventType.IsActive ? "Active" : "Inactive")}", eventType.Name);

            // The client receives the new state, so true means the type is now active.
            return Ok(new { status = eventType.IsActive });
        }

        #endregion
    }
}
