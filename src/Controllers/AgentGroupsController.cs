/*
 * Serves the agent group pages: a listing, create, edit and delete, each guarded by a permission
 * attribute, with audit records written through the base class after Index loads and after each
 * successful change. Index renders the page with no rows, and the table data is fetched by posting
 * to List, which hands filters, sorters, paging and the client's time zone offset to the service.
 * Create and Edit map their view models to AgentGroup and redirect to Index on success. Deletion
 * is refused while agents are still bound to the group: the POST redirects back to the GET
 * confirmation page with the error and the bound agents passed as JSON.
 */
using Master.Models.Tasks.Request;
using Master.Services;
using Master.Shared;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using System.Text.Json;

namespace Master.Controllers;

public class AgentGroupsController : AbstractTabulatorController
{
    private readonly IAgentGroupsService _agentGroupsService;
    private readonly ILogger<AgentGroupsController> _logger;
    private readonly IAccessGroupsService _accessGroupsService;

    protected override Sections Section => Sections.AgentGroup;

    public AgentGroupsController(IAgentGroupsService agentGroupsService, IStringLocalizer<SharedResource> localizer,
        IStringLocalizer<SharedResource> sharedLocalizer, IAuditService auditService, ISettingsService settingsService,
        ILogger<AgentGroupsController> logger, AutoMapper.IMapper mapper, IMasterUser user, IAccessGroupsService accessGroupsService) 
        : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
    {
        _agentGroupsService = agentGroupsService;
        _logger = logger;
        _accessGroupsService = accessGroupsService;
    }

    [PermissionAuthorize(PermissionEnum.ViewAgentGroupsSettings)]
    public async Task<IActionResult> Index()
    {
        await AddAuditRecord(LoggableAction.Show);
        // Rows are not loaded here; the view gets an empty queryable and its table data comes from
        // List.
        return View(PrepareVM(new List<AgentGroupListItem>().AsQueryable()));
    }

    [PermissionAuthorize(PermissionEnum.ViewAgentGroupsSettings)]
    [HttpPost]
    public async Task<AgentGroupsListResponse> List(AgentGroupsListRequest request)
    {
        try
        {
            // The client's time zone offset is passed to the service together with the filters and
            // sorters.
            var timeZoneOffset = HttpContext.GetRequestSettings().ClientTimeZoneOffset;
            var items = await _agentGroupsService.ListAsync(request.FiltersSet, request.Sorters, timeZoneOffset, request.Skip, request.Take);
            // Skip and Take only shape the query; Size is echoed back with the total count.
            return new AgentGroupsListResponse(items.Items, items.Total, request.Size);
        }
        catch (Exception e)
        {
            // The full exception text is logged, and the bare throw rethrows with the original
            // stack trace so the caller still sees the failure.
            _logger.LogError(e.ToString());
            throw;
        }
    }

    [PermissionAuthorize(PermissionEnum.CreateAgentGroup)]
    public IActionResult Create()
    {
        var vm = new AgentGroupViewModelCreate();
        return View(vm);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.CreateAgentGroup)]
    public async Task<IActionResult> Create(AgentGroupViewModelCreate model)
    {
        if (ModelState.IsValid)
        {
            var group = await _agentGroupsService.CreateAsync(Mapper.Map<AgentGroup>(model));
            // The audit entry uses the Id returned by the service, since the posted model has none
            // yet.
            await AddAuditRecord(LoggableAction.Added, group.Id);
            return RedirectToAction(nameof(Index));
        }

        // On validation failure nothing is saved or audited, and the form is shown again with the
        // posted values.
        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.EditAgentGroup)]
    public async Task<IActionResult> Edit(int id)
    {
        var group = await _agentGroupsService.GetByIdAsync(id);
        var vm = Mapper.Map<AgentGroupViewModelEdit>(group);
        return View(vm);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.EditAgentGroup)]
    public async Task<IActionResult> Edit(AgentGroupViewModelEdit model)
    {
        if (ModelState.IsValid)
        {
            await _agentGroupsService.UpdateAsync(Mapper.Map<AgentGroup>(model));
            await AddAuditRecord(LoggableAction.Modified, model.Id);
            return RedirectToAction(nameof(Index));
        }

        return View(model);
    }

    [HttpGet]
    [PermissionAuthorize(PermissionEnum.DeleteAgentGroup)]
    public async Task<IActionResult> Delete(int id, string? message = null, string? bindedAgentsJson = null)
    {
        var agentGroup = await _agentGroupsService.GetByIdAsync(id);
        var viewModel = this.Mapper.Map<AgentGroupViewModelDelete>(agentGroup);
        if (!String.IsNullOrEmpty(message))
            this.ViewBag.ErrorMessage = message;
        if (!String.IsNullOrEmpty(bindedAgentsJson))
            this.ViewBag.BindedAgentsJson = JsonSerializer.Deserialize<Dictionary<int, string>>(bindedAgentsJson);

        return View(viewModel);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.DeleteAgentGroup)]
    public async Task<IActionResult> Delete(AgentGroupViewModelDelete model)
    {
        var agentGroup = await _agentGroupsService.GetByIdAsync(model.Id);
        var bindedAgents = await this._agentGroupsService.GetBindedAgentsAsync(agentGroup.Id);
        // Any bound agent blocks deletion.
        if(bindedAgents.Count > 0)
        {
            // The localized message and the bound agents travel in the redirect's query string to
            // the GET Delete action, which shows them.
            return RedirectToAction(nameof(Delete), new { id = agentGroup.Id, message = Localizer["DeleteAgentGroup"], bindedAgentsJson = JsonSerializer.Serialize(bindedAgents) });
        }

        await _agentGroupsService.DeleteAsync(agentGroup.Id);
        // The name comes from the entity loaded before deletion, so it is still available for the
        // audit entry.
        await AddAuditRecord(LoggableAction.Deleted, agentGroup.Id, "Agent group was deleted successfully", agentGroup.Name);

        return RedirectToAction(nameof(Index));
    }
}
