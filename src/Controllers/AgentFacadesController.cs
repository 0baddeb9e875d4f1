/*
 * Index audits the read and renders an empty grid. List pages agent rows through the facade list
 * service, and ExportToCsv streams every match as CSV under the effective row limit. Details loads
 * one agent, adds its access group name through a separate group lookup, and audits the read with
 * the agent's id and name. The groups service is kept here as well as passed to the base. The
 * localizer is typed on AgentsController, so its strings come from that controller's resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Filters;
using Master.Models.Agents.Request;
using Master.Models.Agents.Response;
using Master.Shared;
using Master.UserAuth.Permissions;
using Master.ViewModels.Agents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;

namespace Master.Controllers
{
    /// <summary>
    /// The read-only agents list of the main menu's Agents entry: every action needs a signed-in
    /// user with the AgentRead permission, the one that opens that menu section.
    /// </summary>
    [Authorize]
    [TypeFilter(typeof(CommonExceptionFilter<AgentFacadesController>))]
    public class AgentFacadesController : AbstractTabulatorController, IPresentationController
    {
        private readonly IAgentFacadeListService _agentFacadeListService;
        private readonly IAgentFacadesService _agentFacadesService;
        private readonly IAccessGroupsService _groupsService;

        protected override Sections Section => Sections.AgentFacades;

        /// <summary>
        /// A new list is built on each read, with localized display names. FullName is the path a
        /// filter refers to, and TypeName picks its kind: String for the agent and access group
        /// names, Collection for the agent groups.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields => new List<FilterTypeDescription>()
        {
            new FilterTypeDescription() { DisplayName = Localizer["Name"], FullName = "Agent.Name", TypeName = "String", EnumNames = Array.Empty<string>()},
            new FilterTypeDescription() { DisplayName = Localizer["AccessGroup"], FullName = "AccessGroup.Name", TypeName = "String"},
            new FilterTypeDescription() { DisplayName = Localizer["AgentGroups"], FullName = "AgentGroups", TypeName = "Collection", EnumNames = Array.Empty<string>()}
        };

        public AgentFacadesController(
            IAgentFacadeListService agentFacadeListService,
            IAgentFacadesService agentFacadesService,
            IStringLocalizer<AgentsController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            IAuditService auditService,
            IAccessGroupsService groupsService,
            ISettingsService settingsService,
            IMasterUser user,
            IMapper mapper) : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, groupsService)
        {
            _agentFacadeListService = agentFacadeListService;
            _agentFacadesService = agentFacadesService;
            _groupsService = groupsService;
        }

        [PermissionAuthorize(PermissionEnum.AgentRead)]
        public async Task<IActionResult> Index()
        {
            // The read is audited before the page renders, even though no rows are loaded yet.
            await AddAuditRecord(LoggableAction.Read);

            // The grid loads its rows later through List, so the page is rendered from an empty
            // set.
            var indexViewModel = PrepareVM(new List<AgentFacadeListItem>().AsQueryable());

            return View(indexViewModel);
        }

        [PermissionAuthorize(PermissionEnum.AgentRead)]
        [HttpPost]
        public async Task<AgentFacadeListResponse> List(AgentFacadeListRequest request)
        {
            var result = await _agentFacadeListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);

            // The whole result goes to the response together with the page size the grid asked
            // for.
            return new AgentFacadeListResponse(result, request.Size);
        }

        [PermissionAuthorize(PermissionEnum.AgentRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(AgentFacadeListRequest request, CancellationToken cancellationToken)
        {
            await AddAuditRecord(LoggableAction.Read, comment: "Agents - export to CSV");

            // The limit is read once, before headers are set, and then applied by the streaming
            // helper.
            var csvExportLimit = await GetEffectiveCsvExportLimitAsync();

            // The headers must come before any row, since they are sent when the body starts.
            Response.Headers.Append("Content-Disposition", "attachment; filename=agents.csv");
            Response.Headers.Append("Content-Type", "text/csv");

            // Every row matching the filters and sorters, in the column order of the agentFacades
            // list (Agent, AccessGroup, AgentGroups); only csvExportLimit caps the row count.
            var itemsStream = _agentFacadeListService.StreamAsync(request.FiltersSet, request.Sorters);
            // An agent with no access group gets an empty cell. Its groups are joined by ", ", so
            // groups "A" and "B" give "A, B", and no groups give an empty string.
            await StreamCsvResponseAsync(itemsStream, cancellationToken, csvExportLimit,
                a => a.Agent.Name,
                a => a.AccessGroup != null ? a.AccessGroup.Name : string.Empty,
                a => string.Join(", ", a.AgentGroups.Select(g => g.Name)));

            // The rows are already written, so no further content is returned.
            return new EmptyResult();
        }

        /// <summary>
        /// An unknown id, or an agent outside the user's access groups, answers 404 through
        /// CommonExceptionFilter.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.AgentRead)]
        public async Task<IActionResult> Details(long id)
        {
            var agent = await _agentFacadesService.GetByAgentIdAsync(id);

            var agentModel = Mapper.Map<AgentFacadeViewModel>(agent);
            // The group name is looked up only when the agent has an AccessGroupId; a group that
            // is not found leaves Group null.
            if (agent.AccessGroupId != null)
            {
                agentModel.Group = (await _groupsService.FindAsync(agent.AccessGroupId.Value))?.Name;
            }

            // The read is audited only after the agent has loaded, so a failed lookup leaves no
            // read record.
            await AddAuditRecord(LoggableAction.Read, agent.Id, $"Agent \"{agent.Name}\" was read", agent.Name);
            return View(agentModel);
        }
    }
}
