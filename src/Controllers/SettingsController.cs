/*
 * Backs the settings page and the maintenance-mode controls. Index reads each stored setting as a
 * string and parses it to an int or bool, falling back to 0 or false. It also loads the mail
 * accounts and warehouse settings into the view model. Each Update* action writes one setting
 * record, then adds an audit record under SECTION with the previous value returned by the write
 * and the current user's Login. The remaining actions hand off to services for secret-key
 * rotation, forcing password changes, mode switching, warehouse mapping and migration, AD group
 * sync and the default mail account. Several of them catch and log exceptions and answer with a
 * false result instead of an error.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Credentials;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Settings;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.StoredEntity;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Warehouse;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Enums.WarehouseStatic;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Controllers
{
	/// <summary>
	/// Контроллер настроек.
	/// </summary>
    public class SettingsController : Controller
    {
        private readonly IAuditService _auditService;
        private readonly IWarehouseSettingsProvider _warehouseSettingsProvider;
        private readonly IWarehouseSettingsToEntityService _warehouseSettingsToEntityService;
        private readonly IStorableEntitiesMigrationService _storableEntitiesMigrationService;
        private readonly ICredentialManager _credentialManager;
        private readonly IUserReadService _userReadService;
        private readonly IClaimService _claimService;
        private readonly IMapper _mapper;
        private readonly IStringLocalizer<SettingsController> _localizer;
        private readonly ILogger _logger;
        private readonly ISettingsService _settingsService;
        private readonly IActiveDirectoryGroupsSynchronizer _activeDirectoryGroupsSynchronizer;
        private readonly IMailAccountListService _mailAccountListService;
        private readonly RedirectPaths _redirectPaths;
        /// <summary>
        /// Current user; its Login is written as the author of every audit record added here.
        /// </summary>
        private readonly IMasterUser _user;

        /// <summary>
        /// Section name passed with every audit record this controller writes.
        /// </summary>
        private const string SECTION = "Settings";


        public SettingsController(
            IAuditService auditService,
            IWarehouseSettingsProvider warehouseSettingsProvider,
            IWarehouseSettingsToEntityService warehouseSettingsToEntityService,
            IStorableEntitiesMigrationService storableEntitiesMigrationService,
            ICredentialManager credentialManager,
            IUserReadService userReadService,
            IClaimService claimService,
            IMapper mapper,
            IStringLocalizer<SettingsController> localizer,
            ILogger<SettingsController> logger,
            ISettingsService settingsService,
            IActiveDirectoryGroupsSynchronizer activeDirectoryGroupsSynchronizer,
            IMailAccountListService mailAccountListService,
            RedirectPaths redirectPaths,
            IMasterUser user)
        {
            _auditService = auditService;
            _warehouseSettingsProvider = warehouseSettingsProvider;
            _warehouseSettingsToEntityService = warehouseSettingsToEntityService;
            _storableEntitiesMigrationService = storableEntitiesMigrationService;
            _credentialManager = credentialManager;
            _userReadService = userReadService;
            _claimService = claimService;
            _mapper = mapper;
            _localizer = localizer;
            _logger = logger;
            _settingsService = settingsService;
            _activeDirectoryGroupsSynchronizer = activeDirectoryGroupsSynchronizer;
            _mailAccountListService = mailAccountListService;
            _redirectPaths = redirectPaths;
            _user = user;
        }

        /// <summary>
        /// The settings page: the current values, which its controls change through the actions below.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.GetSettings)]
        [HttpGet]
        public async Task<IActionResult> Index()
        {
            // Settings are stored as strings, so these helpers parse them on read. An unparsable
            // or missing int reads as 0, e.g. "15" gives 15 and "abc" gives 0. A bool reads true
            // only when it parses as true; bool.TryParse ignores case, so the lower-case "true"
            // written by the Update* actions reads back correctly.
            async Task<int> IntAsync(SettingType type) => int.TryParse(await _settingsService.GetSettingsRecordAsync(type), out var value) ? value : 0;
            async Task<bool> BoolAsync(SettingType type) => bool.TryParse(await _settingsService.GetSettingsRecordAsync(type), out var value) && value;

            // Both lists are requested with int.MaxValue as the final argument and only their
            // Items are used. Every account and warehouse setting is turned into an id/name pair
            // below.
            var mailAccounts = (await _mailAccountListService.ListAsync(null, [], 0, int.MaxValue)).Items;
            var warehouseSettings = (await _warehouseSettingsProvider.List(null, [], 0, 0, int.MaxValue)).Items;
            // DefaultMailAccountId is the first account with DefaultMailAccountHeader set, or null
            // when none is flagged or the list is empty. WarehouseEntities lists every enum value;
            // each is mapped to a warehouse setting through UpdateEntityWarehouseSetting.
            return View(new SettingsViewModel
            {
                NotifyAboutRobotErrors = await BoolAsync(SettingType.NotifyAboutRobotErrors),
                DefaultDataQueueItemAwaitingTime = await IntAsync(SettingType.DefaultDataQueueItemAwaitingTime),
                CsvExportRecordsLimit = await IntAsync(SettingType.CsvExportRecordsLimit),
                UseCsvExportRecordsLimit = await BoolAsync(SettingType.UseCsvExportRecordsLimit),
                AdMinimumFilterLength = await IntAsync(SettingType.AdMinimumFilterLength),
                AdGroupsSynchronization = await BoolAsync(SettingType.ADGroupsSynchronization),
                DefaultMailAccountId = mailAccounts.FirstOrDefault(m => m.DefaultMailAccountHeader)?.Id,
                MailAccounts = mailAccounts.Select(m => new IdNameItem(m.Id, m.Name)).ToList(),
                WarehouseSettings = warehouseSettings.Select(w => new IdNameItem(w.Id, w.Name)).ToList(),
                WarehouseEntities = Enum.GetValues<WarehouseEntities>(),
            });
        }

        /// <summary>
        /// Returns no body. UpdateSettingsRecord returns the value being replaced, and that goes to
        /// the audit as oldValue. The setting's name identifies which setting changed.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpGet]
        public async Task UpdateNotificationSettings(bool notifyAboutRobotErrors)
        {
            var currentUserName = _user.Login;

            // bool.ToString gives "True" or "False"; it is lower-cased before storing, which
            // BoolAsync in Index parses either way.
            var oldValue = await _settingsService.UpdateSettingsRecord(SettingType.NotifyAboutRobotErrors, notifyAboutRobotErrors.ToString().ToLower());

            await _auditService.AddAuditRecord(currentUserName, LoggableAction.EHD_Edit,
                SECTION, 
                oldValue: oldValue, 
                parameter: nameof(SettingType.NotifyAboutRobotErrors));
        }

        /// <summary>
        /// A negative value is rejected: a localized model-state error is added and the method
        /// returns before anything is stored or audited. Zero is accepted.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpGet]
        public async Task UpdateDataQueuesSettings(int defaultDataQueueItemAwaitingTime)
        {
            var currentUserName = _user.Login;

            if (defaultDataQueueItemAwaitingTime < 0)
            {
                ModelState.AddModelError(SettingType.DefaultDataQueueItemAwaitingTime.ToString(),
                    _localizer["DefaultDataQueueItemAwaitingTimeShouldBeIntAndAboveOrEqualZero"]);

				return;
			}

			// The value is stored as a plain decimal string, e.g. 30 becomes "30", which IntAsync
			// in Index reads back.
			var oldValue = await _settingsService.UpdateSettingsRecord(
				SettingType.DefaultDataQueueItemAwaitingTime,
				defaultDataQueueItemAwaitingTime.ToString());

			await _auditService.AddAuditRecord(currentUserName, LoggableAction.EHD_Edit,
                SECTION, 
                oldValue: oldValue, 
                parameter: nameof(SettingType.DefaultDataQueueItemAwaitingTime));
        }


        /// <summary>
        /// Unlike the data-queue setting, a negative limit is clamped rather than rejected, so -5
        /// is stored as "0". The on/off flag is a separate setting written by
        /// UpdateUseCsvExportRecordsLimit.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpGet]
        public async Task UpdateCsvExportRecordsLimit(int limit)
        {
            if (limit < 0)
                limit = 0;

            var currentUserName = _user.Login;
            var oldValue = await _settingsService.UpdateSettingsRecord(SettingType.CsvExportRecordsLimit, limit.ToString());

            await _auditService.AddAuditRecord(currentUserName, LoggableAction.EHD_Edit, SECTION, oldValue: oldValue, parameter: nameof(SettingType.CsvExportRecordsLimit));
        }

        /// <summary>
        /// Stores the flag lower-cased, as the other bool settings are.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpGet]
        public async Task UpdateUseCsvExportRecordsLimit(bool useCsvExportRecordsLimit)
        {
            var currentUserName = _user.Login;

            var oldValue = await _settingsService.UpdateSettingsRecord(SettingType.UseCsvExportRecordsLimit, useCsvExportRecordsLimit.ToString().ToLower());

            await _auditService.AddAuditRecord(currentUserName, LoggableAction.EHD_Edit,
                SECTION,
                oldValue: oldValue,
                parameter: nameof(SettingType.UseCsvExportRecordsLimit));
        }

        /// <summary>
        /// Negative lengths are clamped to 0. Exceptions from both the update and the audit write
        /// are caught and discarded. The request therefore completes normally even when nothing was
        /// stored, or when the value changed but no audit record was added.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpGet]
        public async Task UpdateAdMinimumFilterLength(int adMinlength)
        {
            if (adMinlength < 0)
                adMinlength = 0;

            var currentUserName = _user.Login;

            try
            {
                var oldValue = await _settingsService.UpdateSettingsRecord(SettingType.AdMinimumFilterLength, adMinlength.ToString());

                await _auditService.AddAuditRecord(currentUserName, LoggableAction.EHD_Edit,
                    SECTION,
                    oldValue: oldValue,
                    parameter: nameof(SettingType.AdMinimumFilterLength));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rotation runs only when CredentialInfoIsUpToDate returns true; otherwise control falls
        /// through to Success = false. The response carries IsSuccess plus one HTML link per secret
        /// that failed to re-encrypt. That list is empty when nothing failed.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpPost]
        public async Task<JsonResult> ChangeSecretKey()
        {
            try
            {
                var credentialInfoIsCorrect = await _credentialManager.CredentialInfoIsUpToDate();
                if (credentialInfoIsCorrect)
                {
                    var result = await _credentialManager.ChangeCredentialInfo(true);
                    // GetEditSecretLink throws NotSupportedException for an unrecognized secret
                    // type. That happens inside the try, so one such secret makes the response
                    // Success = false with no links, even though ChangeCredentialInfo has already
                    // run.
                    var editLinks = result.FailedSecrets.Select(GetEditSecretLink).ToList();
                    // Each failed secret gets its own ErrorSecretKeyChanged audit record carrying
                    // its link. They are written in one batch, which is empty when nothing failed.
                    var auditRecords = editLinks.Select(p => new AuditRecord(_user.Login, LoggableAction.ErrorSecretKeyChanged, SECTION, p)).ToList();
                    await _auditService.AddAuditRecordsAsync(auditRecords);

                    // The SecretKeyChanged record is added only on overall success. The failure
                    // records above are written in either case.
                    if (result.IsSuccess)
                        await _auditService.AddAuditRecord(_user.Login, LoggableAction.SecretKeyChanged, SECTION, null, "Secret key has been changed");

                    return Json(new { Success = result.IsSuccess, ReferenceLinks = editLinks });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Attempt to change secret key has failed");
            }

            return Json(new { Success = false });
        }

        /// <summary>
        /// Maps a secret's runtime type to a localized label and an edit URL, taking the first arm
        /// that matches. For example, an Agent with Id 7 gets AGENT_EDIT(7). RpaParameter and
        /// AgentParameter share DATA_EDIT but have different labels, and Setting points at the mail
        /// settings page without an id.
        /// </summary>
        private string GetEditSecretLink(ISecretEntity secret)
        {
            var (entityName, link) = secret switch 
            {
                Agent _ => (_localizer[nameof(Agent)], _redirectPaths.AGENT_EDIT(secret.Id)),
                RpaParameter _ => (_localizer["Data"], _redirectPaths.DATA_EDIT(secret.Id)),
                AgentParameter _ => (_localizer["AgentData"], _redirectPaths.DATA_EDIT(secret.Id)),
                Setting _ => (_localizer["MailSettings"], _redirectPaths.MAIL_SETTINGS()),
                WarehouseSetting _ => (_localizer["Warehouse"], _redirectPaths.WAREHOUSE_SETTINGS(secret.Id)),
                IMailAccountSecretWrapper => (_localizer["MailAccount"], _redirectPaths.MAIL_ACCOUNT_EDIT(secret.Id)),
                _ => throw new NotSupportedException()
			};

            // Builds an anchor that opens in a new tab, with text shaped like "label (SecretKey)".
            return string.Format("<a href='{0}' target='_blank'>{1} ({2})</a>", link, entityName, secret.SecretKey);
        }

        #region Password change for users
        [PermissionAuthorize(PermissionEnum.EditSettings)]
		/// <summary>
		/// Выставляет пользователям у которых не стоит флаг PasswordChangeRequired, этот флаг.
		/// Соответственно сами пользователи, не смогут зайти без смены пароля.
		/// </summary>
		[HttpPost]
        public async Task RequestPasswordChangeFromAllUsers()
        {
            // Users are handled one at a time, with a claims read and at most one claim write
            // each.
            var users = await _userReadService.GetAllAsync();
            // true.ToString() is "True" (capitalized, unlike the lower-cased setting values). The
            // comparison below is exact, so a stored "true" is rewritten as "True".
            var newValue = true.ToString();
            foreach(var user in users)
            {
                var claims = await _claimService.GetClaimsAsync(user.Id);
                // A null claims list is treated like a user with no PasswordChangeRequired claim.
                var claim = claims?.FirstOrDefault(f => f.Type == "PasswordChangeRequired");

                // Only users whose claim is missing or differs are updated, so a repeated request
                // rewrites nothing for users already flagged.
                if(claim == null || claim.Value != newValue) 
                    await _claimService.UpdateClaimAsync(user.Id, "PasswordChangeRequired", newValue);
            }

            // One audit record is written after the whole loop. If a claim update throws mid-loop,
            // users already processed stay flagged and no audit record is added.
            await _auditService.AddAuditRecord(_user.Login, LoggableAction.EMU_PasswordChange, SECTION, null, "Password change requested for all users");
        }

		#endregion

        #region Maintenance mode
		/// <summary>
		/// Отображает страницу перехода в режим обслуживания/нормальный режим.
		/// </summary>
		[Route("Maintenance")]
        [PermissionAuthorize(PermissionEnum.GetMaintenanceMode)]
        [ApiExplorerSettings(IgnoreApi = true)]
		[HttpGet]
        public IActionResult MaintenancePageGet()
        {
            // The view name is given explicitly because it differs from the action name.
            return View("MaintenanceMode");
        }
        
        /// <summary>
        /// Устанавливает аварийный режим работы.
        /// </summary>
        [Route("Emergencymode")]
        [PermissionAuthorize(PermissionEnum.EditMaintenanceMode)]
        [HttpPost]
        public async Task<IActionResult> SetEmergencyMode()
        {
            // The action-level Route attributes give these endpoints fixed paths such as
            // /Emergencymode rather than controller/action paths. Each returns 200 with no body
            // once the service call completes.
            await _settingsService.EmergencyModeProcessStartAsync();
            return Ok();
        }

        /// <summary>
        /// Устанавливает нормальный режим работы.
        /// </summary>
        [Route("Normalmode")]
        [PermissionAuthorize(PermissionEnum.EditMaintenanceMode)]
        [HttpPost]
        public async Task<IActionResult> SetNormalMode()
        {
            await _settingsService.NormalModeProcessStartAsync();
            return Ok();
        }

        /// <summary>
        /// Устанавливает режим обслуживания.
        /// </summary>
        [Route("Maintenancemode")]
        [PermissionAuthorize(PermissionEnum.EditMaintenanceMode)]
        [HttpPost]
        public async Task<IActionResult> SetMaintenanceMode([FromBody] MaintenanceModeParams maintenanceModeParams)
        {
            // The parameters are bound from the JSON request body and passed through unchanged.
            await _settingsService.MaintenanceModeProcessStartAsync(maintenanceModeParams);
            return Ok();
        }

        /// <summary>
        /// Запрос данных для обновления режима работы в UI (и отображения прогресс-бара при подготовке перехода в режим обслуживания).
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [PermissionAuthorize(PermissionEnum.GetMaintenanceMode)]
        [HttpGet]
        public async Task<JsonResult> GetMaintenanceStatus()
        {
            // The service's status object is serialized as it is.
            var status = await _settingsService.GetMaintenanceStatusAsync();
            return Json(status);
        }
        #endregion


        #region WarehouseSettingsToEntity

        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpPost]
        public async Task<JsonResult> UpdateEntityWarehouseSetting(string entity, int warehouseSettingId)
        {
            // The non-generic Enum.TryParse is case-sensitive here and also accepts numeric
            // strings such as "1". An unparsable entity or a warehouseSettingId of 0 returns false
            // without any change.
            if (!Enum.TryParse(typeof(WarehouseEntities), entity, out var storageEntity)
                || warehouseSettingId == 0)
	            return Json(false);

            // TryParse yields a boxed object, so it is cast back to WarehouseEntities.
            await _warehouseSettingsToEntityService.UpdateAsync((WarehouseEntities)storageEntity, warehouseSettingId);

            return Json(true);
        }

        #endregion

        #region EntityMigrator

        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpPost]
        public async Task<JsonResult> StartWarehouseMigration(string entity)
        {
            try
            {
                // Same entity parsing as UpdateEntityWarehouseSetting. An unknown name returns
                // false before the migration service is touched.
                if (!Enum.TryParse(typeof(WarehouseEntities), entity, out var storageEntity))
	                return Json(false);


                var storableEntitiesMigratorSettings = new StorableEntitiesMigratorSettings()
                {
                    WarehouseEntity = (WarehouseEntities)storageEntity
                };

                // The settings object carries only the entity. The service's own result is
                // returned to the client, while an exception is logged and becomes false.
                var result = await _storableEntitiesMigrationService.TryStartMigrationAsync(storableEntitiesMigratorSettings);
				return Json(result);
			}
            catch (Exception ex)
            {
                _logger.LogError("Migration starting {entity} error: {ex}", entity, ex);
            }

            return Json(false);
        }

        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpPost]
        public async Task<JsonResult> StopWarehouseMigration()
        {
            try
            {
                // Returns true once StopMigrationAsync completes and false if it throws.
                await _storableEntitiesMigrationService.StopMigrationAsync();
                return Json(true);
            }
            catch (Exception ex)
            {
                _logger.LogError("Migration stopping error: {ex}", ex);
            }

            return Json(false);
        }

        [PermissionAuthorize(PermissionEnum.GetSettings)]
        [HttpGet]
        public async Task<JsonResult> WarehouseMigrationInProcess()
        {
            try
            {
                // The answer is the inverse of availability: true means a migration is running and
                // no new one is available. Unlike the other migration actions, errors are logged
                // and then rethrown, so the client receives an error response instead of false.
                var isAvailable = await _storableEntitiesMigrationService.MigrationIsAvailableAsync();
                return Json(!isAvailable);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
                throw;
            }
        }

		#endregion

		#region AD Synchronization

        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpPost]
        public async Task<JsonResult> SynchronizeAdGroups()
        {
            try
            {
                // Returns true when synchronization completes; any exception is logged and
                // reported as false.
                await _activeDirectoryGroupsSynchronizer.SynchronizeGroupsAsync();
                return Json(true);
            }
            catch (Exception ex)
            {
                _logger.LogError("AD groups synchronization error: {ex}", ex);
            }

            return Json(false);
        }

        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpGet]
        public async Task UpdateAdGroupsSynchronizationSetting(bool synchronize)
        {
            // Stored lower-cased; Index reads it back as AdGroupsSynchronization.
            var oldValue = await _settingsService.UpdateSettingsRecord(SettingType.ADGroupsSynchronization, synchronize.ToString().ToLower());
            await _auditService.AddAuditRecord(_user.Login, LoggableAction.EHD_Edit, SECTION, oldValue: oldValue, parameter: nameof(SettingType.ADGroupsSynchronization));
        }

        #endregion

        #region MailAccount

        /// <summary>
        /// The audit record is written only after SetDefaultAsync succeeds. It carries the new id,
        /// a message and the DefaultMailAccount setting name.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EditSettings)]
        [HttpPost]
        public async Task<JsonResult> UpdateDefaultMailAccount(long id)
        {
            try
            {
                await _mailAccountListService.SetDefaultAsync(id);

                await _auditService.AddAuditRecord(_user.Login, LoggableAction.EHD_Edit, SECTION, id.ToString(), $"Default mail account changed to ID: {id}", nameof(SettingType.DefaultMailAccount));

                return Json(new { Success = true });
            }
            catch (MailAccountUsedByWorkflowException e)
            {
                _logger.LogError(e, "Failed to update default mail account. Mail account is used");
                return Json(new { Success = false, ErrorMessage = _localizer["MailAccountCannotSetAsDefaultUsedInWorkflow"].Value });
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to update default mail account");
                return Json(new { Success = false });
            }
        }

		#endregion

	}
}
