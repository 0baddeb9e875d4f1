/*
 * Serves the pages and endpoints for managing data queues. The index page renders an empty grid,
 * and the grid then fetches its rows through the List POST, with filters, sorting and paging
 * handled by the queue service. ExportToCsv streams the same filtered set straight into the
 * response. Create and Edit share one form model: selected unique-strategy statuses are stored as
 * a comma-separated string of numeric status values, and GetStrategyStatusesList turns them back
 * into checkboxes when the form is shown again. Delete is refused while event subscriptions still
 * point at the queue, and most actions write an audit record through the base controller.
 */
using AutoMapper;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using Master.Filters;
using Master.Models.Data.Request;
using Master.Models.Data.Response;
using Master.Models.InputModels;
using Master.Services.Presentation;
using Master.Shared;
using Master.UserAuth.Permissions;
using Master.ViewModels.DataQueues;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using System.Globalization;

namespace Master.Controllers;

/// <summary>
/// Every action runs under this exception filter. Exceptions rethrown below (List, Edit's
/// concurrency failure, Delete's NotAuthorizedException) pass through the MVC filter pipeline where
/// it is registered.
/// </summary>
[TypeFilter(typeof(CommonExceptionFilter<QueuesController>))]
public class QueuesController : AbstractTabulatorController, IPresentationController
{
	private readonly IStringLocalizer<QueuesController> _localizer;
	private readonly IDataQueueListService _dataQueueListService;
	private readonly IAccessGroupsService _accessGroupsService;
	private readonly ILogger<QueuesController> _logger;
	private readonly IValidator<DataQueueModelCreate> _validator;
	private readonly IEventSubscriptionService _eventSubscriptionService;

	protected override Sections Section => Sections.Queues;
	protected override string ControllerName => "Queues";

	/// <summary>
	/// Filter options for the queue list grid. Each entry's FullName is the property path it
	/// filters, and TypeName selects the kind of filter editor.
	/// </summary>
	protected override List<FilterTypeDescription> FilterFields
	{
		get
		{
			return new()
			{
				new FilterTypeDescription { DisplayName = _localizer["Description"], FullName = "Description", TypeName = "String" },
				new FilterTypeDescription { DisplayName = _localizer["AccessGroup"], FullName = "AccessGroup", TypeName = "Collection" },
				new FilterTypeDescription { DisplayName = _localizer["State"] },
			};
		}
	}

	/// <summary>
	/// Filter options for the grid of items inside a queue. Nullable dates are addressed through
	/// their ".Value" path, and enum filters offer every name of the enum as a choice.
	/// </summary>
	protected override List<FilterTypeDescription> DetailsFilterFields
	{
		get
		{
			return new()
			{
				new FilterTypeDescription{DisplayName = _localizer["Id"], FullName = "Id", TypeName = "Int32"},
				new FilterTypeDescription{ DisplayName = _localizer["Status"], FullName = "Status", TypeName = "Enum", EnumNames = Enum.GetNames(typeof(QueueItemStatus))},
				new FilterTypeDescription{DisplayName = _localizer["Priority"], FullName = "Priority", TypeName = "Int32"},
				new FilterTypeDescription{DisplayName = _localizer["CurrentRetryNumber"], FullName = "CurrentRetryNumber", TypeName = "Int32"},
				new FilterTypeDescription{DisplayName = _localizer["DeadlineDate"], FullName = "DeadlineDate.Value", TypeName = "datetime"},
				new FilterTypeDescription{DisplayName = _localizer["PostponeDate"], FullName = "PostponeDate.Value", TypeName = "datetime"},
				new FilterTypeDescription{DisplayName = _localizer["CreationTime"], FullName = "CreationTime", TypeName = "datetime"},
				new FilterTypeDescription{DisplayName = _localizer["ProcessEndTime"], FullName = "ProcessEndTime.Value", TypeName = "datetime"},
				new FilterTypeDescription{DisplayName = _localizer["Comment"], FullName = "Comment", TypeName = "String"},
				new FilterTypeDescription{DisplayName = _localizer["Reference"], FullName = "Reference", TypeName = "String"},

				new FilterTypeDescription{ DisplayName = _localizer["ErrorType"], FullName = "ErrorType", TypeName = "Enum", EnumNames = Enum.GetNames(typeof(QueueItemErrorType))},
				new FilterTypeDescription{DisplayName = _localizer["ErrorComment"], FullName = "ErrorComment", TypeName = "String"},
			};
		}
	}

	/// <summary>
	/// The same access groups service is handed to the base class and also kept here, because
	/// Create uses it to look up the chosen group for the audit text.
	/// </summary>
	public QueuesController(IAuditService auditService,
							IStringLocalizer<QueuesController> localizer,
							IDataQueueListService dataQueueListService,
							IAccessGroupsService groupsService,
							ISettingsService settingsService,
							ILogger<QueuesController> logger,
							IValidator<DataQueueModelCreate> validator,
							IMasterUser user,
							IMapper mapper,
							IStringLocalizer<SharedResource> sharedLocalizer,
							IEventSubscriptionService eventSubscriptionService)
		: base(localizer, sharedLocalizer, auditService, settingsService, user, mapper, groupsService)
	{
		_localizer = localizer;
		_dataQueueListService = dataQueueListService;
		_accessGroupsService = groupsService;
		_logger = logger;
		_validator = validator;
		_eventSubscriptionService = eventSubscriptionService;
	}

	[PermissionAuthorize(PermissionEnum.ReadQueue)]
	public async Task<IActionResult> Index(int filterSetId = 0)
	{
		// The read is audited before anything is rendered.
		await AddAuditRecord(LoggableAction.Read);
		var requestSettings = HttpContext.GetRequestSettings();
		// The view model starts with no rows. The grid then loads its data through List, so paging
		// is never done here.
		var vm = PrepareVM<DataQueueListItem>((new List<DataQueueListItem>()).AsQueryable());
		return View(vm);
	}

	[PermissionAuthorize(PermissionEnum.ReadQueue)]
	[HttpPost]
	public async Task<DataQueueListResponse> List(DataQueueListRequest request)
	{
		try
		{
			// Skip and Take come straight from the request. The service returns one page of items
			// together with the total count for the whole filter.
			var data = await _dataQueueListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);

			// The total and the requested page size together let the grid work out how many pages
			// there are.
			return new DataQueueListResponse(data.Items, data.Total, request.Size);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Attempt to list data queues has failed.");
			// The exception is logged here, and the bare throw keeps the original stack trace for
			// the exception filter.
			throw;
		}
	}

	[PermissionAuthorize(PermissionEnum.ReadQueue)]
	[HttpPost]
	public async Task<IActionResult> ExportToCsv(DataQueueListRequest request, CancellationToken cancellationToken)
	{
		await AddAuditRecord(LoggableAction.Read, null, "Queues - export to CSV");

		// The limit is nullable and goes unchanged to the streaming helper, which decides how many
		// rows to write.
		int? csvLimit = await GetEffectiveCsvExportLimitAsync();

		// The headers must be set before streaming starts, because the body is written directly to
		// the response.
		Response.Headers.Append("Content-Disposition", "attachment; filename=queues.csv");
		Response.Headers.Append("Content-Type", "text/csv");

		// Each selector fills one CSV column, in this order. Line endings are stripped from the
		// description so that one queue always takes exactly one row. Dates use a fixed invariant
		// format, and an empty ModifiedOn gives an empty cell.
		await StreamCsvResponseAsync(
			_dataQueueListService.StreamAsync(request.FiltersSet, request.Sorters),
			cancellationToken,
			csvLimit,
			q => q.Name,
			q => q.Description?.ReplaceLineEndings("") ?? string.Empty,
			q => _localizer["NewElementsCount"] + ": " + q.State.NewElementsCount + ", " + _localizer["ProcessingElementsCount"] + ": " + q.State.ProcessingElementsCount,
			q => q.AccessGroup is not null ? q.AccessGroup.Name : string.Empty,
			q => q.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture),
			q => !q.ModifiedOn.HasValue ? "" : q.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)
		);

		// The body has already been written, so an empty result stops MVC from adding any further
		// content.
		return new EmptyResult();
	}

	[PermissionAuthorize(PermissionEnum.CreateQueue)]
	public async Task<IActionResult> Create()
	{
		// A new form is called with no selected values, so the New and Ready statuses start out
		// checked.
		var queueInput = new QueueInputModel
		{
			AccessGroupsList = await GetAvailableAccessGroupsAsync(),
			StrategyStatusesList = GetStrategyStatusesList(),
		};

		ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.CreateQueue);
		return View(queueInput);
	}

	[PermissionAuthorize(PermissionEnum.CreateQueue)]
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> Create(QueueInputModel queueInput)
	{
		var queueModel = queueInput.Queue;

		///В процессе валидации проверки элементов с disabled отсутсвуют на форме
		///для этого получаю их с формы напрямую
		var autoMarkedItems = queueInput.StrategyStatusesList == null
			? []
			: queueInput.StrategyStatusesList.Where(w => w.Selected && w.Disabled).Select(s => s.Value).ToList();

		// This makes sure the list exists so that the disabled items read above can be appended to
		// it.
		queueInput.SelectedStrategyStatuses ??= [];

		queueInput.SelectedStrategyStatuses?.AddRange(autoMarkedItems);

		// The unique strategy needs at least one status to compare against. Without one, a general
		// model error is added.
		if (queueModel.UseUniqueStrategy)
		{
			if (queueInput.SelectedStrategyStatuses == null || queueInput.SelectedStrategyStatuses.Count == 0)
			{
				ModelState.AddModelError("", _localizer["ReferenceUniqueStrategyStatusAbsenceError"]);
			}
		}

		// If retries are off, MaxRetries is 0. If retries are on but the field is blank, the count
		// defaults to 1; for example, UseRetries true with MaxRetries null saves 1.
		queueModel.MaxRetries = queueModel.UseRetries ? queueInput.MaxRetries ?? 1 : 0;
		queueModel.RetryDelay = queueInput.RetryDelay ?? 0;
		queueModel.AccessGroupId = queueInput.AccessGroupId;

		// UniqueStatuses is only set when something was selected. For example, selected values "0"
		// and "1" are stored as "0,1".
		if (queueInput.SelectedStrategyStatuses is not null && queueInput.SelectedStrategyStatuses.Count > 0)
		{
			queueModel.UniqueStatuses = string.Join(",", queueInput.SelectedStrategyStatuses);
		}

		// FluentValidation runs on the mapped create model, and its errors are added under their
		// property names, so those messages appear next to the matching fields.
		DataQueueModelCreate createModel = Mapper.Map<DataQueueModelCreate>(queueModel);
		var validationResult = await _validator.ValidateAsync(createModel);
		if (!validationResult.IsValid)
		{
			foreach (var error in validationResult.Errors)
			{
				ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
			}
		}

		// Both the manual strategy check and the validator errors block the save here.
		if (ModelState.IsValid)
		{
			var id = await _dataQueueListService.AddAsync(createModel);
			long? auditRecordId = id;
			// The access group is looked up only when one was chosen, and only to add its name to
			// the audit message.
			var group = queueInput.AccessGroupId is not null ? await _accessGroupsService.FindAsync(queueInput.AccessGroupId.Value) : null;
			await AddAuditRecord(LoggableAction.Create, auditRecordId, "Queue was created successfully. " + GetSelectedGroupString(group), createModel.Name);

			return RedirectToAction("Index");
		}

		// The dropdown and checkbox lists are not posted back in full, so they are rebuilt. The
		// checkboxes keep the statuses the user had selected.
		queueInput.AccessGroupsList = await GetAvailableAccessGroupsAsync();
		queueInput.StrategyStatusesList = GetStrategyStatusesList(queueInput.SelectedStrategyStatuses);

		ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.CreateQueue);

		return View(queueInput);
	}

	/// <summary>
	/// Each checkbox value is the status's integer as text. When selectedValues is passed, a status
	/// is checked only if its number is in that list, so an empty list checks nothing. Only a null
	/// list falls back to the New and Ready defaults.
	/// </summary>
	private static List<SelectListItem> GetStrategyStatusesList(List<string>? selectedValues = null)
	{
		var allItems = Enum.GetValues(typeof(QueueItemStatus)).Cast<QueueItemStatus>();

		return allItems.Select(s => new SelectListItem
		{
			Value = ((int)s).ToString("d"),
			Text = s.ToString(),
			Selected = selectedValues?.Contains(((int)s).ToString()) ?? (s == QueueItemStatus.New || s == QueueItemStatus.Ready),
		}).ToList();
	}

	/// <summary>
	/// The form only requires read permission. IsDisabled, set below, decides whether the user may
	/// actually change the queue.
	/// </summary>
	[PermissionAuthorize(PermissionEnum.ReadQueue)]
	public async Task<IActionResult> Edit(int id)
	{
		var queue = await _dataQueueListService.GetByIdAsync(id);
		if (queue is null)
		{
			return NotFound();
		}

		var queueInput = new QueueInputModel
		{
			Queue = Mapper.Map<DataQueueViewModel>(queue),
			MaxRetries = queue.MaxRetries,
			RetryDelay = queue.RetryDelay,
			AccessGroupId = queue.AccessGroupId,
			AccessGroupsList = await GetAvailableAccessGroupsAsync(),
			StrategyStatusesList = GetStrategyStatusesList([.. (queue.UniqueStatuses ?? "").Split(",", StringSplitOptions.RemoveEmptyEntries)]),
		};

		ViewBag.IsDisabled = await IsDisableEditViewModelAsync(queue.AccessGroupId, PermissionEnum.UpdateQueue);
		ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.UpdateQueue);

		await AddAuditRecord(LoggableAction.Read, queue.Id, "Queue \"" + queue.Name + "\" was read", queue.Name);
		return View(queueInput);
	}

	[PermissionAuthorize(PermissionEnum.UpdateQueue)]
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> Edit(QueueInputModel queueInput)
	{
		var queue = queueInput.Queue;

		///В процессе валидации проверки с disabled отсутсвуют на форме
		///их получаю с формы напрямую
		var autoMarkedItems = queueInput.StrategyStatusesList == null
			? []
			: queueInput.StrategyStatusesList.Where(w => w.Selected && w.Disabled).Select(s => s.Value).ToList();

		queueInput.SelectedStrategyStatuses ??= [];
		queueInput.SelectedStrategyStatuses?.AddRange(autoMarkedItems);

		if (queue.UseUniqueStrategy)
		{
			if (queueInput.SelectedStrategyStatuses == null || queueInput.SelectedStrategyStatuses.Count == 0)
			{
				ModelState.AddModelError("", _localizer["ReferenceUniqueStrategyStatusAbsenceError"]);
			}
		}

		// Unlike Create, no validator is run here. Only the unique-strategy check can block the
		// update.
		if (ModelState.IsValid)
		{
			try
			{
				// The stored queue is loaded before the update so the audit message can compare
				// the old values with the new ones.
				var queueRealySource = await _dataQueueListService.GetByIdAsync(queue.Id);
				var sourceQueue = new DataQueueModelEdit()
				{
					Id = queue.Id,
					Name = queue.Name,
					Description = queue.Description,
					MaxProcessingTime = queue.MaxProcessingTime,
					MaxExecutionTime = queue.MaxExecutionTime,
					UseRetries = queue.UseRetries,
					MaxRetries = queue.UseRetries ? queueInput.MaxRetries ?? 0 : 0,
					RetryDelay = queueInput.RetryDelay ?? 0,
					PutRetriedElementsAtTheEnd = queue.PutRetriedElementsAtTheEnd,
					UseUniqueStrategy = queue.UseUniqueStrategy,
					FailedQueueItemErrorType = queue.FailedQueueItemErrorType,
					SlaTotal = queue.SlaTotal,

					AccessGroupId = queueInput.AccessGroupId,
				};

				if (queueInput.SelectedStrategyStatuses is not null && queueInput.SelectedStrategyStatuses.Count > 0)
				{
					sourceQueue.UniqueStatuses = string.Join(",", queueInput.SelectedStrategyStatuses);
				}
				else
				{
					// Setting null explicitly clears any statuses that were stored before.
					sourceQueue.UniqueStatuses = null;
				}

				// The audit text is built from the stored and edited values, along with each one's
				// access group id.
				string auditMessage = await PrepareAuditData(queueRealySource, sourceQueue, e => queueRealySource.AccessGroupId, v => sourceQueue.AccessGroupId, "Queue");

				await _dataQueueListService.UpdateAsync(sourceQueue);
				// The audit record is written only after the update has succeeded.
				await AddAuditRecord(LoggableAction.Update, queue.Id, auditMessage, sourceQueue.Name);
			}
			catch (ConcurrentUpdateException ex)
			{
				// A concurrency conflict is logged and audited with its message, then rethrown to
				// the exception filter.
				_logger.LogError(ex, "Attempt to edit queue has failed");
				await AddAuditRecord(LoggableAction.Update, queue.Id, ex.Message, queue.Name);
				throw;
			}

			return RedirectToAction("Index");
		}

		ViewBag.IsDisabled = await IsDisableEditViewModelAsync(queue.AccessGroupId, PermissionEnum.UpdateQueue);
		queueInput.AccessGroupsList = await GetAvailableAccessGroupsAsync();

		queueInput.StrategyStatusesList = GetStrategyStatusesList(queueInput.SelectedStrategyStatuses);
		ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.UpdateQueue);

		// A failed edit is still audited, with the model state errors as its message.
		await AddAuditRecord(LoggableAction.Update, queue.Id, GetModelStateErrors(), queue.Name);
		return View(queueInput);
	}

	[PermissionAuthorize(PermissionEnum.DeleteQueue)]
	public async Task<IActionResult> Delete(int id)
	{
		var queue = await _dataQueueListService.GetByIdAsync(id);
		if (queue is null)
		{
			return NotFound();
		}

		var vm = Mapper.Map<DataQueueViewModelDelete>(queue);
		return View(vm);
	}

	[PermissionAuthorize(PermissionEnum.DeleteQueue)]
	[HttpPost, ActionName("Delete")]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> DeleteConfirmed(int id)
	{
		var queue = await _dataQueueListService.GetByIdAsync(id);
		if (queue is null)
		{
			return NotFound();
		}

		// Finds event subscriptions that reference this queue id under the
		// DataQueueStateChangedMessage type. Any match blocks the deletion.
		var dependentSubscriptions = await _eventSubscriptionService.ListSubscriptionsByUsedEntityIdAsync(id, "DataQueueStateChangedMessage");
		if (dependentSubscriptions.Count > 0)
		{
			var vm = new DataQueueViewModelDelete
			{
				Id = id,
				Name = queue.Name,
				DependentSubscriptions = dependentSubscriptions,
				ErrorMessage = SharedLocalizer["DependentEntitiesPresentErrorMessage"],
			};

			// The delete view is shown again, listing the dependent subscriptions and an error
			// message, and nothing is deleted.
			return View("Delete", (object)vm);
		}

		try
		{
			await _dataQueueListService.DeleteAsync(id);
			await AddAuditRecord(LoggableAction.Delete, queue.Id, "Deleted successfully", queue.Name);
			return RedirectToAction("Index");
		}
		catch (NotAuthorizedException)
		{
			// Authorization failures are rethrown unchanged, so they skip the generic handling
			// below.
			throw;
		}
		catch (Exception ex)
		{
			// Any other failure is logged and audited with its message, and the user is sent back
			// to the list without an error page.
			_logger.LogError(ex, "Attempt to delete queue has failed");
			await AddAuditRecord(LoggableAction.Delete, queue.Id, ex.Message, queue.Name);
			return RedirectToAction("Index");
		}
	}
}
