/*
 * Serves the workflow history list through three actions: an audited page, a paged JSON list and a
 * CSV export, all gated by Workflow_History_Index. Filtering, sorting and paging happen in
 * IWorkflowHistoryListService. Auditing, view model building, the export limit and CSV streaming
 * come from the AbstractTabulatorController base. Each action writes its audit record before it
 * reads any data.
 */
using AutoMapper;
using Master.Models.Processes.Request;
using Master.Models.Workflows.Response;
using Master.Services.Presentation;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using System.Globalization;

namespace Master.Controllers
{
	[Authorize]
	public class WorkflowHistoriesController : AbstractTabulatorController, IPresentationController
	{
		private readonly IWorkflowHistoryListService _workflowHistoryListService;
		private readonly IUsersService _usersService;
		protected override Sections Section => Sections.WorkflowHistory;
		protected override string ControllerName => "WorkflowHistories";
		/// <summary>
		/// A new empty list is returned on each access, so the base gets no extra filter
		/// definitions for this grid.
		/// </summary>
		protected override List<FilterTypeDescription> FilterFields => new List<FilterTypeDescription>();

		public WorkflowHistoriesController(IWorkflowHistoryListService workflowHistoryListService,
			IUsersService usersService,
			IAuditService auditService,
			ISettingsService settingsService,
			IStringLocalizer<WorkflowHistoriesController> localizer,
			IStringLocalizer<Shared.SharedResource> sharedLocalizer,
			IMapper mapper,
			IMasterUser user,
			IAccessGroupsService accessGroupsService)
			: base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
		{
			_workflowHistoryListService = workflowHistoryListService;
			_usersService = usersService;
		}

		[PermissionAuthorize(PermissionEnum.Workflow_History_Index)]
		public async Task<IActionResult> Index(int filterSetId = 0, int processHistoryId = 0)
		{
			await AddAuditRecord(LoggableAction.List);

			var requestSettings = HttpContext.GetRequestSettings();

			// The view model is built from an empty queryable, so the page itself carries no
			// history rows.
			var vm = PrepareVM(Enumerable.Empty<WorkflowHistoryListItem>().AsQueryable());

			return View(vm);
		}

		[PermissionAuthorize(PermissionEnum.Workflow_History_Index)]
		[HttpPost]
		public async Task<WorkflowHistoryListResponse> List(WorkflowHistoryListRequest request, long? workflowSchemaId)
		{
			// The separate schema id always overwrites the posted filter value, so omitting
			// workflowSchemaId sets that filter to null.
			request.FiltersSet.WorkflowSchemaId = workflowSchemaId;
			await AddAuditRecord(LoggableAction.List);

			var result = await _workflowHistoryListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);

			// Items and Total come from the service, while Size is copied from the request.
			return new WorkflowHistoryListResponse(result.Items, result.Total, request.Size);
		}

		[PermissionAuthorize(PermissionEnum.Workflow_History_Index)]
		[HttpPost]
		public async Task<IActionResult> ExportToCsv(WorkflowHistoryListRequest request, CancellationToken cancellationToken)
		{
			await AddAuditRecord(LoggableAction.List, null, "ProcessHistories - export to CSV");

			var csvExportLimit = await GetEffectiveCsvExportLimitAsync();

			// The headers are added before streaming starts, because response headers cannot be
			// changed once the body has begun.
			Response.Headers.Append("Content-Disposition", "attachment; filename=process-histories.csv");
			Response.Headers.Append("Content-Type", "text/csv");

			// Each selector becomes one CSV column, in this order. Times are formatted with the
			// current culture, and a missing EndTime gives a null cell. Unlike List, no schema id
			// is merged into the filters here.
			await StreamCsvResponseAsync(
				_workflowHistoryListService.StreamAsync(request.FiltersSet, request.Sorters),
				cancellationToken,
				csvExportLimit,
				p => p.WorkflowName,
				p => p.StartType.ToString(),
				p => p.Status.ToString(),
				p => p.StartTime.ToString(CultureInfo.CurrentCulture),
				p => p.EndTime?.ToString(CultureInfo.CurrentCulture),
				p => p.Message);

			// The stream has already written the body, so an EmptyResult keeps MVC from writing
			// anything more.
			return new EmptyResult();
		}
	}
}
