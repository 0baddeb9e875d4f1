/*
 * Exposes JWT-authenticated HTTP endpoints that read, write and list stored data items through
 * IRpaParameterService, writing audit entries through the inherited AddAuditRecord. Each action
 * hands its arguments to a single service call. The Ext variants take those arguments from a JSON
 * body instead of the query string. Each Get and Set action then maps the exception type to a
 * status code: not found gives 404, not authorized gives 403, and the rest give 400. Success is
 * audited after the service call returns, while failures are audited inside the matching catch
 * block. The two list actions share one private helper that writes its audit entry first and masks
 * secret values before serializing.
 */
using System.Net.Mime;
using Asp.Versioning;
using Master.ApiModels;
using Master.Attributes;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Exceptions.DataExceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.SerializationTypes;
using Master.Shared;

namespace Master.ApiControllers
{
    /// <summary>
    /// Every action requires a JWT bearer token that satisfies the "ApiTargetToken" policy, on top
    /// of its own PermissionAuthorize attribute. Because the route template is api/Data/[action],
    /// each method name is its URL segment, for example GET api/Data/GetValueById?dataId=5.
    /// Renaming a method changes its public URL.
    /// </summary>
    [Authorize(AuthenticationSchemes = JwtBearerDefaults.AuthenticationScheme, Policy = "ApiTargetToken")]
    [ApiController]
    [Route("api/Data/[action]")]
    [AuditDisplayName(Sections.RpaDataApi)]
    public class DataApiController(IRpaParameterService rpaParameterService,
                                    IStringLocalizer<Shared.SharedResource> localizer,
                                    IAuditService auditService,
                                    IMasterUser user,
                                    IFeatureManager featureManager ,
                                    ILogger<DataApiController> logger) : AbstractApiControllerBase(auditService, user, featureManager)
    {
        #region Members

        /// <summary>
        /// Only these three dependencies are kept in this class; the audit service, user and
        /// feature manager are handed to the base constructor.
        /// </summary>
        private readonly IRpaParameterService _rpaParameterService = rpaParameterService;
        private readonly IStringLocalizer<Shared.SharedResource> _localizer = localizer;
        private readonly ILogger<DataApiController> _logger = logger;

        /// <summary>
        /// The section relation to the request
        /// </summary>
        protected override Sections Section => Sections.RpaDataApi;

        #endregion

        #region Get

        /// <summary>
        /// Reads need RpaDataApiGet and writes need RpaDataApiSet. Without a binding attribute,
        /// simple parameters such as dataId and agentId come from the query string, and an omitted
        /// agentId reaches the service as null.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.RpaDataApiGet)]
        [HttpGet]
        public async Task<ActionResult> GetValueById(int dataId, int? agentId=null)
        {
            try
            {
                var value = await _rpaParameterService.GetValueById(dataId, agentId);
                // The success audit follows the service call, so a read that throws is never
                // recorded as a successful read.
                await AddAuditRecord(LoggableAction.QueryByObject, dataId, $"Data \"{dataId}\" was read");

                return Ok(value);
            }
            catch (ItemNotFoundException e)
            {
                // A missing item returns 404 with the exception text and writes no audit record,
                // unlike the other failure paths.
                return NotFound(e.Message);
            }
            catch (NotAuthorizedException e)
            {
                // The ObjectResult below has no status code of its own, so it keeps the 403 set on
                // Response here. Dropping this line would send the message with a 200.
                Response.StatusCode = 403;
                await AddAuditRecord(LoggableAction.QueryByObject, dataId, e.Message);
                return new ObjectResult(e.Message);
            }
            catch (GetSecureDataException)
            {
                // A secure-data refusal returns 403 with an empty body and leaves no audit record
                // or log entry.
                Response.StatusCode = 403;
                return new ObjectResult(null);
            }
            catch (Exception e)
            {
                // Any other failure is audited with the exception text, logged as a warning with
                // the exception attached, and returned as 400 with that text in the body.
                await AddAuditRecord(LoggableAction.QueryByObject, dataId, e.Message);
                _logger.LogWarning(e, "Model validation failed. {Errors}", e.Message);
                return BadRequest(e.Message);
            }
        }


        [PermissionAuthorize(PermissionEnum.RpaDataApiGet)]
        [HttpGet]
        public async Task<ActionResult> GetValueByKey(string key, int? agentId = null)
        {
            try
            {
                var value = await _rpaParameterService.GetValueByKey(key, agentId);
                // A key lookup has no numeric object id, so the audit passes null and puts the key
                // into the message instead.
                await AddAuditRecord(LoggableAction.QueryByObject, null, $"Data key:\"{key}\" was read");

                return Ok(value);
            }
            catch (ItemNotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (NotAuthorizedException e)
            {
                Response.StatusCode = 403;
                await AddAuditRecord(LoggableAction.QueryByObject, null, e.Message);
                return new ObjectResult(e.Message);
            }
            catch (GetSecureDataException)
            {
                Response.StatusCode = 403;
                return new ObjectResult(null);
            }
            catch (Exception e)
            {
                await AddAuditRecord(LoggableAction.QueryByObject, null, e.Message);
                _logger.LogWarning(e, "Model validation failed. {Errors}", e.Message);
                return BadRequest(e.Message);
            }
        }

        [PermissionAuthorize(PermissionEnum.RpaDataApiGet)]
        [HttpPost]
        public async Task<ActionResult> GetValueByKeyExt([FromBody] DataGetByKeyApiModel inputData)
        {
            try
            {
                // Same flow as GetValueByKey, but key and agentId come from the JSON body, which
                // suits keys that are awkward in a query string.
                var value = await _rpaParameterService.GetValueByKey(inputData.Key, inputData.AgentId);
                await AddAuditRecord(LoggableAction.QueryByObject, null, $"Data key:\"{inputData.Key}\" was read");

                return Ok(value);
            }
            catch (ItemNotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (NotAuthorizedException e)
            {
                Response.StatusCode = 403;
                await AddAuditRecord(LoggableAction.QueryByObject, null, e.Message);
                return new ObjectResult(e.Message);
            }
            catch (GetSecureDataException)
            {
                Response.StatusCode = 403;
                return new ObjectResult(null);
            }
            catch (Exception e)
            {
                await AddAuditRecord(LoggableAction.QueryByObject, null, e.Message);
                _logger.LogWarning(e, "Model validation failed. {Errors}", e.Message);
                return BadRequest(e.Message);
            }
        }


        [PermissionAuthorize(PermissionEnum.RpaDataApiGet)]
        [HttpGet]
        public async Task<ActionResult> GetCredentialById(int dataId, int? agentId = null)
        {
            try
            {
                // This action has no GetSecureDataException handler. If the service throws one
                // here, it reaches the general catch and is audited and answered with 400, not
                // 403.
                var credential = await _rpaParameterService.GetCredentialById(dataId, agentId);
                await AddAuditRecord(LoggableAction.QueryByObject, dataId, $"Data \"{dataId}\" was read");

                return Ok(credential);
            }
            catch (ItemNotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (NotAuthorizedException e)
            {
                Response.StatusCode = 403;
                await AddAuditRecord(LoggableAction.QueryByObject, dataId, e.Message);
                return new ObjectResult(e.Message);
            }
            catch (Exception e)
            {
                await AddAuditRecord(LoggableAction.QueryByObject, dataId, e.Message);

                _logger.LogWarning(e, "Model validation failed. {Errors}", e.Message);
                return BadRequest(e.Message);
            }
        }


        [PermissionAuthorize(PermissionEnum.RpaDataApiGet)]
        [HttpGet]
        public async Task<ActionResult> GetCredentialByKey(string key, int? agentId = null)
        {
            try
            {
                // The credential is returned as-is in the response body; only the list endpoint
                // masks secret values.
                var credential = await _rpaParameterService.GetCredentialByKey(key, agentId);
                await AddAuditRecord(LoggableAction.QueryByObject, null, $"Data key: \"{key}\" was read");

                return Ok(credential);
            }
            catch (ItemNotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (NotAuthorizedException e)
            {
                Response.StatusCode = 403;
                await AddAuditRecord(LoggableAction.QueryByObject, null, e.Message);
                return new ObjectResult(e.Message);
            }
            catch (Exception e)
            {
                await AddAuditRecord(LoggableAction.QueryByObject, null, e.Message);
                _logger.LogWarning(e, "Model validation failed. {Errors}", e.Message);
                return BadRequest(e.Message);
            }
        }

        [PermissionAuthorize(PermissionEnum.RpaDataApiGet)]
        [HttpPost]
        public async Task<ActionResult> GetCredentialByKeyExt([FromBody] DataGetByKeyApiModel inputData)
        {
            try
            {
                var credential = await _rpaParameterService.GetCredentialByKey(inputData.Key, inputData.AgentId);
                await AddAuditRecord(LoggableAction.QueryByObject, null, $"Data key: \"{inputData.Key}\" was read");

                return Ok(credential);
            }
            catch (ItemNotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (NotAuthorizedException e)
            {
                Response.StatusCode = 403;
                await AddAuditRecord(LoggableAction.QueryByObject, null, e.Message);
                return new ObjectResult(e.Message);
            }
            catch (Exception e)
            {
                // Unlike the other getters, this general handler writes no log entry, only the
                // audit record.
                await AddAuditRecord(LoggableAction.QueryByObject, null, e.Message);
                return BadRequest(e.Message);
            }
        }

        #endregion

        #region Set

        [PermissionAuthorize(PermissionEnum.RpaDataApiSet)]
        [HttpPost]
        public async Task<ActionResult> SetValueById(int dataId, string value, string? description, DataType? type)
        {
            try
            {
                // description and type are nullable and are passed through unchanged, so the
                // service decides what an omitted value means for the stored item.
                await _rpaParameterService.UpdateByIdAsync(dataId, value, description, type);
                // The success audit message does not include the new value, so secrets written
                // through this action do not reach the audit trail.
                await AddAuditRecord(LoggableAction.Write, dataId, "Data item set value by Id successfully");
            }
            catch (ItemNotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (NotAuthorizedException e)
            {
                Response.StatusCode = 403;
                await AddAuditRecord(LoggableAction.Write, dataId, e.Message);
                return new ObjectResult(e.Message);
            }
            catch (ArgumentNullException e)
            {
                await AddAuditRecord(LoggableAction.Write, dataId, e.Message);
                // The response is the localized "FieldRequiredErrorMessage" template filled with
                // the localized name of the parameter the service reported. For example, a
                // ParamName of "value" yields that template with the translated word for "value".
                return BadRequest(string.Format(_localizer["FieldRequiredErrorMessage"], $"{_localizer[e.ParamName]}"));
            }
            catch (FormatException e)
            {
                // A format error is audited as PermissionError with no object id, and the section
                // name joined to the action name serves as the audit target. This differs from the
                // Write entries in the other handlers.
                await AddAuditRecord(LoggableAction.PermissionError, null, e.Message, Section + ".SetValueById");
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                await AddAuditRecord(LoggableAction.Write, dataId, e.Message);
                _logger.LogWarning(e, "Model validation failed. {Errors}", e.Message);
                return BadRequest(e.Message);
            }

            // Reached only when the service call and the audit both finished without throwing; it
            // returns 200 with no body.
            return Ok();
        }

        [PermissionAuthorize(PermissionEnum.RpaDataApiSet)]
        [HttpPost]
        public async Task<ActionResult> SetValueByIdExt([FromBody] DataSetValueByIdApiModel inputData)
        {
            try
            {
                // Body-bound form of SetValueById; every handler below matches it, using the
                // DataId from the body as the audit object id.
                await _rpaParameterService.UpdateByIdAsync(inputData.DataId, inputData.Value, inputData.Description, inputData.Type);
                await AddAuditRecord(LoggableAction.Write, inputData.DataId, "Data item set value by Id successfully");
            }
            catch (ItemNotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (NotAuthorizedException e)
            {
                Response.StatusCode = 403;
                await AddAuditRecord(LoggableAction.Write, inputData.DataId, e.Message);
                return new ObjectResult(e.Message);
            }
            catch (ArgumentNullException e)
            {
                await AddAuditRecord(LoggableAction.Write, inputData.DataId, e.Message);
                return BadRequest(string.Format(_localizer["FieldRequiredErrorMessage"], $"{_localizer[e.ParamName]}"));
            }
            catch (FormatException e)
            {
                await AddAuditRecord(LoggableAction.PermissionError, null, e.Message, Section + ".SetValueByIdExt");
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                await AddAuditRecord(LoggableAction.Write, inputData.DataId, e.Message);
                _logger.LogWarning(e, "Model validation failed. {Errors}", e.Message);
                return BadRequest(e.Message);
            }

            return Ok();
        }

        [PermissionAuthorize(PermissionEnum.RpaDataApiSet)]
        [HttpPost]
        public async Task<ActionResult> SetValueByKey(string key, string value, string? description, DataType? type)
        {
            try
            {
                // Unlike the id-based setters, this path goes through UpdateOrCreateByKeyAsync.
                // The audit entries carry a null object id and do not name the key.
                await _rpaParameterService.UpdateOrCreateByKeyAsync(key, value, description, type);
                await AddAuditRecord(LoggableAction.Write, null, "Data item set value by key successfully");

            }
            catch (ItemNotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (NotAuthorizedException e)
            {
                Response.StatusCode = 403;
                await AddAuditRecord(LoggableAction.Write, null, e.Message);
                return new ObjectResult(e.Message);
            }
            catch (ArgumentNullException e)
            {
                await AddAuditRecord(LoggableAction.Write, null, e.Message);
                return BadRequest(string.Format(_localizer["FieldRequiredErrorMessage"], $"{_localizer[e.ParamName]}"));
            }
            catch (FormatException e)
            {
                await AddAuditRecord(LoggableAction.PermissionError, null, e.Message, Section + ".SetValueByKey");
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                await AddAuditRecord(LoggableAction.Write, null, e.Message);
                _logger.LogWarning(e, "Model validation failed. {Errors}", e.Message);
                return BadRequest(e.Message);
            }

            return Ok();
        }

        /// <summary>
        /// This is the body-bound form of SetValueByKey. Only a missing field leaves no audit
        /// record here.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.RpaDataApiSet)]
        [HttpPost]
        public async Task<ActionResult> SetValueByKeyExt([FromBody] SetDataValueByKeyExtApiInput inputData)
        {
            try
            {
                // The body model here is SetDataValueByKeyExtApiInput, a different type from the
                // DataGetByKeyApiModel used by the read-side Ext actions.
                await _rpaParameterService.UpdateOrCreateByKeyAsync(inputData.Key, inputData.Value, inputData.Description, inputData.Type);
                await AddAuditRecord(LoggableAction.Write, null, "Data item set value by key successfully");
            }
            catch (ItemNotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (NotAuthorizedException e)
            {
                Response.StatusCode = 403;
                await AddAuditRecord(LoggableAction.Write, null, e.Message);
                return new ObjectResult(e.Message);
            }
            catch (ArgumentNullException e)
            {
                return BadRequest(string.Format(_localizer["FieldRequiredErrorMessage"], $"{_localizer[e.ParamName]}"));
            }
            catch (FormatException e)
            {
                // The audit target string ends in ".SetValueByKeyExt", so audit entries from the
                // two key setters can be told apart.
                await AddAuditRecord(LoggableAction.PermissionError, null, e.Message, Section + ".SetValueByKeyExt");
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                await AddAuditRecord(LoggableAction.Write, null, e.Message);
                _logger.LogWarning(e, "Model validation failed. {Errors}", e.Message);
                return BadRequest(e.Message);
            }

            return Ok();
        }

        #endregion

        #region List

        /// <summary>
        /// Omitting accessGroupName passes null to the service; how null filters the list is
        /// decided in ListAsync.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.RpaDataApiGet)]
        [HttpGet]
        public async Task<IActionResult> GetDataList(string? accessGroupName = null)
        {
            return await GetDataListInternalAsync(accessGroupName);
        }

        [PermissionAuthorize(PermissionEnum.RpaDataApiGet)]
        [HttpPost]
        public async Task<IActionResult> GetDataListExt([FromBody] GetDataListByGroupApiInput inputData)
        {
            // The POST form takes the group name from the JSON body and otherwise behaves the same
            // as GetDataList.
            return await GetDataListInternalAsync(inputData.AccessGroupName);
        }

        private async Task<IActionResult> GetDataListInternalAsync(string accessGroupName)
        {
            // The audit runs before the query, so a request is recorded even when ListAsync
            // throws. There is no try/catch here, so such exceptions propagate to the ASP.NET Core
            // pipeline instead of being mapped to 400.
            await AddAuditRecord(LoggableAction.QueryByObject, changedObjectId: null);
            var dataItems = await _rpaParameterService.ListAsync(accessGroupName);
            // Each item becomes an anonymous object, and Type is sent as the enum name rather than
            // its number. Password and Credential values are replaced by a fixed ten-asterisk
            // mask, and every other type returns its stored value. An item with no access group
            // gets an empty string instead of null.
            var dataList = dataItems.Select(s => new
            {
                Id = s.Id,
                Key = s.Key,
                Description = s.Description,
                Type = s.Type.ToString(),
                Value = s.Type == DataType.Password ||
                        s.Type == DataType.Credential
                                ? "**********"
                                : s.Value,
                AccessGroup = s.AccessGroup != null ? s.AccessGroup.Name : string.Empty
            });
            // JsonResult serializes the projection with the application's configured JSON options
            // and returns 200.
            return new JsonResult(dataList);
        }

        #endregion
    }
}
