/*
 * Serves the project pages and their AJAX endpoints: the filtered project list, add and edit
 * views, redirects into work definition version creation or transfer, and deletion of projects and
 * project versions. Most of the work is handed to the project service, the user service and the
 * base controller helpers (BaseAdd, BaseEdit, BaseEditVersion, BaseDelete, BaseAddVersion), which
 * get the same instances the constructor passes up. AJAX actions wrap their main call in try/catch
 * and return JSON with a success flag and message instead of throwing. Edit access is checked in
 * layers: attribute filters, a group membership test for non-internal users, then a direct run of
 * the edit authorization filter.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Services;
using EVVIVIO.Master.Common.Services.Abstractions;
using Master.HtmlHelpers;
using Master.Pages.Common.Elements.FilterPanel;
using Master.Requests;
using Master.Services;
using Master.Services.Abstractions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVVIVIO.Master.Common.Enums;
using Master.Interfaces;
using EVVIVIO.Master.BusinessLogic.Abstractions.FeaturesServices;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authentication;
using EVVIVIO.Master.Workflows.Contracts;

namespace Master.Controllers
{
    /// <summary>
    /// The generic argument ties the base controller to the project service, so inherited helpers
    /// such as SaveCustomizedFilters and the Base* methods act on projects.
    /// </summary>
    public class ProjectsController : DefaultController<IProjectsService>
    {
        private readonly IConfiguration _config;

        private readonly IProjectsService _coreService;

        private readonly IUtilitiesService _utilitiesService;

        private readonly IHtmlLocalizer<Shared.SharedResource> _sharedLocalizer;

        /// <summary>
        /// Used only by Edit, to turn the project's dependent work definition ids into table rows
        /// bound to the chosen project version.
        /// </summary>
        private readonly IWorkDefinitionFeaturesService<WorkDefinitionViewModelTable> _workDefinitionFeaturesService;

        private readonly IUsersService _userService;

        /// <summary>
        /// Every dependency except the work definition feature service is also handed to the base
        /// class, so this controller and its base share the same service instances.
        /// </summary>
        public ProjectsController(IConfiguration config
            , IProjectsService coreService
            , IUtilitiesService dswUtilitiesService
            , IHtmlLocalizer<Shared.SharedResource> sharedLocalizer
            , IUsersService userService
            , IWorkDefinitionFeaturesService<WorkDefinitionViewModelTable> workDefinitionFeaturesService)
            : base(coreService, userService, sharedLocalizer, config)
        {
            _config = config;

            _coreService = coreService;
            _utilitiesService = dswUtilitiesService;
            _sharedLocalizer = sharedLocalizer;
            _workDefinitionFeaturesService = workDefinitionFeaturesService;
            _userService = userService;
        }

        #region CRUD

        /// <summary>
        /// Bound to both GET and POST so the filter panel can post its state back to the same list
        /// page.
        /// </summary>
        [AuthorizeUserAction(ActionType.IndexProject_Master)]
        [HttpGet, HttpPost]
        public async Task<IActionResult> Index(
            IndexPageRequest request = null
            , String cancelButton = null)
        {
            // Any non-blank cancel value ends the list flow and returns to the home page in the
            // root area, before filters are built.
            if (!String.IsNullOrWhiteSpace(cancelButton))
            {
                return RedirectToAction("Index", "Home", new { area = "" });
            }

            var v = new List<ProjectViewModelFilter>();

            #region Filters

            // Builds the filter tree limited to the access groups the user may see, then flattens
            // only its direct children into the list the view model process receives.
            foreach (var p in new FilterTreeElementViewModel<ProjectViewModelFilter>(
                ProjectViewModelFilter.Constructor(filterAccessGroup: _userService.SelectColumnsAuthorizedForUser<Int64?>()), _sharedLocalizer).Childs)
            {
                v.Add(p.Value);
            }

            #endregion

            // The null-conditional skips the reset when no view model is created, so View gets
            // null in that case; when the session holds the HomePageHasPermission key an empty
            // string is passed instead of "ProjectAdd".
            return View
            (
                request
                .CreateViewModelProcess<IProjectsService, ProjectViewModelTable, ProjectViewModelFilter, EVVIVIO.Master.Common.Models.Entities.RpaProject>
                (
                    _coreService,
                    v
                )?.ResetViewProcess<ProjectViewModelFilter>
                (
                    _userService.SelectActionsForController(this),
                    _sharedLocalizer,
                    "Project",
                    HttpContext.Session.Keys.Contains("HomePageHasPermission")
                    ? String.Empty : "ProjectAdd"
                )
            ); ;
        }

        /// <summary>
        /// Passes the project page name so the base helper saves the filter under the project list.
        /// </summary>
        [HttpGet]
        public IActionResult SaveCustomizedFilters([FromQuery(Name = "filterToApplyId")] int filterToApplyId)
        {
            return SaveCustomizedFilters(GetPageName.Project, filterToApplyId);
        }

        [HttpGet]
        public IActionResult DeleteCustomFilter([FromQuery(Name = "filterToApplyId")] int filterToApplyId)
        {
            return DeleteCustomFilter(GetPageName.Project, filterToApplyId);
        }

        /// <summary>
        /// Counts filter instances whose text contains at least one '#', so an instance with
        /// several '#' still adds only one; a null panel or empty instance list returns success
        /// true with no message.
        /// </summary>
        [HttpGet]
        public IActionResult FilterProjectsSizeValidation(FilterPanelViewModel filterpanelviewmodel)
        {

            if (filterpanelviewmodel == null || filterpanelviewmodel.FilterInstances.Count == 0)
            {
                return Json(new
                {
                    success = true,
                    message = "",
                });
            }

            // With a limit of 3, four marked instances give a count of 4, so success becomes true
            // and the localized maximum-filters message is returned; three or fewer give success
            // false and an empty message.
            int maxProjectFiltersAllowed = 3;
            int maxProjectFilters = 0;

            foreach (var item in filterpanelviewmodel.FilterInstances)
            {

                String value = item.ToString();

                var searchRegex = new Regex("[#]", RegexOptions.Compiled);
                var matchesProjectfilters = searchRegex.Matches(value).Cast<Match>().Select(match => match.Value);

                maxProjectFilters += matchesProjectfilters.Count() == 0 ? 0 : 1;

            }

            return Json(new
            {
                success = maxProjectFilters > maxProjectFiltersAllowed,
                message = (maxProjectFilters > maxProjectFiltersAllowed ? _sharedLocalizer["MaximumFilesErrorMessage"].Value :"") ,
            });
        }
        /// <summary>
        /// The optional insertType from the query is passed through unchanged to the base AddView
        /// helper.
        /// </summary>
        [AuthorizeUserAction(ActionType.ProjectAdd_Master)]
        [HttpGet]
        public async Task<IActionResult> Add([FromQuery(Name = "insertType")] int? insertType = null)
        {
            return await AddView(insertType);
        }

		[AuthorizeUserAction(ActionType.ProjectAdd_Master)]
        [HttpPost]
        public async Task<IActionResult> Add(ProjectViewModelIndex pX)
        {
            return await AddFromView(pX);
        }

        /// <summary>
        /// Needs both the route id and a projectVersionId query value; if either is missing the
        /// request ends as NotFound before any service call.
        /// </summary>
        [AuthorizeUserAction(ActionType.ProjectEdit_Master)]
        [HttpGet, HttpPost]
        public async Task<IActionResult> Edit(Int64? id)
        {
            if (id == null || !Request.Query.TryGetValue("projectVersionId", out var projectVersionIdValue))
            {
                return NotFound();
            }

            // The query value must be numeric, because it goes straight to Int64.Parse.
            var workDefinitionVersionId = Int64.Parse(projectVersionIdValue);

            var projectViewModel = await _coreService.GetByIdForViewEditProcess(id.GetValueOrDefault());

            // A version id of 0 is treated like a missing project, so
            // /Projects/Edit/5?projectVersionId=0 ends as NotFound after the project has been
            // loaded.
            if (projectViewModel == null || workDefinitionVersionId == 0)
            {
                return NotFound();
            }

            // Resolves the project version from the project id and the version id in the query;
            // the resulting entity supplies both the view's Version and the version id used for
            // the dependent lookups below.
            var projectVersion = _coreService.GetDefaultProjectVersion(id.GetValueOrDefault(), workDefinitionVersionId);

            if (projectVersion == null)
            {
                return NotFound();
            }

            var projectVersionViewModel = EnhancedMapper.Map<EVVIVIO.Master.Common.ViewModels.ProjectVersionViewModelTable>(projectVersion);

            projectViewModel.Version = projectVersionViewModel;

            //Fetch dependent wd for display
            var dependentWorkDefinitions = projectViewModel.DependedWorkDefinitions;

            //reset
            projectViewModel.DependedWorkDefinitions = null;

            // The ids kept from the view model are swapped for full table view models tied to this
            // project version, so the view shows rows and not raw ids.
            var dependentWorkDefinitionsViewModels = await _workDefinitionFeaturesService
                .GetByIdsForTableList(dependentWorkDefinitions, projectVersion.Id);

            projectViewModel.DependedWorkDefinitions = dependentWorkDefinitionsViewModels;

            //Populate Select List
            projectViewModel.AccessGroupsList = _userService
                .SelectColumnsAuthorizedForUser(projectViewModel.AccessGroupId);

            //Permission Check
            var user = _coreService.GetCurrentUser();

            // A user who is not an internal user needs access rights in at least one group of the
            // select list; the loop stops at the first match.
            if (!user.IsRalterixUser())
            {
                Boolean isMemberOfOneGroup = false;

                foreach (var item in projectViewModel.AccessGroupsList)
                {
                    var X = _coreService.TestAccessRightUserForGroup(Convert.ToInt64(item.Value), user);

                    if (X)
                    {
                        isMemberOfOneGroup = true;
                        break;
                    }
                }

                // Having no group with access gives BadRequest, not NotFound, so the response
                // tells a denied edit apart from a missing project.
                if (!isMemberOfOneGroup)
                    return BadRequest();

                //Member of the current group
                AuthorizeUserAction act = new AuthorizeUserAction(ActionType.ProjectEdit_Master);
                // Runs the edit authorization check directly after the group test, because this
                // branch does not rely on the attribute alone.
                act.OnAuthorizationDirect(this);

                // These flags tell the view to lock the private flag and access group fields for
                // users outside the internal branch.
                ViewData["CanSetIsPrivate"] = false;
                ViewData["CanSetAccessGroups"] = false;
            }
            else
            {
                // internal user : can do everything
                ViewData["CanSetIsPrivate"] = true;
                ViewData["CanSetAccessGroups"] = true;
            }

            // Validation errors gathered by the base class are passed to the view so a failed save
            // can show them on the reloaded form.
            ViewData["ErrorList"] = DisplayErrorValidationProcess();

            return View(projectViewModel);
        }

        /// <summary>
        /// Checks the request and access, confirms the project exists, then redirects to Edit with
        /// projectVersionId as a query value, which Edit needs to continue.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> EditObject(
            EditProjectRequestObject requestObject)
        {
            #region Check Parameters

            if (!requestObject.HasValidValues())
            {
                return NotFound();
            }

            #endregion

            #region CheckAccess

            AuthorizeUserAction filtre;

            // No authorization attribute is placed on this action, so the edit filter is built and
            // run here before the project is loaded.
            filtre = new AuthorizeUserAction(ActionType.ProjectEdit_Master);

            filtre.OnAuthorizationDirect(this);

            #endregion

            ProjectViewModelIndex projectViewModel = await _coreService.GetByIdForViewEditProcess(requestObject.ProjectId);

            if (projectViewModel == null)
            {
                return NotFound();
            }

            return RedirectToAction(
                nameof(Edit),
                new {
                    id = requestObject.ProjectId,
                    projectVersionId = requestObject.ProjectVersionId
                });
        }

        #endregion

        #region Operational Management

        [HttpGet]
        public async Task<IActionResult> AddVersion(Int64 projectId, Int64? workDefinitionVersionId)
        {
            return await BaseAddVersion(_coreService, _userService, projectId, workDefinitionVersionId);
        }

        /// <summary>
        /// Sends the user to the work definition versions controller: a new version goes to
        /// AddVersion, otherwise the referenced version opens in Edit in wizard mode with transfer
        /// turned on; the child work definition id is passed through in both cases.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> AddVersionInitializerForDataTransfert(Int64 projectId, Int64? referencedWorkDefinitionVersionId, Int64? childWorkDefinitionId, Boolean newVersion)
        {
            if (newVersion)
            {
                return RedirectToAction("AddVersion", "WorkDefinitionVersions",
                    new { projectId = projectId,
                          workDefinitionVersionId = referencedWorkDefinitionVersionId,
                          childWorkDefinitionId =childWorkDefinitionId});
            }
            else
            {
                return RedirectToAction("Edit", "WorkDefinitionVersions",
                  new { id = referencedWorkDefinitionVersionId,
                        projectId =projectId,
                        loadType = ElementLoadType.Wizard,
                        performTransfert = true,
                        childWorkDefinitionId = childWorkDefinitionId });
            }
        }

        #endregion

        #region 'Ajax' Methods

        /// <summary>
        /// Any exception from BaseAdd becomes a JSON failure carrying the exception message and id
        /// -1, since no project id exists yet.
        /// </summary>
        [AjaxAccess]
        [HttpPost]
        public async Task<IActionResult> AddAjax([FromForm] ProjectViewModelIndex pX)
        {
            try
            {
                return await BaseAdd(_coreService, _userService, pX);
            }
            catch (Exception ex)
            {
                return Json(
                    new
                    {
                        success = false,
                        message = ex.Message,
                        id = -1
                    });
            }
        }

        /// <summary>
        /// Builds a localized confirmation and returns it with entry 1; the catch returns the error
        /// text together with the exception message.
        /// </summary>
        [AjaxAccess]
        [HttpPost]
        public IActionResult AddVersionAjax([FromForm] Int64 projectId)
        {
            String? message;

            try
            {
                message = $"{_sharedLocalizer["VersionCreationConfirmation"].Value}";

                return new JsonResult(new { success = true, message, entry = 1 });
            }
            catch (Exception ex)
            {
                message = _sharedLocalizer["VersionAddedError"].Value;

                return new JsonResult(new { success = false, message, entry = 1, error = ex.Message });
            }
        }

        [AjaxAccess]
        [HttpPost]
        public async Task<IActionResult> EditAjax([FromForm] ProjectViewModelIndex pX, [FromQuery(Name = "loadType")] ElementLoadType? loadType = null)
        {
            bool isWizard;

            // A missing loadType counts as non-wizard; only an explicit Wizard value sets the flag
            // passed to BaseEdit.
            isWizard = loadType is null ? false : (loadType == ElementLoadType.Wizard);

            try
            {
                return await BaseEdit(_coreService, _userService, pX, isWizard);
            }
            catch (Exception ex)
            {
                return Json(
                    new
                    {
                        success = false,
                        message = ex.Message,
                        id = pX.Id
                    });
            }
        }

        /// <summary>
        /// The project id comes from the form and the optional description from the query string;
        /// both go to BaseEditVersion with the edited version.
        /// </summary>
        [AjaxAccess]
        [HttpPost]
        public async Task<IActionResult> EditVersionAjax([FromForm] ProjectVersionViewModelEdit pX,
            [FromForm(Name = "currentProjectId")] Int64 currentProjectId,
            [FromQuery(Name = "description")] String? description = null)
        {
            try
            {
                return await BaseEditVersion(_coreService, _userService, pX, currentProjectId, description);
            }
            catch (Exception ex)
            {
                return Json(
                    new
                    {
                        success = false,
                        message = ex.Message,
                        id = pX.Id
                    });
            }
        }

        [AjaxAccess]
        [HttpGet]
        public async Task<IActionResult> DeleteAjax([FromQuery(Name = "projectId")] Int64 projectId)
        {
            Boolean? isAuthorized;

            var user = GetCurrentUser();

            isAuthorized = IsAuthorizedForEdit(user, projectId);

            // Only an explicit false blocks the delete; a null authorization result lets the
            // request go on to BaseDelete.
            if (isAuthorized != null && !isAuthorized.GetValueOrDefault())
            {
                return Json(new
                {
                    success = false,
                    message = _sharedLocalizer["ErroradministratorDeleteOrEdit"],
                    id = projectId
                });
            }

            try
            {
                return await BaseDelete(_coreService, projectId);
            }
            catch (Exception ex)
            {
                return Json(
                    new
                    {
                        success = false,
                        message = ex.Message,
                        id = projectId
                    });
            }
        }

        /// <summary>
        /// Loads the version first so its owning project can be checked and its details can go into
        /// the event log entry after deletion.
        /// </summary>
        [AjaxAccess]
        [HttpGet]
        public async Task<IActionResult> DeleteVersionAjax([FromQuery(Name = "projectVersionId")] Int64 projectVersionId,
            [FromQuery(Name = "projectId")] Int64 projectId)
        {
            try
            {
                var projectVersion = await _coreService.SelectByIdProject(projectVersionId);
                if (projectVersion is null)
                {
                    // An unknown version id gives BadRequest before any authorization or delete
                    // work.
                    return BadRequest();
                }

                // Unlike DeleteAjax, this requires the result to be exactly true, so a null
                // authorization result also blocks the delete.
                if (IsAuthorizedForEdit(GetCurrentUser(), projectVersion.ProjectId) != true)
                {
                    return Json(new { success = false, message = _sharedLocalizer["ErroradministratorDeleteOrEdit"], id = projectVersionId });
                }

                // An event is logged only when the service reports true; success true is returned
                // to the caller whatever the result.
                var result = _coreService.DeleteProjectVersion(projectVersionId);
                if(result == true)
                {
                    // The detail text joins the version number, its creator and its creation time
                    // in month/day/year 24-hour form, for example 03/07/2024 14:05.
                    var detailMessage = $"{_sharedLocalizer["VersionDeletedConfirmationPartOne"].Value} {projectVersion.Version} " +
                        $"{_sharedLocalizer["VersionDeletedConfirmationPartTwo"].Value} {projectVersion.CreatedBy} : {projectVersion.CreatedOn.ToString("MM/dd/yyyy HH:mm")}";

                    _eventLogService.Create(EVVIVIO.Master.Common.Enums.EventTypes.ProjectVersionDeleted, projectVersion, CallerSide.ServerSide, detailMessage);
                }

                return new JsonResult(new
                {
                    success = true,
                    message = "",
                });
            }
            catch (Exception ex)
            {
                // The exception text goes in an error field here, not in message as in the other
                // AJAX actions.
                return Json(new { success = false, error = ex.Message });
            }
        }

        #endregion
    }
}
