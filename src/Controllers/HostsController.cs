/*
 * Serves the host pages and endpoints: a grid page with filtered listing and CSV export, create,
 * edit and delete forms, machine-key token issue, and starting or stopping agent sessions. Most
 * actions pass through three gates in turn. A permission attribute comes first, then an
 * access-group check through _currentUser on the stored or posted group, and only then the service
 * call and an audit record. For non-admins, the access-group dropdowns are narrowed to groups
 * where they hold the relevant permission. A delete blocked by dependent agents redirects back to
 * the confirmation page and carries the message and agents in the query string.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using System.Globalization;
using System.Text.Json;
using Master.Filters;
using Master.Extensions;
using Master.Models.Hosts.Request;
using Master.Models.Hosts.Response;
using Master.Services.Presentation;
using Master.Shared;
using Master.UserAuth.Permissions;
using Master.ViewModels.Hosts;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace Master.Controllers
{
    /// <summary>
    /// Authorize applies to every action unless one overrides it, and TypeFilter builds
    /// CommonExceptionFilter through dependency injection for each request.
    /// </summary>
    [Authorize]
    [TypeFilter(typeof(CommonExceptionFilter<HostsController>))]
    public class HostsController : AbstractTabulatorController, IPresentationController
    {
        /// <summary>
        /// _hostListService carries the listing, streaming, create, update, delete and token calls,
        /// while _hostsService and _executingHostsService are used only by the agent session
        /// actions.
        /// </summary>
        private readonly IHostsService _hostsService;
        private readonly IExecutingHostsService _executingHostsService;
        private readonly IHostListService _hostListService;
        /// <summary>
        /// The facade services supply the stored access group of a host or agent, which the
        /// permission checks below compare against.
        /// </summary>
        private readonly IHostFacadesService _hostFacadesService;
        private readonly IAgentFacadesService _agentFacadesService;
        /// <summary>
        /// Used to fill the access-group dropdowns and to resolve the group shown on the delete
        /// page.
        /// </summary>
        private readonly IAccessGroupsService _accessGroupsService;

        protected override Sections Section => Sections.Hosts;
        /// <summary>
        /// A new list is built on every read, so the labels follow the current request's localizer
        /// culture. Name and Description are addressed by entity path, so Name becomes "Host.Name",
        /// while Version uses the flat field name "HostVersion".
        /// </summary>
        protected override List<FilterTypeDescription> FilterFields => new List<FilterTypeDescription>
        {
            new()
            {
                DisplayName = Localizer["Name"], FullName = $"{nameof(Host)}.{nameof(Host.Name)}", TypeName = "String",
                EnumNames = Array.Empty<string>()
            },
            new()
            {
                DisplayName = Localizer["Description"],
                FullName = $"{nameof(Host)}.{nameof(Host.Description)}",
                TypeName = "String"
            },
            new()
            {
                DisplayName = Localizer["Version"], FullName = "HostVersion", TypeName = "String"
            }
        };

        /// <summary>
        /// Shared infrastructure goes to the base class, and accessGroupsService is also kept here
        /// for the dropdowns.
        /// </summary>
        public HostsController(
            IHostsService hostsService,
            IExecutingHostsService executingHostsService,
            IHostListService hostListService,
            IHostFacadesService hostFacadesService,
            IAgentFacadesService agentFacadesService,
            IStringLocalizer<HostsController> localizer,
            IStringLocalizer<SharedResource> sharedLocalizer,
            IAuditService auditService,
            IAccessGroupsService accessGroupsService,
            ISettingsService settingsService,
            IMasterUser user,
            IMapper mapper)
            : base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
        {
            _hostsService = hostsService;
            _executingHostsService = executingHostsService;
            _hostListService = hostListService;
            _hostFacadesService = hostFacadesService;
            _agentFacadesService = agentFacadesService;
            _accessGroupsService = accessGroupsService;
        }

        /// <summary>
        /// The view model is built from an empty queryable, so the page carries no rows itself; row
        /// data is served separately by List. Each visit writes a Read audit record.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.HostsView)]
        public async Task<IActionResult> Index()
        {
            await AddAuditRecord(LoggableAction.Read);

            var requestSettings = HttpContext.GetRequestSettings();
            var vm = PrepareVM(new List<HostViewModel>().AsQueryable());
            return View(vm);
        }

        [PermissionAuthorize(PermissionEnum.HostsView)]
        [HttpPost]
        public async Task<HostListResponse> List(HostListRequest request)
        {
            // Filters, sorters and the Skip/Take window are passed straight through, so paging is
            // fixed by the request and not by this action.
            var model = await _hostListService.ListAsync(
                request.FiltersSet,
                request.Sorters,
                request.Skip,
                request.Take);
            // The request's Size is returned with the result alongside the page of hosts.
            return new HostListResponse(model, request.Size);
        }

        /// <summary>
        /// The CSV is written directly to the response body, and EmptyResult is returned so MVC
        /// writes nothing after the stream.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.HostsView)]
        [HttpPost]
        public async Task<IActionResult> ExportToCsv(HostListRequest request, CancellationToken cancellationToken)
        {
            await AddAuditRecord(LoggableAction.Read, null, "Hosts - export to CSV");

            // The effective limit caps how many hosts are written to the file.
            var maxCsvExportResultCount = await GetEffectiveCsvExportLimitAsync();
            
            // Headers are set before streaming starts, because they can no longer be changed once
            // the body has begun to be sent.
            Response.Headers.Append("Content-Disposition", "attachment; filename=hosts.csv");
            Response.Headers.Append("Content-Type", "text/csv");

            // Columns appear in this order: name, comma-joined agent names, description, version,
            // group name, created and modified time. Line endings are removed from the description
            // so each host stays on one row, so "a\r\nb" becomes "ab". A missing group or
            // modification time yields an empty cell, and both dates use the fixed dd.MM.yyyy
            // HH:mm:ss invariant format.
            await StreamCsvResponseAsync(
                _hostListService.StreamAsync(request.FiltersSet, request.Sorters),
                cancellationToken,
                maxCsvExportResultCount,
                h => h.Host.Name,
                h => string.Join(",", h.Agents.Select(s => s.Name)),
                h => h.Description?.ReplaceLineEndings("") ?? string.Empty,
                h => h.Version,
                h => h.AccessGroup != null ? h.AccessGroup.Name : string.Empty,
                h => h.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                h => !h.ModifiedOn.HasValue ? string.Empty : h.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)
            );

            return new EmptyResult();
        }

        /// <summary>
        /// Admins are offered every access group, while other users only see groups for which they
        /// hold HostsCreate.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.HostsCreate)]
        public async Task<IActionResult> Create()
        {
            var accessGroups = await _accessGroupsService.ListAsync();
            if (!_currentUser.IsAdmin)
            {
                var userAccessGroupIds = await _currentUser.GetAccessGroupIdsAsync(PermissionEnum.HostsCreate);
                // Where on the dictionary yields key/value pairs, and ToDictionary rebuilds them
                // keyed by group id.
                accessGroups = accessGroups.Where(w => userAccessGroupIds.Contains(w.Key))
                                           .ToDictionary();
            }

            var vm = new HostViewModelCreate
            {
                AccessGroupsList = accessGroups.ToSelectListItemList()
            };
            return View(vm);
        }

        [PermissionAuthorize(PermissionEnum.HostsCreate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(HostViewModelCreate hostInput)
        {
            // host refers to the same object as hostInput, so the dropdown set below is placed on
            // the posted model that is shown again.
            var host = hostInput;

            if (ModelState.IsValid)
            {
                // A host without a group needs no group check. Otherwise the user must hold
                // HostsCreate on the chosen group, which rejects a posted id that the dropdown
                // would not have offered.
                var createAllowed = hostInput.AccessGroupId == null
                                    || await _currentUser.CheckAccessGroupAsync(hostInput.AccessGroupId, PermissionEnum.HostsCreate);
                if (!createAllowed)
                {
                    return Forbid();
                }

                var hostModel = Mapper.Map<HostModelNew>(hostInput);
                // The new id from CreateAsync is used only for the audit record.
                var id = await _hostListService.CreateAsync(hostModel);
                await AddAuditRecord(LoggableAction.Create, id, "Host was created successfully", hostInput.Name);

                return RedirectToAction(nameof(Index));
            }

            {
                // The dropdown is not posted back, so an invalid form needs it rebuilt, with the
                // posted group preselected.
                var accessGroups = await _accessGroupsService.ListAsync();
                if (!_currentUser.IsAdmin)
                {
                    var userAccessGroupIds = await _currentUser.GetAccessGroupIdsAsync(PermissionEnum.HostsCreate);
                    accessGroups = accessGroups.Where(w => userAccessGroupIds.Contains(w.Key))
                                               .ToDictionary();
                }

                host.AccessGroupsList = accessGroups.ToSelectListItemList(hostInput.AccessGroupId);
            }

            return View(host);
        }

        [PermissionAuthorize(PermissionEnum.HostsEdit)]
        public async Task<IActionResult> Edit(long id)
        {
            try
            {
                // Its return value is not used here, so the call matters only through exceptions
                // it raises, such as the ItemNotFoundException handled below.
                await _hostFacadesService.GetByHostIdAsync(id);

                var host = await _hostListService.GetByIdAsync(id);
                if (host == null) return NotFound();

                var hostModel = Mapper.Map<HostViewModelEdit>(host);
                var accessGroups = await _accessGroupsService.ListAsync();
                if (!_currentUser.IsAdmin)
                {
                    var userAccessGroupIds = await _currentUser.GetAccessGroupIdsAsync(PermissionEnum.HostsEdit);
                    // For non-admins, the host's current group stays in the list even without
                    // HostsEdit on it, so the dropdown can still show its stored value.
                    accessGroups = accessGroups.Where(w => userAccessGroupIds.Contains(w.Key) || w.Key == hostModel.AccessGroupId).ToDictionary();
                }

                hostModel.AccessGroupsList = accessGroups.ToSelectListItemList(hostModel.AccessGroupId);
                // IsDisabled comes from the base class check of HostsEdit against the host's
                // group.
                hostModel.IsDisabled =
                    await IsDisableEditViewModelAsync(hostModel.AccessGroupId, PermissionEnum.HostsEdit);

                await AddAuditRecord(LoggableAction.Read, host.Id, $"Host \"{host.Name}\" was read", host.Name);

                return View(hostModel);
            }
            catch (ItemNotFoundException)
            {
                return NotFound();
            }
        }

        [PermissionAuthorize(PermissionEnum.HostsEdit)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(long id, HostViewModelEdit hostInput)
        {
            // A route id that differs from the posted id is answered with 404 rather than editing
            // a different record.
            if (id != hostInput.Id)
            {
                return NotFound();
            }

            if (ModelState.IsValid)
            {
                try
                {
                    // The current group is taken from the facade looked up by id, not from the
                    // form. For example, moving a host from group 3 to group 7 needs HostsEdit on
                    // both, and a null on either side skips that side's check.
                    var hostFacade = await _hostFacadesService.GetByHostIdAsync(id);
                    // Edit rights are needed both on the host's current group and on the posted one.
                    var editAllowed = (!hostFacade.AccessGroupId.HasValue
                                       || await _currentUser.CheckAccessGroupAsync(hostFacade.AccessGroupId, PermissionEnum.HostsEdit))
                                      && (hostInput.AccessGroupId == null
                                          || await _currentUser.CheckAccessGroupAsync(hostInput.AccessGroupId, PermissionEnum.HostsEdit));
                    if (!editAllowed)
                    {
                        return Forbid();
                    }

                    var hostModel = Mapper.Map<HostModelEdit>(hostInput);
                    var result = await _hostListService.UpdateAsync(hostModel);
                    await AddAuditRecord(LoggableAction.Edit, hostModel.Id, "Host was edited successfully", hostModel.Name);
                }
                catch (ItemNotFoundException)
                {
                    return NotFound();
                }
                catch (ConcurrentUpdateException exception)
                {
                    // A concurrent update is audited with the posted id and name and then
                    // rethrown, which leaves the response to the class's exception filter.
                    await AddAuditRecord(LoggableAction.Edit, hostInput.Id, exception.Message, hostInput.Name);
                    throw;
                }

                return RedirectToAction(nameof(Index));
            }

            // An invalid form is rebuilt the same way as the GET, and the model-state errors are
            // recorded as the audit message.
            var accessGroups = await _accessGroupsService.ListAsync();
            if (!_currentUser.IsAdmin)
            {
                var userAccessGroupIds = await _currentUser.GetAccessGroupIdsAsync(PermissionEnum.HostsEdit);
                accessGroups = accessGroups.Where(w => userAccessGroupIds.Contains(w.Key) || w.Key == hostInput.AccessGroupId).ToDictionary();
            }

            hostInput.AccessGroupsList = accessGroups.ToSelectListItemList(hostInput.AccessGroupId);
            hostInput.IsDisabled =
                await IsDisableEditViewModelAsync(hostInput.AccessGroupId, PermissionEnum.HostsEdit);
            await AddAuditRecord(LoggableAction.Edit, hostInput.Id, GetModelStateErrors(), hostInput.Name);

            return View(hostInput);
        }

        /// <summary>
        /// message and dependentAgentsJson arrive only through the redirects in DeleteConfirmed,
        /// and a direct visit leaves both null.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.HostsDelete)]
        public async Task<IActionResult> Delete(
            long id,
            string? message = null,
            string? dependentAgentsJson = null)
        {
            if (!string.IsNullOrEmpty(message))
            {
                ViewBag.ErrorMessage = message;
            }

            try
            {
                // Called only for the exceptions it may raise, since its return value is not used.
                await _hostFacadesService.GetByHostIdAsync(id);

                var host = await _hostListService.GetByIdAsync(id);

                if (!string.IsNullOrEmpty(dependentAgentsJson))
                {
                    // The query string carries a JSON object whose numeric keys become int keys.
                    // Only ItemNotFoundException is caught here, so any other exception from this
                    // call goes to the exception filter.
                    var dependentAgents = JsonSerializer.Deserialize<Dictionary<int, string>>(dependentAgentsJson);
                    ViewBag.DependentAgents = dependentAgents;
                }

                var viewModel = Mapper.Map<HostViewModelEdit>(host);

                if (viewModel.AccessGroupId != null)
                {
                    // The cast cannot fail because the null case is excluded above, and the
                    // FindAsync result is handed to the view through ViewBag.
                    ViewBag.AccessGroupName =
                        await _accessGroupsService.FindAsync((long)viewModel.AccessGroupId);
                }

                return View(viewModel);
            }
            catch (ItemNotFoundException)
            {
                return NotFound();
            }
        }

        /// <summary>
        /// ActionName maps this method to the POST form of Delete, so the confirmation page posts
        /// back to the same action name.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.HostsDelete)]
        [HttpPost]
        [ActionName(nameof(Delete))]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(long id)
        {
            try
            {
                var host = await _hostFacadesService.GetByHostIdAsync(id);
                // HostsDelete is checked against the stored group, and a host without a group can
                // be deleted by anyone who passes the attribute.
                var editAllowed = !host.AccessGroupId.HasValue
                                  || await _currentUser.CheckAccessGroupAsync(host.AccessGroupId, PermissionEnum.HostsDelete);
                if (!editAllowed)
                {
                    return Forbid();
                }

                var result = await _hostListService.DeleteByIdAsync(id);
                // When the result reports dependencies, the user is sent back to the confirmation
                // page with the localized message and the dependent agents serialized into the
                // query string. No success audit is written in that case.
                if (result.HasAnyDependencies)
                {
                    return RedirectToAction(
                        nameof(Delete),
                        new
                        {
                            id = id,
                            message = Localizer["DeleteHost"],
                            dependentAgentsJson = JsonSerializer.Serialize(result.DependentAgents)
                        });
                }

                await AddAuditRecord(LoggableAction.Delete, id, "Host was deleted successfully", result.Name);

                return RedirectToAction(nameof(Index));
            }
            catch (ItemNotFoundException)
            {
                return NotFound();
            }
            catch (Exception exception)
            {
                await AddAuditRecord(LoggableAction.Delete, id, exception.InnerException + "\n" + exception.Message);

                return RedirectToAction(nameof(Delete), new {id = id, message = Localizer["DeleteHost"]});
            }
        }

        /// <summary>
        /// AllowAnonymous lets a caller without a session reach this action. The response is
        /// written by hand, so the method returns a bare Task rather than an action result.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Bearer")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [AllowAnonymous]
        public async Task Token()
        {
            var machineKey = Request.Form["machinekey"];

            // A machinekey that does not parse as a Guid gets a 400 with a plain-text body.
            if (!Guid.TryParse(machineKey, out var hostKey))
            {
                Response.StatusCode = 400;
                await Response.WriteAsync("The machine's format is unexpected");
                return;
            }

            HostTokenModel token;
            try
            {
                // An unknown key also gets a 400, but with the localized InvalidMachineKey text.
                token = await _hostListService.GetTokenAsync(hostKey);
            }
            catch (ItemNotFoundException)
            {
                Response.StatusCode = 400;
                await Response.WriteAsync(Localizer["InvalidMachineKey"]);
                return;
            }

            // On success, the token model is written as indented JSON.
            Response.ContentType = "application/json";
            var options = new JsonSerializerOptions { WriteIndented = true };
            await Response.WriteAsync(JsonSerializer.Serialize(token, options));
        }

        /// <summary>
        /// Запуск сессии агента на хосте
        /// </summary>
        /// <param name="agentId">Id агента</param>
        [PermissionAuthorize(PermissionEnum.AgentsStart)]
        [HttpPost]
        public async Task<IActionResult> StartAgent([FromForm] long agentId)
        {
            // Если у агента нет группы доступов, то редактировать его может любой.
            // Модератор может редактировать только агентов из своей группы доступов.
            var agentFacade = await _agentFacadesService.GetByAgentIdAsync(agentId);
            // The access check runs before the host lookup and the session-limit check, so a user
            // without rights learns nothing about limits. An agent without a group passes the
            // check for anyone holding AgentsStart.
            var editAllowed = !agentFacade.AccessGroupId.HasValue
                              || await _currentUser.CheckAccessGroupAsync(agentFacade.AccessGroupId, PermissionEnum.AgentsStart);
            if (!editAllowed)
            {
                return StatusCode(StatusCodes.Status403Forbidden);
            }

            // An agent with no host is refused with 406 and a localized message.
            var host = await _hostsService.GetHostByAgentId(agentId);
            if (host == null)
            {
                return StatusCode(StatusCodes.Status406NotAcceptable, Localizer["Ограничение на запуск агента"].Value);
            }

            // The host's session limit is checked by host id, and a false answer is also returned
            // as 406 with its own localized message.
            var canStart = await _executingHostsService.CanStartAgentByHostBool(host.Id);
            if (!canStart)
            {
                return StatusCode(StatusCodes.Status406NotAcceptable,
                    Localizer["Ограничение на количество сессий"].Value);
            }

            await _executingHostsService.StartAgentSessionAsync(agentId);
            return Ok();
        }

        /// <summary>
        /// Завершение сессии агента на хосте
        /// </summary>
        /// <param name="agentId">Id агента</param>
        [PermissionAuthorize(PermissionEnum.AgentsStart)]
        [HttpPost]
        public async Task<IActionResult> StopAgent([FromForm] long agentId)
        {
            // Если у агента нет группы доступов, то редактировать его может любой.
            // Модератор может редактировать только агентов из своей группы доступов.
            var agentFacade = await _agentFacadesService.GetByAgentIdAsync(agentId);
            // Stopping repeats the same group check but skips the host and session-limit checks.
            var editAllowed = !agentFacade.AccessGroupId.HasValue
                              || await _currentUser.CheckAccessGroupAsync(agentFacade.AccessGroupId, PermissionEnum.AgentsStart);
            if (!editAllowed)
            {
                return StatusCode(StatusCodes.Status403Forbidden);
            }

            await _executingHostsService.StopAgentSessionAsync(agentId);
            return Ok();
        }

        [Authorize]
        [HttpGet]
        public async Task<IActionResult> CheckUserCanModify()
        {
            // Both outcomes return 200 with the text "true" or "false", so callers must read the
            // body rather than the status code.
            var isCan = await _currentUser.CanModifyAsync(nameof(Host));

            return isCan ? Ok("true") : Ok("false");
        }
    }
}
