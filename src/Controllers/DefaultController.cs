/*
 * Abstract base for the project screens, generic over a service that implements IProjectsService.
 * Page actions (AddView, AddFromView) redisplay the Add form on errors and redirect to version
 * creation on success. Script actions (BaseAdd, BaseEdit, BaseEditVersion, BaseDelete) answer JSON
 * shaped {success, message, id}. All of them share IsNameValid, which writes into ModelState. A
 * page's chosen stored filter lives in session under FilterKey, and every action first puts the
 * request settings into ViewData.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Services.Abstractions;
using Master.Interfaces;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Localization;

namespace Master.Controllers;

/// <summary>
/// Base of the projects screen: adding, editing and deleting a project and its versions, as pages
/// and as script (JSON) calls.
/// </summary>
[Authorize]
public abstract class DefaultController<TService> : Controller where TService : IProjectsService
{
    protected readonly TService CoreService;
    protected readonly IUsersService UsersService;
    protected readonly IHtmlLocalizer<Shared.SharedResource> SharedLocalizer;

    protected DefaultController(TService coreService, IUsersService userService, IHtmlLocalizer<Shared.SharedResource> sharedLocalizer, IConfiguration config)
    {
        CoreService = coreService;
        UsersService = userService;
        SharedLocalizer = sharedLocalizer;
    }

    /// <summary>
    /// Resolved from the request's services on each access, so it is usable only while a request is
    /// running.
    /// </summary>
    protected IMapper EnhancedMapper => HttpContext.RequestServices.GetRequiredService<IMapper>();

    /// <summary>
    /// Also resolved from the request's services on each access, so it is usable only during a
    /// request.
    /// </summary>
    protected IEventLogService _eventLogService => HttpContext.RequestServices.GetRequiredService<IEventLogService>();

    /// <summary>
    /// The pages read the request settings (the client's time zone) from ViewData.
    /// </summary>
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        // When the request carries no settings, the runtime time zone offset is used. Views must
        // read this exact key string.
        ViewData["RequestSetings"] = HttpContext.GetRequestSettings() ?? new RequestSettings { ClientTimeZoneOffset = RuntimeContext.TimeZoneOffset };
        base.OnActionExecuting(context);
    }

    /// <summary>
    /// Keeps the stored filter chosen for the page for the rest of the session.
    /// </summary>
    protected IActionResult SaveCustomizedFilters(GetPageName page, int filterToApplyId)
    {
        // For a page value P and filter 5, the session key "P.FilterToApply" holds 5 until the
        // session ends or the key is removed.
        HttpContext.Session.SetInt32(FilterKey(page), filterToApplyId);
        return RedirectToAction("Index");
    }

    /// <summary>
    /// Forgets the page's chosen stored filter when it is that one.
    /// </summary>
    protected IActionResult DeleteCustomFilter(GetPageName page, int filterToApplyId)
    {
        // The key is removed only when it holds this id, so deleting another filter keeps the
        // current choice. A missing key reads as null and matches no id.
        if (HttpContext.Session.GetInt32(FilterKey(page)) == filterToApplyId)
        {
            HttpContext.Session.Remove(FilterKey(page));
        }

        return RedirectToAction("Index");
    }

    protected Task<IActionResult> AddView(int? insertType)
    {
        ViewData["InsertType"] = insertType;
        // The group list is built with no group chosen, for a new project.
        return Task.FromResult<IActionResult>(View("Add", new ProjectViewModelIndex { AccessGroupsList = UsersService.SelectColumnsAuthorizedForUser(null) }));
    }

    /// <summary>
    /// Adds the project, then opens the upload of its first version.
    /// </summary>
    protected async Task<IActionResult> AddFromView(ProjectViewModelIndex model)
    {
        // On an invalid name the form is shown again with its ModelState errors.
        if (!IsNameValid(model))
        {
            // The list is rebuilt for the redisplayed form, this time passing the AccessGroupId
            // already chosen.
            model.AccessGroupsList = UsersService.SelectColumnsAuthorizedForUser(model.AccessGroupId);
            return View("Add", model);
        }

        // The id returned by AddAsync is what takes the user straight to creating the first
        // version.
        var id = await CoreService.AddAsync(model);
        return RedirectToAction("Create", "ProjectVersions", new { projectId = id });
    }

    /// <summary>
    /// Flattens every field's errors into one list of messages, which callers join with spaces.
    /// </summary>
    protected List<string> DisplayErrorValidationProcess() =>
        ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();

    protected IMasterUser GetCurrentUser() => CoreService.GetCurrentUser();

    /// <summary>
    /// Returns a nullable answer; callers treat only true as permission, so both null and false
    /// refuse.
    /// </summary>
    protected bool? IsAuthorizedForEdit(IMasterUser user, long projectId) => CoreService.IsAuthorizedForEdit(user, projectId);

    protected async Task<IActionResult> BaseAddVersion(TService service, IUsersService userService, long projectId, long? workDefinitionVersionId)
    {
        // Only checks that the project exists; otherwise it answers 404 without redirecting.
        if (await service.GetByIdForViewEditProcess(projectId) == null)
        {
            return NotFound();
        }

        return RedirectToAction("Create", "ProjectVersions", new { projectId });
    }

    protected async Task<IActionResult> BaseAdd(TService service, IUsersService userService, ProjectViewModelIndex model)
    {
        if (!IsNameValid(model))
        {
            // An id of -1 tells the script that no project was created.
            return Json(new { success = false, message = string.Join(" ", DisplayErrorValidationProcess()), id = -1 });
        }

        var id = await service.AddAsync(model);
        return Json(new { success = true, message = string.Empty, id });
    }

    protected async Task<IActionResult> BaseEdit(TService service, IUsersService userService, ProjectViewModelIndex model, bool isWizard)
    {
        // Rights are checked before the name, so a caller without rights gets the rights message
        // and not validation errors.
        if (IsAuthorizedForEdit(service.GetCurrentUser(), model.Id) != true)
        {
            return Json(new { success = false, message = SharedLocalizer["ErroradministratorDeleteOrEdit"].Value, id = model.Id });
        }

        if (!IsNameValid(model))
        {
            return Json(new { success = false, message = string.Join(" ", DisplayErrorValidationProcess()), id = model.Id });
        }

        await service.UpdateAsync(model);
        // isWizard is echoed back with the result.
        return Json(new { success = true, message = string.Empty, id = model.Id, isWizard });
    }

    protected async Task<IActionResult> BaseEditVersion(TService service, IUsersService userService, ProjectVersionViewModelEdit model, long currentProjectId, string description)
    {
        // Rights are checked on currentProjectId, while the id in the answer is the version's
        // model.Id.
        if (IsAuthorizedForEdit(service.GetCurrentUser(), currentProjectId) != true)
        {
            return Json(new { success = false, message = SharedLocalizer["ErroradministratorDeleteOrEdit"].Value, id = model.Id });
        }

        await service.UpdateVersionAsync(model, currentProjectId, description);
        return Json(new { success = true, message = string.Empty, id = model.Id });
    }

    protected async Task<IActionResult> BaseDelete(TService service, long projectId)
    {
        await service.DeleteAsync(projectId);
        return Json(new { success = true, message = string.Empty, id = projectId });
    }

    private bool IsNameValid(ProjectViewModelIndex model)
    {
        // An empty or whitespace-only name adds a RequiredField error. Because the method returns
        // ModelState.IsValid, earlier binding errors also make it false.
        if (string.IsNullOrWhiteSpace(model.Name))
        {
            ModelState.AddModelError(nameof(model.Name), SharedLocalizer["RequiredField"].Value);
        }

        return ModelState.IsValid;
    }

    /// <summary>
    /// Builds the session key from the page value's string form, for example "P.FilterToApply".
    /// </summary>
    private static string FilterKey(GetPageName page) => $"{page}.FilterToApply";
}
