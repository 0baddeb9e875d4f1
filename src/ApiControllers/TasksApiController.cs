/*
 * Exposes a versioned HTTP API for starting and stopping task definitions, listing them, and
 * reading the status of queued task items. Each public action is a thin entry point that logs the
 * caller and passes its query-string or body input to a private helper. Starting, stopping and
 * listing write an audit record through the base class. The helpers use the definition, work-item
 * and work services to do the actual work. Execution is authorized both by the permission
 * attribute and by a per-definition check before any audit record is written or work is launched.
 */
using AutoMapper;
using Asp.Versioning;
using Master.ApiModels;
using Master.Attributes;
using Master.Models.ApiModels.Tasks;
using Master.Models.ApiModels.Tasks.Request;
using Master.Models.ApiModels.Tasks.Response;
using Master.Models.ApiModels.TasksApi;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.SerializationTypes;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using EVVIVIO.Master.Common.Models.Entities;
using System.Linq;

namespace Master.ApiControllers
{
	/// <summary>
	/// Every action is reached as api/Tasks/{method name}, so renaming a public method changes its
	/// URL. All actions need a Bearer token that satisfies the ApiTargetToken policy.
	/// </summary>
	[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
	[ApiVersion("1.0")]
	[Route("api/Tasks/[action]")]
	[ServiceFilter(typeof(ApiExceptionFilterAttribute<TasksApiController>))]
	[ApiController]
	[AuditDisplayName(Sections.TasksApiV1)]
	public class TasksApiController : AbstractApiControllerBase
	{
		private readonly IUserWorksService _workService;
		private readonly IWorkDefinitionListService _workDefinitionListService;
		private readonly IWorkItemsListService _workItemsListService;
		private readonly ILogger<TasksApiController> _logger;
		private readonly IMasterDatabaseFactory _masterDatabaseFactory;
		private readonly IMapper _mapper;

		protected override Sections Section => Sections.TasksApiV1;

		/// <summary>
		/// The audit service, current user, feature manager and authorization service go to the
		/// base class. The actions use them through inherited members such as AddAuditRecord,
		/// _currentUser and ThrowExceptionIfAuthorizationIsfailedAsync.
		/// </summary>
		public TasksApiController(IUserWorksService workService,
			IWorkDefinitionListService workDefinitionListService,
			IWorkItemsListService workItemsListService,
			ILogger<TasksApiController> logger,
			IMasterUser user,
			IMasterDatabaseFactory masterDatabaseFactory,
			IAuditService auditService,
			IFeatureManager featureManager,
			IMapper mapper,
			IAuthorizationService authorizationService) : base(auditService, user, featureManager, authorizationService)
		{
			_workService = workService;
			_workDefinitionListService = workDefinitionListService;
			_workItemsListService = workItemsListService;
			_logger = logger;
			_masterDatabaseFactory = masterDatabaseFactory;
			_mapper = mapper;
		}

		/// <summary>
		/// Начало работы задачи по Id
		/// </summary>
		/// <param name="taskId"></param>
		[PermissionAuthorize(PermissionEnum.ExecuteTask)]
		[HttpPost]
		public async Task<ActionResult<StartTaskResponse>> StartTask(int taskId)
		{
			string login = User.Identity.Name;
			_logger.LogInformation("StartTask was called by user '" + login + "'");
			return await StartTaskByIdInternalAsync(taskId);
		}

		/// <summary>
		/// Начало работы задачи по Id. При этом в задачу передаются параметры, которые не имеют ограничений по длине.
		/// Для корректной работы передайте в теле запроса заголовок <c>ContentType</c> равный <c>application/json</c>, а в теле запроса параметры в формате JSON
		/// </summary>
		/// <param name="taskId"></param>
		/// <param name="taskParametersRequest">Параметры отправляемые в задачу</param>
		[PermissionAuthorize(PermissionEnum.ExecuteTask)]
		[HttpPost]
		public async Task<ActionResult<StartTaskResponse>> StartTaskWithParametersFromBody(int taskId,
			[FromBody] TaskParametersRequest taskParametersRequest)
		{
			return await StartTaskByIdInternalAsync(taskId, taskParametersRequest);
		}

		/// <summary>
		/// Начало работы задачи по имени. Чтобы добавить параметры использую <see cref="StartTaskByNameWithParametersFromBody"/>. 
		/// </summary>
		/// <param name="taskName"></param>
		[PermissionAuthorize(PermissionEnum.ExecuteTask)]
		[HttpPost]
		[Obsolete("Из-за снятия ограничения на уникальность имен может выполнять не ту задачу которую хотел выполнить пользователь.")]
		public async Task<IActionResult> StartTaskByName(string taskName)
		{
			string login = User.Identity.Name;
			_logger.LogInformation("StartTaskByName was called by user '" + login + "'");
			return await StartTaskByNameInternalAsync(taskName);
		}

		/// <summary>
		/// Начало работы задачи по имени. Чтобы добавить параметры использую <see cref="StartTaskByNameWithParametersFromBody"/>. 
		/// </summary>
		/// <param name="inputData"></param>
		[PermissionAuthorize(PermissionEnum.ExecuteTask)]
		[HttpPost]
		[Obsolete("Из-за снятия ограничения на уникальность имен может выполнять не ту задачу которую хотел выполнить пользователь.")]
		public async Task<IActionResult> StartTaskByNameExt([FromBody] TaskStartByNameApiData inputData)
		{
			string login = User.Identity.Name;
			_logger.LogInformation("StartTaskByName was called by user '" + login + "'");
			return await StartTaskByNameInternalAsync(inputData.TaskName);
		}

		/// <summary>
		/// Начало работы задачи по имени
		/// Для корректной работы передайте в теле запроса заголовок <c>ContentType</c> равный <c>application/json</c>, а в теле запроса параметры в формате JSON
		/// </summary>
		/// <param name="taskName"></param>
		/// <param name="taskParametersRequest">Параметры отправляемые в задачу</param>
		/// <returns></returns>
		[PermissionAuthorize(PermissionEnum.ExecuteTask)]
		[HttpPost]
		[Obsolete("Из-за снятия ограничения на уникальность имен может выполнять не ту задачу которую хотел выполнить пользователь.")]
		public async Task<IActionResult> StartTaskByNameWithParametersFromBody(string taskName,
			[FromBody] TaskParametersRequest taskParametersRequest)
		{
			return await StartTaskByNameInternalAsync(taskName, taskParametersRequest);
		}

		/// <summary>
		/// Looks up the definition first and returns 404 before any permission check when it does
		/// not exist. Authorization then runs before the audit record and the stop call, so a
		/// refused caller leaves no stop audit entry. Only NotAuthorizedException is turned into a
		/// 403 with its message; other exceptions leave the action.
		/// </summary>
		[PermissionAuthorize(PermissionEnum.ExecuteTask)]
		[HttpPost]
		public async Task<IActionResult> StopTask(int taskId)
		{
			_logger.LogInformation("StopTask was called by user '" + _currentUser.Login + "'");
			try
			{
				var workDefinition = await _workDefinitionListService.GetDefinitionByIdAsync(taskId);
				if (workDefinition == null)
				{
					return NotFound();
				}
				await ThrowExceptionIfAuthorizationIsfailedAsync(workDefinition, PermissionEnum.ExecuteTask);
				var action = LoggableAction.TaskRunStopping;
				var objectName = workDefinition.Name;
				// The audit entry is written before StopAsync, so it is recorded even if stopping
				// later fails.
				await AddAuditRecord(action, taskId, "Task stop was initiated (manually)", objectName);
				await _workService.StopAsync(taskId);
			}
			catch (NotAuthorizedException e)
			{
				return StatusCode((int)System.Net.HttpStatusCode.Forbidden, e.Message);
			}
			return Ok();
		}
		
		/// <summary>
		/// Метод используемый для получения информации об известных системе определениях задач/sql-задач
		/// </summary>
		/// <param name="accessGroupName">Имя группы доступа</param>
		/// <returns>Объект ActionResult<GetTasksListResponse> если запрос прошел успешно, объект BadRequest в противном случае</returns>
		[PermissionAuthorize(PermissionEnum.ReadTasks)]
		[HttpGet]
		public async Task<ActionResult<GetTasksListResponse>> GetTaskList(string accessGroupName = null)
		{
			// The audit record is written before the lookup, so even requests that end with an
			// empty result are audited.
			await AddAuditRecord(LoggableAction.TaskQueueItemsListView);
			_logger.LogInformation("GetTaskList was called by user '" + _currentUser.Login + "'");
			return await GetTaskListInternalAsync(accessGroupName);
		}
		
		/// <summary>
		/// Метод используемый для получения информации об известных системе определениях задач/sql-задач
		/// </summary>
		/// <param name="inputData">Объект сформированный на основе входных параметров</param>
		/// <returns>Объект ActionResult<GetTasksListResponse> если запрос прошел успешно, объект BadRequest в противном случае</returns>
		[PermissionAuthorize(PermissionEnum.ReadTasks)]
		[HttpPost]
		public async Task<ActionResult<GetTasksListResponse>> GetTaskListExt([FromBody] TaskGetListByGroupApiData inputData)
		{
			await AddAuditRecord(LoggableAction.TaskQueueItemsListView);
			_logger.LogInformation("GetTaskList was called by user '" + _currentUser.Login + "'");
			return await GetTaskListInternalAsync(inputData.AccessGroupName);
		}

		/// <summary>
		/// Получение статуса задачи (в очереди|выполняется|выполнена и т.д.)
		/// </summary>
		/// <param name="ids">Идентификаторы задач, статус которых требуется получить (для передачи нескольких ID используйте , как разделитель)</param>
		/// <returns>Объект ActionResult<GetTaskQueueItemStatusResponse> если запрос прошел успешно, объект BadRequest в противном случае</returns>
		[ApiExplorerSettings(IgnoreApi = true)]
		[PermissionAuthorize(PermissionEnum.ReadTaskQueueItems)]
		[HttpGet]
		public async Task<ActionResult<GetTaskQueueItemStatusResponse>> GetTaskQueueItemsStatus([FromQuery] string ids)
		{
			return await GetTaskQueueItemsStatusAsync(ids);
		}
		
		/// <summary>
		///Получение статуса задачи (в очереди|выполняется|выполнена и т.д.)
		/// </summary>
		/// <param name="inputData">Объект сформированный на основе входных параметров</param>
		/// <returns>Объект ActionResult<GetTaskQueueItemStatusResponse> если запрос прошел успешно, объект BadRequest в противном случае</returns>
		[ApiExplorerSettings(IgnoreApi = true)]
		[PermissionAuthorize(PermissionEnum.ReadTaskQueueItems)]
		[HttpPost]
		public async Task<ActionResult<GetTaskQueueItemStatusResponse>> GetTaskQueueItemsStatusExt([FromBody] TaskQueueItemsGetStatusApiData inputData)
		{
			return await GetTaskQueueItemsStatusAsync(inputData.Ids);
		}
		
		#region preivate

		/// <summary>
		/// Shared by the query-string and body variants. It returns 400 as soon as any id fails to
		/// parse, then loads the items and trims them to what the caller may see.
		/// </summary>
		private async Task<ActionResult<GetTaskQueueItemStatusResponse>> GetTaskQueueItemsStatusAsync(string ids)
		{
			string login = User.Identity.Name;
			_logger.LogInformation("GetTaskQueueItemStatus was called by user '" + login + "'");
			if (!TryParseIds(ids, out var idList))
			{
				_logger.LogWarning("Validation error: incorrect ids.");
				return BadRequest();
			}

			var workItems = await _workItemsListService.GetByIdsAsync(idList);
			// Administrators see every requested item. Other users only see items whose queue has
			// no access group, or whose group is one of theirs. For example, with groups {3, 8},
			// items in queues with group 3 or with no group are kept, and an item in a group-5
			// queue is silently dropped rather than reported as forbidden.
			if (!_currentUser.IsAdmin)
			{
				var userAccessGroupIds = await _currentUser.GetAccessGroupIdsAsync();
				workItems = workItems.Where(w => w.WorkQueue.AccessGroupId == null || (w.WorkQueue.AccessGroupId != null && userAccessGroupIds.Contains((long)w.WorkQueue.AccessGroupId))).ToList();
			}
			var result = _mapper.Map<List<GetTaskQueueItemStatusResponse>>(workItems);
			return Ok(result);
		}
		
		/// <summary>
		/// Splits on commas and drops empty pieces, so "5,,7" yields [5, 7] and "" yields an empty
		/// list with a true result. A single non-numeric piece, as in "5,x", makes the whole parse
		/// fail. long.TryParse also accepts surrounding whitespace, so "5, 7" parses.
		/// </summary>
		static bool TryParseIds(string ids, out List<long> idList)
		{
			var stringIds = ids.Split(',', StringSplitOptions.RemoveEmptyEntries);
			idList = new List<long>(stringIds.Length);

			for (int i = 0; i < stringIds.Length; i++)
			{
				if (!long.TryParse(stringIds[i], out long id))
				{
					return false;
				}
				// i always equals the current count here, so Insert appends and keeps the input
				// order.
				idList.Insert(i, id);
			}
			return true;
		}

		/// <summary>
		/// Serves both id-based start actions. taskParametersRequest is null when no body was sent,
		/// and that null is what goes to the mapper.
		/// </summary>
		private async Task<ActionResult<StartTaskResponse>> StartTaskByIdInternalAsync(int taskId,
			TaskParametersRequest taskParametersRequest = null)
		{
			string login = User.Identity.Name;
			_logger.LogInformation("StartTask was called by user '" + login + "'");
			WorkDefinition workDefinition;
			// NotAuthorizedException becomes 403. Any other exception raised while loading,
			// authorizing or auditing becomes 404, and the exception itself is not logged.
			try
			{
				workDefinition = await _workDefinitionListService.GetDefinitionByIdAsync(taskId);

				await ThrowExceptionIfAuthorizationIsfailedAsync(workDefinition, PermissionEnum.ExecuteTask);
				var action = LoggableAction.TaskRunStarting;
				var objectName = workDefinition.Name;
				await AddAuditRecord(action, taskId, "Task launch was initiated (manually)", objectName);
			}
			catch (NotAuthorizedException e)
			{
				return StatusCode((int)System.Net.HttpStatusCode.Forbidden, e.Message);
			}
			catch
			{
				return NotFound();
			}

			// Starting only happens after the audit record has been written. The definition id
			// goes through unchanged, and the start type is marked as Api.
			var mappedParams = _mapper.Map<ParamsForSend>(taskParametersRequest);
			var result = await _workService.StartWorkAsync(new WorkLaunchModel
			{
				WorkDefinitionId = taskId,
				StartType = StartType.Api,
				SentParameters = mappedParams
			});
			
			// The queue id and the new work item id are cast to int for the response. The status
			// is sent both as the enum value and as its description text.
			StartTaskResponse startTaskResult = new StartTaskResponse(
				result.WorkItemStartStatus,
				result.WorkItemStartStatus.GetDescription(),
				(int)workDefinition.WorkQueueId,
				(int)result.WorkItemId.Value
			);
			
			return Ok(startTaskResult);
		}
		
		/// <summary>
		/// Serves the deprecated name-based actions. Unlike the id-based path, a
		/// NotAuthorizedException from the permission check is not caught here and leaves the
		/// action.
		/// </summary>
		private async Task<IActionResult> StartTaskByNameInternalAsync(string taskName,
			TaskParametersRequest taskParametersRequest = null)
		{
			// Only null or empty names are rejected. A whitespace-only name goes on to the lookup.
			if (string.IsNullOrEmpty(taskName))
			{
				_logger.LogWarning("Validation error: Task name is empty. Request: {@Request}", taskName);
				return BadRequest();
			}

			var workDefinition = await _workDefinitionListService.GetByNameAsync(taskName);
			if (workDefinition == null)
			{
				// A miss is still audited, with no object id and the requested name, so failed
				// name lookups show up in the audit trail.
				await AddAuditRecord(LoggableAction.TaskRunStarting, null, "Not found", taskName);
				return NotFound();
			}
			else
			{
				await ThrowExceptionIfAuthorizationIsfailedAsync(workDefinition, PermissionEnum.ExecuteTask);
			}

			await AddAuditRecord(LoggableAction.TaskRunStarting, workDefinition.Id,
				"Task launch was initiated (manually)", taskName);
			var mappedParams = _mapper.Map<ParamsForSend>(taskParametersRequest);
			var result = await _workService.StartWorkAsync(new WorkLaunchModel()
			{
				WorkDefinitionId = workDefinition.Id,
				StartType = StartType.Api,
				SentParameters = mappedParams
			});
			// The anonymous object is serialized to an indented JSON string and passed to Ok. The
			// client therefore gets a string payload rather than the StartTaskResponse shape, and
			// no queue id or work item id is included.
			var startTaskResult = new { Status = result.WorkItemStartStatus, Description = result.WorkItemStartStatus.GetDescription() };
			var jsonOptions = new JsonSerializerOptions() { WriteIndented = true };

			return Ok(JsonSerializer.Serialize(startTaskResult, jsonOptions));
		}
		
		/// <summary>
		/// A null or empty group name means no group filter, so every definition is listed. A group
		/// name that matches no AccessGroup returns 200 with no body, not an empty list or a 404.
		/// </summary>
		private async Task<ActionResult<GetTasksListResponse>> GetTaskListInternalAsync(string accessGroupName)
		{
			var filterSet = new WorkDefinitionListFilter();
			if (!string.IsNullOrEmpty(accessGroupName))
			{
				// Matches the first group with exactly this name. If several groups share the
				// name, only the first one found is used as the filter.
				var accessGroup = await _masterDatabaseFactory.QuerySingleAsync<AccessGroup>(async query =>
					await query.FirstOrDefaultAsync(f => f.Name == accessGroupName));

				var accessGroupId = accessGroup?.Id;
				if (!accessGroupId.HasValue)
				{
					return Ok();
				}
				// The filter value is the group id as text; for example, id 12 becomes "12".
				filterSet.FastFilters.Add(new FastFilterItem { ElementType = FilterElements.AccessGroup, Value = accessGroupId.ToString() });
			}
			// Page start 0 and size Int32.MaxValue fetch all matching definitions in one call. The
			// empty sorting array leaves the order to the list service.
			var queues = await _workDefinitionListService.ListAsync(filterSet,
				Array.Empty<ListSortingModel>(), 0, Int32.MaxValue);
			// Ids and queue ids are cast from the service's types to int. A missing access group
			// is returned as an empty string, and a missing queue id stays null.
			var result = queues.Items.Select(s => new GetTasksListResponse
			{
				Id = (int)s.Id,
				Name = s.Name,
				Description = s.Description,
				AccessGroupName = s.AccessGroup?.Name == null ? "" : s.AccessGroup?.Name,
				TaskQueueId = s.QueueId == null ? null : (int)s.QueueId
			});

			return Ok(result);
		}
		#endregion
	}
}
