/*
 * Serves the workflow log list through three actions: an audited page, a paged JSON list and a CSV
 * export, each gated by Workflow_Log_Index. Filtering, sorting and paging run in
 * IWorkflowLogListService. Auditing, view model building, the export limit and CSV streaming come
 * from AbstractTabulatorController. Each action writes its audit record before it reads data.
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
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Master.Controllers
{
	[Authorize]
	public class WorkflowLogsController : AbstractTabulatorController, IPresentationController
	{
		private readonly IWorkflowLogListService _workflowLogListService;

		protected override Sections Section => Sections.WorkflowLog;
		public WorkflowLogsController(IWorkflowLogListService workflowLogListService, IAuditService auditService, ISettingsService settingsService, IStringLocalizer<WorkflowLogsController> localizer, IMasterUser user, IMapper mapper, IAccessGroupsService accessGroupsService, IStringLocalizer<Shared.SharedResource> sharedLocalizer)
			: base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, accessGroupsService)
		{
			_workflowLogListService = workflowLogListService;
		}

		protected override string ControllerName => "WorkflowLogs";
		protected override List<FilterTypeDescription> FilterFields => new List<FilterTypeDescription>();

		[PermissionAuthorize(PermissionEnum.Workflow_Log_Index)]
		public async Task<IActionResult> Index()
		{
			await AddAuditRecord(LoggableAction.List);

			var requestSettings = HttpContext.GetRequestSettings();

			// Because the view model is built from an empty queryable, the page itself ships
			// without log rows.
			var vm = PrepareVM(Enumerable.Empty<WorkflowLogListItem>().AsQueryable());

			return View(vm);
		}

		[PermissionAuthorize(PermissionEnum.Workflow_Log_Index)]
		[HttpPost]
		public async Task<WorkflowLogListResponse> List(WorkflowLogListRequest request, Guid? workflowInstanceId)
		{
			// The instance id parameter always replaces the posted filter value, so omitting
			// workflowInstanceId sets that filter to null.
			request.FiltersSet.WorkflowInstanceId = workflowInstanceId;
			await AddAuditRecord(LoggableAction.List);

			var result = await _workflowLogListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);

			// Total is the service's full count, not the number of items on this page, and Size is
			// taken from the request.
			return new WorkflowLogListResponse(result.Items, result.Total, request.Size);
		}

		[PermissionAuthorize(PermissionEnum.Workflow_Log_Index)]
		[HttpPost]
		public async Task<IActionResult> ExportToCsv(WorkflowLogListRequest request, CancellationToken cancellationToken)
		{
			await AddAuditRecord(LoggableAction.List, null, "ProcessLogs - export to CSV");

			var csvExportLimit = await GetEffectiveCsvExportLimitAsync();

			// These are set before streaming, since headers cannot change once the body has
			// started.
			Response.Headers.Append("Content-Disposition", "attachment; filename=process-logs.csv");
			Response.Headers.Append("Content-Type", "text/csv");

			// Columns follow the order of the selectors. When StartTime or EndTime is null, the
			// cell is a single space, because both the date part and the time part become null
			// around the literal space. A set value gives the short date, a space, then the time
			// of day. Only the exact Environment.NewLine sequence is removed from Comment, so
			// other line breaks stay in the cell.
			await StreamCsvResponseAsync(
				_workflowLogListService.StreamAsync(request.FiltersSet, request.Sorters),
				cancellationToken,
				csvExportLimit,
				p => p.WorkflowInstanceId.ToString(),
				p => p.WorkflowName,
				p => p.User,
				p => p.StartType,
				p => p.StartTime?.ToShortDateString() + " " + p.StartTime?.TimeOfDay,
				p => p.EndTime?.ToShortDateString() + " " + p.EndTime?.TimeOfDay,
				p => p.ActivityName,
				p => p.ActivityId.ToString(),
				p => p.Comment?.Replace(Environment.NewLine, string.Empty));

			// The response has already been streamed, so nothing else is written.
			return new EmptyResult();
		}
	}
}
