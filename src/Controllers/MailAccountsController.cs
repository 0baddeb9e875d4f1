/*
 * Serves the mail account settings screens: a paged grid, a streamed CSV export,
 * create/edit/delete forms and mail server connectivity checks rendered as Razor components. Form
 * posts run the FluentValidation validator and copy its errors into ModelState, map the view model
 * to the settings entity with AutoMapper, persist through the list service and then write an audit
 * record. Every form render, including re-renders after a failed post, must refill the
 * CanSetAccessGroups and AccessGroupsList ViewData entries the views read. Deletion takes two
 * steps: a confirmation page, then a post that re-checks dependent processes and redirects back
 * with a message when any exist.
 */
using AutoMapper;
using FluentValidation;
using Master.Filters;
using Master.Models.MailAccounts.Request;
using Master.Models.MailAccounts.Response;
using Master.Pages.MailAccounts.Components;
using Master.Services.Presentation;
using Master.Services.Presentation.Lists;
using Master.UserAuth.Permissions;
using Master.ViewModels.MailAccounts;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonMailAccountSettings = EVVIVIO.Master.Common.Models.Entities.MailAccountSettings;
using BusinessLogicStringExtensions = EVVIVIO.Master.BusinessLogic.Extensions.StringExtensions;

namespace Master.Controllers;

/// <summary>
/// Exceptions that leave an action, including those rethrown by List and by the
/// NotAuthorizedException branch of DeleteConfirmed, pass to this filter.
/// </summary>
[TypeFilter(typeof(CommonExceptionFilter<MailAccountsController>))]
public class MailAccountsController : AbstractTabulatorController, IPresentationController
{
    /// <summary>
    /// Besides view text, this localizer translates the message keys returned by the validator and
    /// by the connectivity service into display strings.
    /// </summary>
    private readonly IStringLocalizer<Shared.SharedResource> _sharedLocalizer;
    private readonly IStringLocalizer<MailAccountsController> _localizer;
    /// <summary>
    /// Handles listing, streaming, lookup, create, update, delete and dependency queries; the other
    /// mail service below is used only by CheckEmailConnectivityById.
    /// </summary>
    private readonly IMailAccountListService _mailAccountListService;
    private readonly IMailAccountsService _mailAccountsService;
    private readonly IMailServerConnectivityService _mailServerConnectivityService;
    private readonly IValidator<MailAccountSettingsViewModel> _validator;
    /// <summary>
    /// Consulted only by the GET forms, to show a warning when credential information is not up to
    /// date; the POST actions do not repeat the check.
    /// </summary>
    private readonly IEncryptionService _encryptionService;
    private readonly ILogger<MailAccountsController> _logger;
    private readonly IMapper _mapper;

    protected override Sections Section => Sections.MailSettings;

    /// <summary>
    /// Also camel-cased by FieldNames to look up the column definitions used for the CSV header.
    /// </summary>
    protected override string ControllerName => "MailAccounts";

    public MailAccountsController(IStringLocalizer<MailAccountsController> localizer,
        IStringLocalizer<Shared.SharedResource> sharedLocalizer,
        IMailAccountListService mailAccountListService,
        IMailAccountsService mailAccountsService,
        IMailServerConnectivityService mailServerConnectivityService,
        IAccessGroupsService accessGroupsService,
        IAuditService auditService,
        ISettingsService settingsService,
        IValidator<MailAccountSettingsViewModel> validator,
        IEncryptionService encryptionService,
        IMasterUser user,
        IMapper mapper,
        ILogger<MailAccountsController> logger) : base(localizer,
            sharedLocalizer,
            auditService,
            settingsService,
            user,
            mapper,
            accessGroupsService)
    {
        _sharedLocalizer = sharedLocalizer;
        _mailAccountListService = mailAccountListService;
        _mailAccountsService = mailAccountsService;
        _mailServerConnectivityService = mailServerConnectivityService;
        _validator = validator;
        _encryptionService = encryptionService;
        _logger = logger;
        _localizer = localizer;
        _mapper = mapper;

    }

    /// <summary>
    /// Builds the CSV header by taking the grid's column titles, dropping the first and putting the
    /// shared "DefaultMailAccountSettings" title in its place. With ten column definitions the
    /// header still has ten entries; with none it holds only the replacement title. The order must
    /// match the value selectors in ExportToCsv, whose first selector is the default-account flag.
    /// </summary>
    protected override string[] FieldNames()
    {
        var columnDefinition = ColumnDefinitionsProvider.PrepareCsvDefinition(BusinessLogicStringExtensions.ToCamelCase(ControllerName), Localizer, _sharedLocalizer);
        var header = new List<string> { _sharedLocalizer["DefaultMailAccountSettings"] };
        header.AddRange(columnDefinition.Select(p => p.Title).Skip(1));

        return header.ToArray();
    }

    [PermissionAuthorize(PermissionEnum.Read_MailAccounts)]
    public async Task<IActionResult> Index()
    {
        await AddAuditRecord(LoggableAction.Read, null, "", "");

        // The model carries no rows; the grid's data is returned by the List action instead.
        var vm = PrepareVM(new List<MailAccountListItem>().AsQueryable());

        return View(vm);
    }

    [PermissionAuthorize(PermissionEnum.Read_MailAccounts)]
    [HttpPost]
    public async Task<MailAccountListResponse> List(MailAccountListRequest request)
    {
        try
        {
            var listResult = await _mailAccountListService.ListAsync(request.FiltersSet, request.Sorters, request.Skip, request.Take);
            // Total is the full match count from the service, while Items holds only the page
            // selected by Skip and Take.
            return new MailAccountListResponse(listResult.Items, listResult.Total, request.Size);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Attempt to list mail account settings has failed.");
            // Rethrowing after logging keeps the failure visible to the exception filter instead
            // of returning an empty list.
            throw;
        }
    }

    [PermissionAuthorize(PermissionEnum.Read_MailAccounts)]
    [HttpPost]
    public async Task<IActionResult> ExportToCsv(MailAccountListRequest request, CancellationToken cancellationToken)
    {
        await AddAuditRecord(LoggableAction.Read, null, "MailAccounts - export to CSV", "");
        // The limit is resolved before any output so it can be handed to the streaming helper
        // along with the rows.
        var csvExportLimit = await GetEffectiveCsvExportLimitAsync();
        // Headers are set before streaming starts, because once the body begins to flush they can
        // no longer be changed.
        Response.Headers.Append("Content-Disposition", "attachment; filename=mail_accounts.csv");
        Response.Headers.Append("Content-Type", "text/csv");

        // Selectors are written in this order as CSV columns. The default flag becomes a localized
        // Yes or No, collections are joined with commas, a CreatedOn of DateTime.MinValue is
        // treated as unset and written empty, and dates use a fixed day.month.year 24-hour pattern
        // with the invariant culture so output does not depend on server culture.
        await this.StreamCsvResponseAsync(
            _mailAccountListService.StreamAsync(request.FiltersSet, request.Sorters),
            cancellationToken,
            csvExportLimit,
            m => _sharedLocalizer[m.DefaultMailAccountHeader ? "Yes" : "No"],
            m => m.Name,
            m => m.Logins.ToGroupString(","),
            m => m.Emails.ToGroupString(","),
            m => m.MailServers.ToGroupString(","),
            m => m.AuthenticationType.ToString(),
            m => m.Description ?? string.Empty,
            m => m.AccessGroup?.Name ?? string.Empty,
            m => m.CreatedOn != DateTime.MinValue ? m.CreatedOn.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty,
            m => m.ModifiedOn.HasValue ? m.ModifiedOn.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty);

        // The body has already been written to Response, so no further content is returned.
        return new EmptyResult();
    }

    [PermissionAuthorize(PermissionEnum.Create_MailAccounts)]
    public async Task<IActionResult> Create()
    {
        // Only adds a warning to the form; it does not stop the page from rendering or the later
        // post from saving.
        if (!await _encryptionService.CredentialInfoIsUpToDate())
            ModelState.AddModelError(string.Empty, _sharedLocalizer["CredentialInfoIsNotUpToDate"]);

        MailAccountSettingsViewModel model = new ();
        ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.Create_MailAccounts);
        ViewData["AccessGroupsList"] = await GetAvailableAccessGroupsAsync(null);

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.Create_MailAccounts)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create(MailAccountSettingsViewModel model)
    {
        // Validator errors are merged into ModelState next to any model-binding errors, so the
        // single IsValid check below covers both.
        var validationResult = await _validator.ValidateAsync(model);
        if (!validationResult.IsValid)
        {
            foreach (var error in validationResult.Errors)
                ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
        }

        if (ModelState.IsValid)
        {
            var mailAccount = _mapper.Map<CommonMailAccountSettings>(model);

            // The returned id is used only for the audit record that follows.
            var id = await _mailAccountListService.CreateAsync(mailAccount);

            await AddAuditRecord(LoggableAction.Create, id, "Mail account settings created successfully", mailAccount.Username);

            return RedirectToAction("Index");
        }
        // Reached only on invalid input; the access group data must be rebuilt because ViewData
        // does not survive between requests.
        ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.Create_MailAccounts);
        ViewData["AccessGroupsList"] = await GetAvailableAccessGroupsAsync(null);
        return View(model);
    }

    /// <summary>
    /// Requires only read permission, so users without update rights can open the form; IsDisabled
    /// below decides whether it is editable.
    /// </summary>
    [PermissionAuthorize(PermissionEnum.Read_MailAccounts)]
    public async Task<IActionResult> Edit(long id)
    {
        if (!await _encryptionService.CredentialInfoIsUpToDate())
            ModelState.AddModelError(string.Empty, _sharedLocalizer["CredentialInfoIsNotUpToDate"]);

        var mailAccount = await _mailAccountListService.GetByIdAsync(id);
        if (mailAccount == null)
            return NotFound();

        var model = _mapper.Map<MailAccountSettingsViewModel>(mailAccount);

        // Depends on the stored account's access group and on update permission; the view reads it
        // to lock the form.
        ViewBag.IsDisabled = await IsDisableEditViewModelAsync(mailAccount.AccessGroupId, PermissionEnum.Update_MailAccounts);
        ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.Update_MailAccounts);
        ViewData["AccessGroupsList"] = await GetAvailableAccessGroupsAsync(null);
        // The read is audited only after the account is found; a missing id returns 404 without an
        // audit entry.
        await AddAuditRecord(LoggableAction.Read, mailAccount.Id, "Mail account settings read", mailAccount.Username);

        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.Update_MailAccounts)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(MailAccountSettingsViewModel model)
    {
        var validationResult = await _validator.ValidateAsync(model);
        if (!validationResult.IsValid)
        {
            foreach (var error in validationResult.Errors)
                ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
        }


        if (ModelState.IsValid)
        {
            var mailAccount = _mapper.Map<CommonMailAccountSettings>(model);

            try
            {
                await _mailAccountListService.UpdateAsync(mailAccount);

                await AddAuditRecord(LoggableAction.Update, mailAccount.Id, "Mail account settings updated successfully", mailAccount.Username);

                return RedirectToAction("Index");
            }
            catch (MailAccountUsedByWorkflowException)
            {
                ModelState.AddModelError("IsDefault", _sharedLocalizer["MailAccountCannotSetAsDefaultUsedInWorkflow"]);
            }
        }

        // Recomputed from the posted AccessGroupId, since the stored entity is not reloaded on
        // this path.
        ViewBag.IsDisabled = await IsDisableEditViewModelAsync(model.AccessGroupId, PermissionEnum.Update_MailAccounts);
        ViewData["CanSetAccessGroups"] = await _currentUser.CanSetAccessGroupsAsync(PermissionEnum.Update_MailAccounts);
        ViewData["AccessGroupsList"] = await GetAvailableAccessGroupsAsync(null);
        return View(model);
    }

    [PermissionAuthorize(PermissionEnum.Delete_MailAccounts)]
    public async Task<IActionResult> Delete(long id, string message = null)
    {
        var mailAccount = await _mailAccountListService.GetByIdAsync(id);
        if (mailAccount == null)
            return NotFound();

        var model = new MailAccountDeleteViewModel
        {
            Id = mailAccount.Id,
            Name = mailAccount.Name,
            IsDefault = mailAccount.IsDefault,
            AccessGroupName = mailAccount.AccessGroup?.Name,
            Description = mailAccount.Description,
            DependentProcesses = await _mailAccountListService.ListDependentProcessesAsync(id)
        };

        if (!string.IsNullOrEmpty(message))
        {
            ViewBag.ErrorMessage = message;
        }

        return View(model);
    }

    /// <summary>
    /// ActionName lets this handler answer POSTs to the same Delete route as the confirmation page.
    /// </summary>
    [HttpPost, ActionName("Delete")]
    [ValidateAntiForgeryToken]
    [PermissionAuthorize(PermissionEnum.Delete_MailAccounts)]
    public async Task<IActionResult> DeleteConfirmed(long id)
    {
        var mailAccount = await _mailAccountListService.GetByIdAsync(id);
        if (mailAccount == null)
            return NotFound();

        try
        {
            // Dependencies are checked again because they may have changed since the confirmation
            // page was rendered.
            var dependentProcesses = await _mailAccountListService.ListDependentProcessesAsync(id);
            if (dependentProcesses.Count > 0)
                throw new ReferencesFoundException(ReferenceType.MailAccount, dependentProcesses);
            
            await _mailAccountListService.DeleteAsync(id);

            await AddAuditRecord(LoggableAction.Delete, id, "Deleted successfully", mailAccount.Username);

            return RedirectToAction("Index");
        }
        catch (ReferencesFoundException)
        {
            // Goes back to the confirmation page with the localized message passed as a query
            // value; no audit record is written for this case.
            return RedirectToAction("Delete", new { id, message = _sharedLocalizer["MailAccountDependentEntitiesPresentErrorMessage"] });
        }
        catch (NotAuthorizedException)
        {
            // Rethrown so an authorization failure is not absorbed by the general handler below
            // and reaches the exception filter.
            throw;
        }
        catch (Exception exc)
        {
            // Any other failure is logged and audited with the exception text, then the user is
            // sent to the list with no message shown.
            _logger.LogError(exc, "Attempt to delete mail account settings has failed");
            await AddAuditRecord(LoggableAction.Delete, id, exc.Message, mailAccount.Username);
            return RedirectToAction("Index");
        }
    }

    [PermissionAuthorize(PermissionEnum.Read_MailAccounts)]
    [ValidateAntiForgeryToken]
    [HttpPost]
    //Usage: from the Create Email Account when there is no model for mailAccount
    public async Task<RazorComponentResult> CheckEmailConnectivity(MailAccountSettingsViewModel model)
    {
        var validationResult = await _validator.ValidateAsync(model);
        // Each entry is the localized form of a validator message, using the message as the
        // resource key.
        var errors = new List<string>();
        if (!validationResult.IsValid)
        {
            errors.Capacity = validationResult.Errors.Count;
            foreach (var error in validationResult.Errors)
            {
                ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
                errors.Add(_sharedLocalizer[error.ErrorMessage].Value);
            }
        }

        
        // Left empty when validation fails, so the component receives only the errors and no
        // protocol results.
        Dictionary<MailProtocols, string> connectivityResult = new ();
        if (ModelState.IsValid)
        {
            var mailAccount = _mapper.Map<CommonMailAccountSettings>(model);
            var checkResult = await _mailServerConnectivityService.CheckConnectivityAsync(mailAccount);

            // An empty value for a protocol stays empty; any other value is treated as a resource
            // key and replaced by its localized text, so {A: "", B: "Key"} becomes {A: "", B:
            // localized "Key"}.
            connectivityResult = checkResult
                .ToDictionary(p => p.Key, 
                    p => string.IsNullOrEmpty(p.Value) ? 
                        string.Empty : 
                        _sharedLocalizer[p.Value].Value);
        }
    
        // IsChecked and Errors are set here but not in CheckEmailConnectivityById, which sets
        // IsModal instead.
        return new RazorComponentResult<CheckEmailConnectivity>(new
        {
            IsChecked = true,
            Errors = errors,
            Results = connectivityResult
        });
    }

    [PermissionAuthorize(PermissionEnum.Read_MailAccounts)]
    [ValidateAntiForgeryToken]
    [HttpPost]
    // Usage: from the Email Accounts GRID when there is at least minimal information in Email Account entity in DB
    public async Task<RazorComponentResult> CheckEmailConnectivityById(long mailAccountId)
    {
        // Checks the stored entity as saved, without running the form validator first.
        var mailAccount = await _mailAccountsService.GetByIdAsync(mailAccountId);

        var checkResult = await _mailServerConnectivityService.CheckConnectivityAsync(mailAccount);

        // Uses the same rule as CheckEmailConnectivity: empty values stay empty and other values
        // are localized by key.
        var connectivityResult = 
            checkResult
                .ToDictionary(p => p.Key, 
                    p => string.IsNullOrEmpty(p.Value) ? 
                        string.Empty : 
                        _sharedLocalizer[p.Value].Value);

        // The outcome per protocol is carried in Results, shown in the list's modal.
        return new RazorComponentResult<CheckEmailConnectivity>(new
        {
            IsModal = true,
            Results = connectivityResult
        });
    }
}
