/*
 * Implements the MVC screens for RPA parameters, which are typed key/value records that can carry
 * per-agent data and an access group. The form actions check that Value parses as its declared
 * DataType and then hand an RpaParameter entity to the business logic. The _Create and _GetHtml
 * actions render partial views for the create form and for single grid rows, and GetGridContent
 * serves the paged grid. Every outcome posts a localized alert and then either redirects within
 * the data-page context or returns 404 for ObjectNotFoundException.
 */
using System.Text.Encodings.Web;
using Master.HtmlHelpers.Utils;
using Master.HtmlHelpers;
using Master.Services.Extensions;
using Master.ViewModels.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.Extensions.Options;
using EVVIVIO.Master.BusinessLogic.Abstractions;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Models.Adaptors;
using EVVIVIO.Master.Common.Models.DTO.AccessGroups;
using EVVIVIO.Master.Common.Models.DTO.RpaParameters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.IDP.Core.Constants;
using EVVIVIO.Master.IDP.Core.Services;

#pragma warning disable CA1861

namespace Master.Controllers;

/// <summary>
/// The class-level attributes require an authenticated user and the RpaParameters feature toggle
/// for every action, including the partial renders and the grid endpoint.
/// </summary>
[Authorize]
[FeatureGate(FeatureToggles.Any.RpaParameters)]
public class RpaParametersController(
    ILoggingService loggingService,
    IRpaParameterBusinessLogic rpaParameterBusinessLogic,
    IAgentDataBusinessLogic agentDataBusinessLogic,
    IAccessGroupBusinessLogic accessGroupBusinessLogic,
    IToolbarAccessGroupsBusinessSettingsValueProvider toolbarAccessGroupsBusinessSettingsValueProvider,
    IOptions<MvcOptions> mvcOptions,
    IServiceCurrentUserAccessor currentUserAccessor) : BaseMvcController(agentDataBusinessLogic, toolbarAccessGroupsBusinessSettingsValueProvider, mvcOptions, currentUserAccessor)
{
    #region Actions

    /// <summary>
    /// Stacked Authorize attributes are all enforced, so the caller needs both the View and Delete
    /// policies.
    /// </summary>
    [Authorize(Policy = PermissionNames.RpaParameters.View)]
    [Authorize(Policy = PermissionNames.RpaParameters.Delete)]
    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> Delete(long id)
    {
        // Success goes to Index directly, but a failure goes through the data-page-context
        // redirect so the grid can keep its state.
        try
        {
            await rpaParameterBusinessLogic.DeleteAsync(id);
            this.AddAlert(CancellationToken, AlertType.Success, Localizer.Localize("DeleteSuccessAlert_message"));
            return RedirectToAction("Index");
        }
        catch (Exception ex)
        {
            // The alert is added before the 404 check, so it is queued even when the response is
            // NotFound.
            loggingService.LogError("Failed to delete rpa parameter", ex);
            this.AddAlert(CancellationToken, ex.GenerateAlert(Localizer, "DataItemMessages"));
            if (ex is ObjectNotFoundException)
            {
                return NotFound();
            }
        }

        // This is reached only after an exception that is not ObjectNotFoundException.
        return RedirectToActionInDataPageContext("Index");
    }

    /// <summary>
    /// Starts with an empty group list, and the form content itself is loaded later by the _Create
    /// partial.
    /// </summary>
    [Authorize(Policy = PermissionNames.RpaParameters.View)]
    [ControllerActionFeatureGate(FeatureToggles.RpaParameters.Create)]
    public IActionResult Create()
        => View(
            new RpaParameterViewModelCreate
            {
                GroupsList = []
            });

    [Authorize(Policy = PermissionNames.RpaParameters.View)]
    [ControllerActionFeatureGate(FeatureToggles.RpaParameters.Create)]
    [Authorize(Policy = PermissionNames.RpaParameters.Create)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    [ValidateAgentsDataInModel]
    public async Task<IActionResult> Create(RpaParameterViewModelCreate viewModel)
    {
        // A model-binding failure bounces back to the form with the posted values, so no format
        // check or save is attempted.
        if (!ModelState.IsValid)
        {
            this.AddModelStateErrorAlerts(CancellationToken);
            return RedirectToActionInDataPageContext(nameof(Create), viewModel);
        }

        try
        {
            // Despite its name, this holds only the key string that is copied into the new entity.
            var entity = viewModel.Key;

            // Blank values and String-typed values skip parsing, so an empty value is accepted for
            // any type. A type that is not listed falls to `_ => false` and is rejected.
            if (!string.IsNullOrWhiteSpace(viewModel.Value) && viewModel.Type != DataType.String)
            {
                var isValid = viewModel.Type switch
                {
                    DataType.Int32 => int.TryParse(viewModel.Value, out _),
                    DataType.Int64 => long.TryParse(viewModel.Value, out _),
                    DataType.Boolean => GetParsedBoolean(viewModel.Value, out _),
                    DataType.Float => float.TryParse(viewModel.Value, out _),
                    DataType.Credential => TryParseCredential(viewModel, out _),
                    _ => false,
                };

                // The message fills the format template with the localized "Value" label and the
                // localized type name, for example "DataType_Int32".
                if (!isValid)
                {
                    this.AddAlert(
                        CancellationToken,
                        alertType: AlertType.Error,
                        message: Localizer.Localize("DataItemMessages_error_FormatInvalid", Localizer.Localize("Common_Value"), GetLocalizedDataType(viewModel.Type)));

                    return RedirectToActionInDataPageContext(nameof(Create), viewModel);
                }
            }

            // The parameter and its agent data list go to the business logic together, so both are
            // saved in one call.
            await rpaParameterBusinessLogic.AddAsync(
                new RpaParameter
                {
                    Key = entity,
                    Description = viewModel.Description,
                    Type = viewModel.Type,
                    Value = viewModel.Value,
                    AccessGroupId = viewModel.AccessGroupId,
                },
                viewModel.AgentsDataList);

            this.AddAlert(CancellationToken, AlertType.Success, Localizer.Localize("AddDataItemAlert_success_message"));
            return RedirectToActionInDataPageContext("Index");
        }
        catch (Exception ex)
        {
            loggingService.LogError("Failed to create rpa parameter", ex);
            this.AddAlert(CancellationToken, ex.GenerateAlert(Localizer, "DataItemMessages"));
            // Any failure, including a missing object, returns to the create form here rather than
            // giving a 404.
            return RedirectToActionInDataPageContext(nameof(Create), viewModel);
        }
    }

    [Authorize(Policy = PermissionNames.RpaParameters.View)]
    public IActionResult Index() => View();

    /// <summary>
    /// The base helper applies the Kendo paging and sorting request to the business layer's page
    /// query and includes the entity properties listed by the base class.
    /// </summary>
    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> GetGridContent() =>
        await GetKendoPagedAndSortedResult(rpaParameterBusinessLogic.GetPageAsync, GetIncludedBusinessEntityProperties());

    /// <summary>
    /// Loads the existing record into the update view model. The null-forgiving operator hands any
    /// null result straight to the constructor.
    /// </summary>
    [Authorize(Policy = PermissionNames.RpaParameters.View)]
    [ControllerActionFeatureGate(FeatureToggles.RpaParameters.Edit)]
    public async Task<IActionResult> Update(long id)
    {
        // On ObjectNotFoundException the user gets a 404; on any other error they are redirected
        // to Index.
        try
        {
            return View(new RpaParameterViewModelUpdate((await rpaParameterBusinessLogic.GetByIdAsync(id))!));
        }
        catch (Exception ex)
        {
            loggingService.LogError("Failed to update rpa parameter", ex);
            this.AddAlert(CancellationToken, ex.GenerateAlert(Localizer, "DataItemMessages"));
            if (ex is ObjectNotFoundException)
            {
                return NotFound();
            }
        }

        return RedirectToActionInDataPageContext("Index");
    }

    [Authorize(Policy = PermissionNames.RpaParameters.View)]
    [ControllerActionFeatureGate(FeatureToggles.RpaParameters.Edit)]
    [Authorize(Policy = PermissionNames.RpaParameters.Edit)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    [ValidateAgentsDataInModel]
    public async Task<IActionResult> Update(RpaParameterViewModelUpdate viewModel)
    {
        // This mirrors Create, but the submitted Id identifies the record and agent data marked
        // for deletion is passed along.
        if (!ModelState.IsValid)
        {
            this.AddModelStateErrorAlerts(CancellationToken);
            return RedirectToActionInDataPageContext(nameof(Update), viewModel);
        }

        try
        {
            var entity = viewModel.Key;

            // Applies the same format rules as Create. For example, Type Boolean with Value "yes"
            // fails, while "1" or "True" passes.
            if (!string.IsNullOrWhiteSpace(viewModel.Value) && viewModel.Type != DataType.String)
            {
                var isValid = viewModel.Type switch
                {
                    DataType.Int32 => int.TryParse(viewModel.Value, out _),
                    DataType.Int64 => long.TryParse(viewModel.Value, out _),
                    DataType.Boolean => GetParsedBoolean(viewModel.Value, out _),
                    DataType.Float => float.TryParse(viewModel.Value, out _),
                    DataType.Credential => TryParseCredential(viewModel, out _),
                    _ => false,
                };

                if (!isValid)
                {
                    this.AddAlert(
                        CancellationToken,
                        alertType: AlertType.Error,
                        message: Localizer.Localize("DataItemMessages_error_FormatInvalid", Localizer.Localize("Common_Value"), GetLocalizedDataType(viewModel.Type)));

                    return RedirectToActionInDataPageContext(nameof(Update), viewModel);
                }
            }

            // The business logic receives the agent data to add or keep and, separately, the agent
            // data to delete.
            await rpaParameterBusinessLogic.UpdateAsync(
                new RpaParameter
                {
                    Id = viewModel.Id,
                    Key = entity,
                    Description = viewModel.Description,
                    Type = viewModel.Type,
                    Value = viewModel.Value,
                    AccessGroupId = viewModel.AccessGroupId,
                },
                viewModel.AgentsDataList,
                viewModel.AgentDataToDeleteList);

            this.AddAlert(CancellationToken, AlertType.Success, Localizer.Localize("UpdateDataItemAlert_success_message"));
            return RedirectToActionInDataPageContext("Index");
        }
        catch (Exception ex)
        {
            loggingService.LogError("Failed to update rpa parameter", ex);
            this.AddAlert(CancellationToken, ex.GenerateAlert(Localizer, "DataItemMessages"));
            if (ex is ObjectNotFoundException)
            {
                return NotFound();
            }

            // Unlike Create, a missing object gives a 404 here, and other errors return to the
            // update form.
            return RedirectToActionInDataPageContext(nameof(Update), viewModel);
        }
    }

    #endregion

    #region View Renders

    /// <summary>
    /// Renders the create-form partial, either copied from an existing parameter or pre-filled from
    /// query-string values.
    /// </summary>
    public async Task<IActionResult> _Create()
    {
        // Results travel to the partial through ViewBag rather than a typed model.
        async Task<IActionResult> SetViewModel(RpaParameterViewModelCreate? viewModel = null, List<AgentData>? agentDataList = null)
        {
            ViewBag.ViewModel = viewModel;
            ViewBag.AgentDataList = agentDataList;
            // The flag is true when the cookie setting yields a non-empty array and also when it
            // yields null, because a null Length is not 0. Only an empty array turns it off.
            ViewBag.CanSetAccessGroups = (await toolbarAccessGroupsBusinessSettingsValueProvider.GetAndProcessCookieAccessGroupsBusinessSettingValueAsync(CancellationToken))?.Length is not 0;
            return PartialView("_Create");
        }

        var agentDataIdList = GetFromQuery<IEnumerable<string>?>(nameof(RpaParameterViewModelCreate.AgentDataId));
        // A missing list counts as invalid because of the `is true` pattern, whereas an empty list
        // is valid since All over no items returns true.
        var isValidAgentDataIdList = agentDataIdList?.All(e => long.TryParse(e, out _)) is true;

        // Copy mode needs CopyData=true, a numeric Id and a valid agent data id list. Failing any
        // of these falls through to the query pre-fill below.
        if (GetFromQuery<bool>(nameof(RpaParameterViewModelCreate.CopyData))
                && long.TryParse(GetFromQuery(nameof(RpaParameterViewModelCreate.Id)), out var id)
                && isValidAgentDataIdList)
        {
            var entity = await rpaParameterBusinessLogic.GetByIdAsync(id, CancellationToken);

            if (entity is not null)
            {
                // Fetches the chosen agent data rows for this parameter, sorted by AgentId
                // ascending.
                var agentDataList = (await agentDataBusinessLogic
                        .GetCollectionAsync(
                            new QueryParameters<RpaParameterAgentsSpecificationParameters>
                            {
                                IsAscendingOrder = true,
                                OrderByPropertyName = nameof(AgentData.AgentId),
                                SpecificationParameters = new RpaParameterAgentsSpecificationParameters
                                {
                                    RpaParameterId = id,
                                    AgentdataDTOIdList =
                                        agentDataIdList?
                                        .Select(e =>
                                        {
                                            if (long.TryParse(e, out var longData))
                                            {
                                                return longData;
                                            }

                                            // This fallback is never reached in practice, because
                                            // every id was already checked as parseable above.
                                            return 0;
                                        })
                                        .ToList()
                                }
                            },
                            cancellationToken: CancellationToken))
                    .ToList();

                // A copy becomes a new create model, so the partial shows a fresh record with the
                // source's data.
                return await SetViewModel(entity.ToCreateViewModel(), agentDataList);
            }
        }

        // This path is also taken when copy mode is requested but the source entity is not found.
        return await SetViewModel(
            new RpaParameterViewModelCreate
            {
                Key = GetFromQuery<string?>(nameof(RpaParameterViewModelCreate.Key)),
                Description = GetFromQuery<string?>(nameof(RpaParameterViewModelCreate.Description)),
                Value = GetFromQuery<string?>(nameof(RpaParameterViewModelCreate.Value)),
                Type = GetEnumFromQuery<DataType>(nameof(RpaParameterViewModelCreate.Type)),
                AccessGroupId = GetFromQuery<long?>(nameof(RpaParameterViewModelCreate.AccessGroupId))
            });
    }

    /// <summary>
    /// Renders a single grid row. The null-forgiving operator passes a null entity straight to the
    /// row view model.
    /// </summary>
    public async Task<IActionResult> _GetHtml(long id)
    {
        return PartialView(
            "Partials/_RpaParametersRow",
            new RpaParameterViewModelUpdate((await rpaParameterBusinessLogic.GetByIdAsync(id))!));
    }

    #endregion

    #region Common

    /// <summary>
    /// Accepts what bool.TryParse accepts, such as "true" or "FALSE" in any case, plus the integers
    /// 0 and 1. For example, "1" gives true, "0" gives false, and "2" or "yes" is rejected.
    /// </summary>
    private static bool GetParsedBoolean(string value, out bool result)
    {
        if (bool.TryParse(value, out result))
        {
            return true;
        }

        if (int.TryParse(value, out var iresult) && (iresult is 0 || iresult is 1))
        {
            result = iresult == 1;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Valid only when Value yields a credential with a non-blank login and password. When there is
    /// agent data, at least one data attribute must be flagged as a password ("True" or "1"), or
    /// the number of attributes must equal the number of agent data entries.
    /// </summary>
    private bool TryParseCredential(BaseAgentDataViewModel viewModel, out AuthCredentialModel? credential)
    {
        credential = viewModel.Value?.GetAuthCredentialModel();

        // Because && binds tighter than ||, the agent-data clause fails only when all three parts
        // hold. For example, 3 agent entries, 2 attributes and none flagged is invalid, while 3
        // attributes or any flagged attribute is valid.
        return !(credential is null
                    || string.IsNullOrWhiteSpace(credential.Login)
                    || string.IsNullOrWhiteSpace(credential.Password)
                    || (viewModel.AgentsDataList ?? ViewBag.AgentDataList as List<AgentData>)?.Count is > 0 and var count
                    && !credential.DataAttributes.Any(e =>
                        e.Password?.Equals("True", StringComparison.InvariantCultureIgnoreCase) is true
                            || e.Password?.Equals("1") is true)
                    && credential.DataAttributes.Count != count);
    }

    /// <summary>
    /// Builds a resource key of the form "DataType_" followed by the type's string value, using the
    /// library's ParseToStringValue call with an empty-string argument.
    /// </summary>
    private string? GetLocalizedDataType(DataType? dataType)
        => Localizer.Localize($"DataType_{dataType.ParseToStringValue(string.Empty)}");

    #endregion
}
