/*
 * Serves the pages and AJAX endpoints for managing agents. These cover a filtered list with CSV
 * export, create, edit and delete forms, diagnostic pages, disconnecting an agent, and exchanging
 * an agent's machine key for a bearer token. Reads and writes go through the injected agent, list
 * and facade services, while the base tabulator controller supplies audit logging, settings, the
 * current user, the mapper and the filter metadata declared here. Create, edit and delete check
 * the user's rights on the agent's access group, when one is set, before changing data, and they
 * record the outcome in the audit log. When a POST form fails, the select lists are rebuilt from
 * the services, because a browser posts back only the chosen values and not the option lists.
 */
using System.Globalization;
using System.Text.Json;
using AutoMapper;
using FluentValidation;
using Master.Extensions;
using Master.Filters;
using Master.Models.Agents.Request;
using Master.Models.Agents.Response;
using Master.Services.Presentation;
using Master.UserAuth.Permissions;
using Master.ViewModels.Agents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Shared;

namespace Master.Controllers
{
    /// <summary>
    /// Every action requires a signed-in user unless it allows anonymous access itself. Exceptions
    /// that escape an action are handled by the exception filter typed on this controller.
    /// </summary>
    [Authorize]
    [TypeFilter(typeof(CommonExceptionFilter<AgentsController>))]
    public class AgentsController : AbstractTabulatorController, IPresentationController
    {
        private readonly IAgentsService _agentsService;
        private readonly IAgentListService _agentListService;
        private readonly IAgentFacadesService _agentFacadesService;
        private readonly IAgentGroupsService _agentGroupsService;

        private readonly IAgentConnectionsService _agentConnectionsService;
        private readonly IAgentDiagnosticsService _agentDiagnosticsService;
        private readonly IAccessGroupsService _accessGroupsService;
        /// <summary>
        /// The same localizer is also passed to the base class. This field serves the messages
        /// raised directly in this controller.
        /// </summary>
        private readonly IStringLocalizer<AgentsController> _localizer;
        private readonly ISelectListService _selectListService;
        private readonly ICredentialManager _credentialManager;
        private readonly IIdentityService _identityService;
        /// <summary>
        /// These validators are run explicitly inside the POST actions. Their failures are copied
        /// into ModelState, so they stop a save the same way model-binding errors do.
        /// </summary>
        private readonly IValidator<AgentViewModelCreate> _agentCreateValidator;
        private readonly IValidator<AgentViewModelEdit> _agentEditValidator;
        private readonly IRobotNotificationService _robotNotificationService;

        protected override Sections Section => Sections.Agents;

        /// <summary>
        /// The list is rebuilt on every access, so display names follow the localizer for the
        /// current request's culture. FullName values are property paths into the list items,
        /// matching the Agent.Name, Host.Name, Description and AgentGroups members read by the CSV
        /// export. Host appears twice under the same label: once as a Collection filter on the host
        /// itself and once as a String filter on its Name.
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields => new List<FilterTypeDescription>
            {
                new() { DisplayName = _localizer["Name"], FullName = "Agent.Name", TypeName = "String", EnumNames = Array.Empty<string>() },
                new() { DisplayName = _localizer["Host"], FullName = "Host", TypeName = "Collection", EnumNames = Array.Empty<string>() },
                new() { DisplayName = _localizer["Host"], FullName = "Host.Name", TypeName = "String" },
                new() { DisplayName = _localizer["Description"], FullName = "Description", TypeName = "String" },
                new() { DisplayName = _localizer["AgentGroups"], FullName = "AgentGroups", TypeName = "Collection", EnumNames = Array.Empty<string>() }
                
            };

        /// <summary>
        /// Dependencies shared with the base class (localizers, audit, settings, user, mapper and
        /// access groups) are passed up. The rest are stored for the actions here. The access group
        /// service is both passed to the base and kept locally.
        /// </summary>
        public AgentsController(
            IAgentsService agentsService,
            IAgentListService agentListService,
            IAgentFacadesService agentFacadesService,
            IAgentGroupsService agentGroupsService,
            IAgentConnectionsService agentConnectionsService,
            IAgentDiagnosticsService agentDiagnosticsService,
            IAccessGroupsService groupsService,
            ISettingsService settingsService,
            IStringLocalizer<AgentsController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            IAuditService auditService,
            ICredentialManager credentialManager,
            ISelectListService selectListService,
            IIdentityService identityService,
            IRobotNotificationService robotNotificationService,
            IMasterUser user,
            IMapper mapper,
            IValidator<AgentViewModelCreate> agentCreateValidator,
            IValidator<AgentViewModelEdit> agentEditValidator) : base(
            localizer,
            sharedLocalizer,
            auditService,
            settingsService,
            user,
            mapper,
            groupsService)
        {
            _agentsService = agentsService;
            _agentListService = agentListService;
            _agentFacadesService = agentFacadesService;
            _agentGroupsService = agentGroupsService;
            _agentConnectionsService = agentConnectionsService;
            _agentDiagnosticsService = agentDiagnosticsService;
            _accessGroupsService = groupsService;
            _localizer = localizer;
            _credentialManager = credentialManager;
            _selectListService = selectListService;
            _identityService = identityService;
            _robotNotificationService = robotNotificationService;
            _agentCreateValidator = agentCreateValidator;
            _agentEditValidator = agentEditValidator;
        }

        /// <summary>
        /// Exchanges an agent's machine key for a bearer token. AllowAnonymous lets agents call it
        /// before they hold any token, so the checks below run in this order: maintenance mode
        /// first, then key format, then identity lookup.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [AllowAnonymous]
        [HttpPost("/token")]
        public async Task<IActionResult> Token([FromForm] string machineKey)
        {
            // Emergency maintenance mode is checked first, so no token is issued during it,
            // whatever key is sent.
            var maintenanceMode = await _settingsService.GetMaintenanceModeAsync();
                
            if (maintenanceMode.IsEmergencyModeActivated())
                return Unauthorized(_localizer["MaintenanceModeError"].Value);
            
            // A key that does not parse as a GUID gets 400 before any lookup. For example, "abc"
            // fails, while 32 hex digits with or without dashes parse.
            if (!Guid.TryParse(machineKey, out var machineKeyGuid))
                return BadRequest("The machine's format is unexpected");

            var agent = await _agentListService.GetByKeyAsync(machineKeyGuid);
            // The agent found by key is handed to the identity service, which decides whether an
            // identity exists for it.
            var ident = _identityService.GetAgentIdentity(agent);

            // A missing identity is answered with 401 and the localized invalid-key message
            // instead of a token.
            if (ident == null)
                return Unauthorized(_localizer["InvalidMachineKey"].Value);

            var token = _identityService.BuildTokenByClaims(ident);
            
            // Serialized as a JSON object with properties token and username, the latter taken
            // from the identity's Name.
            var response = new { token, username = ident.Name };

            return Json(response);
        }

        /// <summary>
        /// Renders the page from an empty query, so the view receives filter and layout data but no
        /// agent rows. Rows are served by the List action.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.AgentsRead)]
        public async Task<IActionResult> Index()
        {
            await AddAuditRecord(LoggableAction.IndexPageAccess);

            var viewModel = PrepareVM(new List<AgentListItem>().AsQueryable());
            // Tells the view whether the user holds Execute, the permission that Disconnect
            // requires.
            ViewData["userCanExecute"] = await _currentUser.HasPermissionAsync(PermissionEnum.Execute);

            return View(viewModel);
        }

        /// <summary>
        /// Returns one page of agents. Filters, sorters, skip and take from the request are handed
        /// to the list service, and request.Size is passed into the response together with the
        /// items.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.AgentsRead)]
        [HttpPost]
        public async Task<AgentListResponse> List(AgentListRequest request)
        {
            var items = await _agentListService.ListAsync(request.FiltersSet, request.Sorters,request.Skip, request.Take);

            return new AgentListResponse(items, request.Size);
        }

        /// <summary>
        /// Writes CSV directly to the response body instead of returning a file result, which is
        /// why it ends with an EmptyResult.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.AgentsRead)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(AgentListRequest request, CancellationToken cancellationToken)
        {
            await AddAuditRecord(LoggableAction.IndexPageAccess, comment: "Agents - export to CSV");
            
            // The row cap comes from the base class's effective export limit and is applied by the
            // streaming helper.
            var defaultExportLimit = await GetEffectiveCsvExportLimitAsync();
            
            // Headers are appended before streaming begins, because once the body starts to be
            // written they can no longer be changed.
            Response.Headers.Append("Content-Disposition", "attachment; filename=agents.csv");
            Response.Headers.Append("Content-Type", "text/csv");
        
            // Columns follow the selector order: name, host name, description, group names,
            // created and modified time. Line breaks are removed from descriptions so each stays
            // on one line, and a missing host or modified time becomes an empty cell. Group names
            // are joined with ", ", so groups A and B give "A, B". Times use dd.MM.yyyy HH:mm:ss
            // with the invariant culture, so the output does not change with the user's locale.
            await StreamCsvResponseAsync<AgentListItem>(
                _agentListService.StreamAsync(request.FiltersSet, request.Sorters),
                cancellationToken,
                defaultExportLimit,
                a => a.Agent.Name,
                a => a.Host != null ? a.Host.Name : string.Empty,
                a => a.Description?.ReplaceLineEndings("") ?? string.Empty,
                a => string.Join(", ", a.AgentGroups.Select(s => s.Name)),
                a => a.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                a => a.ModifiedOn.HasValue ? a.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty
            );
            
            return new EmptyResult();
        }

        [PermissionAuthorize(PermissionEnum.AgentsCreate)]
        public async Task<IActionResult> Create()
        {
            // Non-admins are offered only the groups in which they hold AgentsCreate. This matches
            // the check in the POST, which would otherwise answer Forbid for another group.
            var accessGroups = await _accessGroupsService.ListAsync();
            
            if (!_currentUser.IsAdmin)
            {
                var userAccessGroupIds = await _currentUser.GetAccessGroupIdsAsync(PermissionEnum.AgentsCreate);
                accessGroups = accessGroups.Where(w => userAccessGroupIds.Contains(w.Key)).ToDictionary();
            }
            
            // The notification list holds every NotificationStatus value, with the enum name as
            // text and its integer as value, and none preselected.
            var agentModel = new AgentViewModelCreate
            {
                AccessGroupsList = accessGroups.ToSelectListItemList(),
                AgentGroupsList = (await _agentGroupsService.GetAllAsync())
                    .Select(s => new SelectListItem
                    {
                        Value = s.Id.ToString(),
                        Text = s.Name
                    }).ToList(),
                NotificationStatusesList = Enum.GetValues(typeof(NotificationStatus))
                    .Cast<NotificationStatus>()
                    .Select(v => new SelectListItem
                    {
                        Text = v.ToString(),
                        Value = ((int) v).ToString(),
                        Selected = false
                    }).ToList(),
                IsRobotErrorNotificationUsed = await _robotNotificationService.IsErrorNotificationEnabledAsync()
            };
            
            // Stale credential information is shown as an error on Agent.Password when the form
            // first opens, before anything is submitted.
            if (!await _credentialManager.CredentialInfoIsUpToDate())
            {
                ModelState.AddModelError("Agent.Password", _localizer["CredentialInfoIsNotUpToDate"]);
            }
            
            ViewData["HostsList"] = new SelectList(await _selectListService.ListHosts(), "Value", "Text");

            return View(agentModel);
        }

        [PermissionAuthorize(PermissionEnum.AgentsCreate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(AgentViewModelCreate agentInput)
        {
            // Credential freshness matters only when the agent is created with a credential. The
            // empty key makes this a form-level message.
            if (agentInput.WithCredential && !await _credentialManager.CredentialInfoIsUpToDate())
            {
                ModelState.AddModelError("", _localizer["CredentialInfoIsNotUpToDate"]);
            }
            
            var validationResult = await _agentCreateValidator.ValidateAsync(agentInput);
            if (!validationResult.IsValid) 
            {
                foreach (var failure in validationResult.Errors) 
                {
                    ModelState.AddModelError(failure.PropertyName, failure.ErrorMessage);
                }
            }

            // Binding errors, the credential check and the validator all feed ModelState, so any
            // one of them sends the request to the redisplay path below.
            if (ModelState.IsValid)
            {
                // A chosen access group must be one the user may create agents in. With no group
                // chosen, the check is skipped.
                if (agentInput.AccessGroupId is { } && !await _currentUser.CheckAccessGroupAsync(agentInput.AccessGroupId, PermissionEnum.AgentsCreate))
                {
                    return Forbid();
                }

                var agentModel = Mapper.Map<AgentModelNew>(agentInput);
                try
                {
                    var id = await _agentListService.CreateAsync(agentModel);
                    // The audit entry records the new id and a description of the selected group.
                    // GetSelectedGroupString receives null when no group was chosen.
                    await AddAuditRecord(
                        LoggableAction.CreateAction,
                        id,
                        "Agent was created successfully. " + GetSelectedGroupString(agentInput.AccessGroupId.HasValue ? await _accessGroupsService.FindAsync(agentInput.AccessGroupId.Value) : null),
                        agentModel.Name);

                    return RedirectToAction(nameof(Index));
                }
                catch (DbUpdateException exc)
                {
                    // A database update failure becomes a form-level error, and the request falls
                    // through to redisplay the posted values.
                    ModelState.AddModelError(
                        string.Empty,
                        _localizer["DbUpdateExceptionMessage"]);
                }
            }
            
            // The same AgentsCreate filter as the GET is applied, so the redisplayed form offers
            // the same choices. The posted group is preselected.
            var accessGroups = await _accessGroupsService.ListAsync();

            if (!_currentUser.IsAdmin)
            {
                var userAccessGroupIds = await _currentUser.GetAccessGroupIdsAsync(PermissionEnum.AgentsCreate);
                accessGroups = accessGroups.Where(w => userAccessGroupIds.Contains(w.Key)).ToDictionary();
            }
            
            //invalid request
            agentInput.AccessGroupsList = accessGroups.ToSelectListItemList(agentInput.AccessGroupId);
            agentInput.AgentGroupsList = (await _agentGroupsService.GetAllAsync())
                .Select(s => new SelectListItem
                {
                    Value = s.Id.ToString(),
                    Text = s.Name,
                    Selected = agentInput.SelectedAgentGroupIds.Exists(a => a == s.Id),
                })
                .ToList();
            // Each status is selected when its integer string appears among the posted strings.
            // For example, a posted "2" selects the status whose value is 2, and a null posted
            // list selects none.
            agentInput.NotificationStatusesList = Enum.GetValues(typeof(NotificationStatus))
                .Cast<NotificationStatus>()
                .Select(v => new SelectListItem
                {
                    Text = v.ToString(),
                    Value = ((int) v).ToString(),
                    Selected = agentInput.SelectedNotificationStatuses != null && agentInput.SelectedNotificationStatuses.Contains(((int) v).ToString())
                }).ToList();

            ViewData["HostsList"] = new SelectList(await _selectListService.ListHosts(), "Value", "Text");

            // The failed attempt is audited with the collected ModelState messages before the form
            // is shown again.
            await AddAuditRecord(
                LoggableAction.CreateAction,
                agentInput.Id,
                CollectStateErrorMessages(),
                agentInput.Name);

            return View(agentInput);
        }

        /// <summary>
        /// Guarded only by AgentsRead, so users without update rights can open the form.
        /// IsDisabled, set below, carries their update rights to the view.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.AgentsRead)]
        public async Task<IActionResult> Edit(int? id)
        {
            if (id is null)
            {
                return NotFound();
            }

            AgentViewModelEdit agentViewModel;
        
            try
            {
                // The result is not used here. If the call throws ItemNotFoundException, the catch
                // below answers 404.
                await _agentFacadesService.GetByAgentIdAsync(id.Value);
                var agentEditModel = await _agentListService.GetByIdAsync(id.Value);

                // Stale credential information is flagged on Agent.Password as soon as the form
                // opens.
                if (!await _credentialManager.CredentialInfoIsUpToDate())
                {
                    ModelState.AddModelError("Agent.Password", _localizer["CredentialInfoIsNotUpToDate"]);
                }
     
                agentViewModel = Mapper.Map<AgentViewModelEdit>(agentEditModel);
                var accessGroups = await _accessGroupsService.ListAsync();
                
                if (!_currentUser.IsAdmin)
                {
                    var userAccessGroupIds = await _currentUser.GetAccessGroupIdsAsync(PermissionEnum.AgentsUpdate);

                    // For non-admins the list keeps groups where they hold AgentsUpdate, plus the
                    // agent's current group. The existing selection still appears even when the
                    // user has no rights on it.
                    accessGroups = accessGroups
                        .Where(w => userAccessGroupIds.Contains(w.Key) || w.Key == agentViewModel.AccessGroupId)
                        .ToDictionary();
                }

                agentViewModel.AccessGroupsList = accessGroups.ToSelectListItemList(agentViewModel.AccessGroupId);
                agentViewModel.AgentGroupsList = (await _agentGroupsService.GetAllAsync())
                    .Select(s => new SelectListItem
                    {
                        Value = s.Id.ToString(),
                        Text = s.Name,
                        Selected = agentViewModel.SelectedAgentGroupIds.Exists(a => a == s.Id),
                    }).ToList();
                
                agentViewModel.IsRobotErrorNotificationUsed = await _robotNotificationService.IsErrorNotificationEnabledAsync();
                
                // Set from the base helper's answer for the stored access group and AgentsUpdate.
                agentViewModel.IsDisabled = await IsDisableEditViewModelAsync(agentEditModel.AccessGroupId, PermissionEnum.AgentsUpdate);
            }
            catch (NullReferenceException)
            {
                return NotFound();
            }
            catch(ItemNotFoundException)
            {
                return NotFound();
            }
                
            ViewData["HostsList"] = new SelectList(await _selectListService.ListHosts(), "Value", "Text");
                
            // Opening the form is audited as a read of this agent.
            await AddAuditRecord(LoggableAction.ReadAction, agentViewModel.Id, $"Agent \"{agentViewModel.Name}\" was read", agentViewModel.Name);
                
            return View(agentViewModel);
        }

        [PermissionAuthorize(PermissionEnum.AgentsUpdate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(int id, AgentViewModelEdit agentInput)
        {
            // The route id and the posted id must match. A mismatch is answered with 404 instead
            // of updating whichever agent the body names.
            if (id != agentInput.Id)
            {
                return NotFound();
            }
            
            // Unlike Create, this error is attached to Agent.Password rather than to the whole
            // form.
            if (agentInput.WithCredential && !await _credentialManager.CredentialInfoIsUpToDate())
            {
                ModelState.AddModelError("Agent.Password", _localizer["CredentialInfoIsNotUpToDate"]);
            }
            
            var validationResult = await _agentEditValidator.ValidateAsync(agentInput);
            if (!validationResult.IsValid) 
            {
                foreach (var failure in validationResult.Errors) 
                {
                    ModelState.AddModelError(failure.PropertyName, failure.ErrorMessage);
                }
            }

            // The mapping is done before the validity check because the redisplay path also reads
            // AccessGroupId from it.
            var agentEditModel = Mapper.Map<AgentModelEdit>(agentInput);

            if (ModelState.IsValid)
            {
                try
                {
                    var agentFacade = await _agentFacadesService.GetByAgentIdAsync(id);
                    // The user needs AgentsUpdate both on the group the agent is in now and on the
                    // group it is being moved to. A null group on either side skips that half of
                    // the check.
                    if ((agentFacade.AccessGroupId is { } && !await _currentUser.CheckAccessGroupAsync(agentFacade.AccessGroupId, PermissionEnum.AgentsUpdate))
                        || (agentInput.AccessGroupId is { } && !await _currentUser.CheckAccessGroupAsync(agentInput.AccessGroupId, PermissionEnum.AgentsUpdate)))
                    {
                        return Forbid();
                    }

                    // The stored agent is loaded before the update, so PrepareAuditData gets the
                    // state before the change together with the input and a selector for the
                    // access group on each side.
                    var agent = await _agentListService.GetByIdAsync(id);
                    var auditMessage = await PrepareAuditData(agent, agentInput, 
                    entity => agent.AccessGroupId,
                        input => input.AccessGroupId,
                        "Agent");

                    // The audit entry is written only after the update returns.
                    await _agentListService.UpdateAsync(agentEditModel);
                    await AddAuditRecord(LoggableAction.UpdateAction, agentEditModel.Id, auditMessage, agentEditModel.Name);

                    return RedirectToAction(nameof(Index));
                }
                catch (ConcurrentUpdateException e)
                {
                    // The conflict is audited first. If the agent no longer exists it becomes 404;
                    // otherwise the exception is rethrown to the exception filter.
                    await AddAuditRecord(LoggableAction.UpdateAction, agentInput.Id, e.Message, agentInput.Name);
                    
                    if (await _agentsService.GetAgentByIdAsync(agentInput.Id) == null)
                    {
                        return NotFound();
                    }

                    throw;
                }
                catch (DbUpdateException exception)
                {
                    // A database failure becomes a form-level error and falls through to redisplay
                    // the form.
                    ModelState.AddModelError(
                        string.Empty,
                        _localizer["DbUpdateExceptionMessage"]);
                }
                catch (ItemNotFoundException)
                {
                    return NotFound();
                }
            }

            // Same filter as the GET, except the group kept for non-admins is the posted one, not
            // the stored one.
            var accessGroups = await _accessGroupsService.ListAsync();

            if (!_currentUser.IsAdmin)
            {
                var userAccessGroupIds = await _currentUser.GetAccessGroupIdsAsync(PermissionEnum.AgentsUpdate);

                accessGroups = accessGroups
                    .Where(w => userAccessGroupIds.Contains(w.Key) || w.Key == agentInput.AccessGroupId)
                    .ToDictionary();
            }
            
            //invalid request
            agentInput.AccessGroupsList = accessGroups.ToSelectListItemList(agentInput.AccessGroupId);
            agentInput.AgentGroupsList = (await _agentGroupsService.GetAllAsync())
                .Select(s => new SelectListItem
                {
                    Value = s.Id.ToString(),
                    Text = s.Name,
                    Selected = agentInput.SelectedAgentGroupIds.Exists(a => a == s.Id),
                })
                .ToList();
            agentInput.NotificationStatusesList = Enum.GetValues(typeof(NotificationStatus))
                .Cast<NotificationStatus>()
                .Select(v => new SelectListItem
                {
                    Text = v.ToString(),
                    Value = ((int) v).ToString(),
                    Selected = agentInput.SelectedNotificationStatuses is { } && agentInput.SelectedNotificationStatuses.Contains(((int) v).ToString())
                }).ToList();

            // Taken from the mapped input's access group, so it reflects the group the user tried
            // to set.
            agentInput.IsDisabled = await IsDisableEditViewModelAsync(agentEditModel.AccessGroupId, PermissionEnum.AgentsUpdate);
            ViewData["HostsList"] = new SelectList(await _selectListService.ListHosts(), "Value", "Text");

            // The rejected update is audited with the collected ModelState messages.
            await AddAuditRecord(LoggableAction.UpdateAction, agentInput.Id, CollectStateErrorMessages(), agentInput.Name);

            return View(agentInput);
        }
        
        /// <summary>
        /// Shows the delete confirmation. DeleteConfirmed redirects back here with an error text in
        /// the message route value when a delete fails.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.AgentsDelete)]
        public async Task<IActionResult> Delete(int? id, string? message = null, string? dependentTasksJson = null)
        {
            if (id is null)
            {
                return NotFound();
            }

            try
            {
                // The result is not used. If the call throws ItemNotFoundException, the catch
                // below answers 404.
                await _agentFacadesService.GetByAgentIdAsync(id.Value);
                var agentEditModel = await _agentListService.GetByIdAsync(id.Value);
                var agentViewModel = Mapper.Map<AgentViewModelEdit>(agentEditModel);
                var agentGroups = await _agentGroupsService.GetAllAsync();
                // The names of the agent's groups are joined with ", ". For example, selected ids
                // 3 and 7 for groups Alpha and Beta give "Alpha, Beta". The order follows
                // GetAllAsync, not the selection.
                var agentGroupNames = agentGroups.Where(w => agentViewModel.SelectedAgentGroupIds.Contains(w.Id)).Select(s => s.Name).ToList();
                ViewBag.AgentGroupNames = String.Join(", ", agentGroupNames);

                if (!string.IsNullOrEmpty(message))
                {
                    ViewBag.ErrorMessage = message;
                }

                if (!string.IsNullOrEmpty(dependentTasksJson))
                {
                    // A JSON object whose keys are numeric strings, such as {"12":"x"}, becomes a
                    // dictionary with the int key 12. Malformed JSON throws JsonException, which
                    // the catch below does not handle.
                    var dependentTasks = JsonSerializer.Deserialize<Dictionary<int, string>>(dependentTasksJson);
                    ViewBag.DependentTasks = dependentTasks;
                }
                
                return View(agentViewModel);
            }
            catch (ItemNotFoundException)
            {
                return NotFound();
            }
        }
        
        [PermissionAuthorize(PermissionEnum.AgentsDelete)]
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(int id)
        {
            // The agent is loaded before the try, so every catch block can name it in its audit
            // record and redirect.
            var agent = await _agentsService.GetAgentByIdAsync(id);
            
            try
            {
                var agentFacade = await _agentFacadesService.GetByAgentIdAsync(id);

                // Deleting needs AgentsDelete on the agent's stored group. With no group set, the
                // check is skipped.
                if (agentFacade.AccessGroupId is { } && !await _currentUser.CheckAccessGroupAsync(agentFacade.AccessGroupId, PermissionEnum.AgentsDelete))
                {
                    return Forbid();
                }

                await _agentListService.DeleteByIdAsync(id);
            }
            catch (ItemNotFoundException)
            {
                return NotFound();
            }
            catch (AgentIsInUseException exception)
            {
                await AddAuditRecord(LoggableAction.DeleteAction, agent.Id, exception.ToString(), agent.Name);

                // The message travels as a route value and arrives in the GET Delete's message
                // parameter for display.
                return RedirectToAction(nameof(Delete), new { id = agent.Id, message = _localizer["DeleteAgentIsInUse"] });
            }
            catch (Exception exception)
            {
                // Any other failure is audited with the full exception text and sent back to the
                // confirmation page with a generic message.
                await AddAuditRecord(LoggableAction.DeleteAction, agent.Id, exception.ToString(), agent.Name);

                return RedirectToAction(nameof(Delete), new { id = agent.Id, message = _localizer["DeleteAgent"] });
            }

            // The success audit runs only when the try block completed without any catch
            // returning.
            await AddAuditRecord(LoggableAction.DeleteAction, agent.Id, "Agent was deleted successfully", agent.Name);

            return RedirectToAction(nameof(Index));
        }
        
        /// <summary>
        /// DiagnosticData and Screenshot share one preparation step. Each renders the view named
        /// after its own action, because View() without a name uses the current action.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.ManageAgentDiagnostics)]
        public async Task<IActionResult> DiagnosticData(int? id)
        {
            return await PrepareDiagnosticData(id);
        }
        
        [PermissionAuthorize(PermissionEnum.ManageAgentDiagnostics)]
        public async Task<IActionResult> Screenshot(int? id)
        {
            return await PrepareDiagnosticData(id);
        }

        [PermissionAuthorize(PermissionEnum.ManageAgentDiagnostics)]
        [HttpGet]
        public async Task<IActionResult> RequestAgentDiagnosticData(int agentId, int processCount, int logCount)
        {
            // The process and log counts are passed through unchanged, and the service's result is
            // returned with status 200.
            var result = await _agentDiagnosticsService.RequestAgentDiagnosticData(agentId, processCount, logCount);

            return Ok(result);
        }
        
        [PermissionAuthorize(PermissionEnum.ManageAgentDiagnostics)]
        [HttpGet]
        public async Task<IActionResult> RequestAgentScreenshot(int agentId)
        {
            var result = await _agentDiagnosticsService.RequestAgentScreen(agentId);
            return Ok(result);
        }
        
        /// <summary>
        /// Requires Execute rather than an agents permission and returns no body. The agent is
        /// fetched with false as the second argument and handed to the connection service.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.Execute)]
        [HttpPost]
        public async Task Disconnect(int agentId)
        {
            var agent = await _agentsService.GetAgentByIdAsync(agentId, false);
            await _agentConnectionsService.DisconnectAgent(agent);
        }
        
        /// <summary>
        /// A missing id or a null agent lookup gives 404. Otherwise the read is audited, and the
        /// agent's id and name reach the view through ViewData, since no model is passed.
        /// </summary>
        private async Task<IActionResult> PrepareDiagnosticData(int? id)
        {
            if (id is null)
            {
                return NotFound();
            }

            var agent = await _agentsService.GetAgentByIdAsync(id.Value);
            if (agent is null)
            {
                return NotFound();
            }

            var agentFacade = await _agentFacadesService.GetByAgentIdAsync(agent.Id);
            
            await AddAuditRecord(LoggableAction.ReadAction, agent.Id, $"Agent \"{agent.Name}\" was read", agent.Name);

            ViewData["AgentId"] = agent.Id;
            ViewData["AgentName"] = agent.Name;
            
            return View();
        }
    }
}
