/*
 * Serves the HTTP endpoints behind list filtering: field definitions for a named list, stored
 * filter sets, and search-as-you-type lookup data for individual filter fields. Every action is a
 * thin pass-through that awaits one or two injected services and either returns the result
 * directly or wraps it in a response object. Stored-filter reads and saves first resolve the
 * list's full field definitions and hand them to the stored-filter service with the filter data,
 * so both calls in an action must use the same list name. The injected current user goes only to
 * the calls that take it as a parameter.
 */
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.Common.Enums;

using Master.Models.Responses;
using Microsoft.AspNetCore.Mvc.RazorPages;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.IDP.Core.Interfaces;

namespace Master.Controllers
{
    /// <summary>
    /// MVC controller without its own routing or authorization attributes in this file, so routes
    /// and access rules come from application-wide configuration.
    /// </summary>
    public class FiltersController : Controller
    {
        /// <summary>
        /// Source of the lookup lists used by the individual filter field endpoints.
        /// </summary>
        private readonly IFiltersService _filtersService;
        /// <summary>
        /// Persists and reads saved filter sets; every call except Delete and ToggleFavoriteStatus
        /// also receives the field definitions for the list.
        /// </summary>
        private readonly IStoredFiltersService _storedFiltersService;
        /// <summary>
        /// Supplies field definitions per list name and is queried first by every stored-filter
        /// read and save.
        /// </summary>
        private readonly Master.Services.Presentation.Filters.IFilterFieldDefinitionProvider _filterFieldsProvider;
        /// <summary>
        /// Current user, passed only to fast-filter field listing, stored filter listing and
        /// saving, and the access group lookup.
        /// </summary>
        private readonly IMasterUser _user;

        /// <summary>
        /// All four dependencies are constructor-injected and kept for the life of the controller
        /// instance.
        /// </summary>
        public FiltersController(
            IStoredFiltersService storedFiltersService,            
            IFiltersService filtersService,
            Master.Services.Presentation.Filters.IFilterFieldDefinitionProvider filterFieldsProvider,
            IMasterUser user
            )
        {
            _filtersService = filtersService;
            _storedFiltersService = storedFiltersService;
            _filterFieldsProvider = filterFieldsProvider;
            _user = user;
        }


        #region Filter Fields

        /// <summary>
        /// List FastFilter Field Definitions
        /// </summary>
        [HttpGet]
        public async Task<List<FilterElements>> ListFastFilterFields(string listName)
        {
            // Unlike the custom and full field listings, the fast-filter listing also receives the
            // current user, so its result can differ per user for the same list name.
            List<FilterElements> supported = await _filterFieldsProvider.ListFastFilterFields(listName, _user);
            return supported;
        }

        /// <summary>
        /// List Custom Filter Field Definitions
        /// </summary>
        [HttpGet]
        public async Task<List<FilterFieldDefinitionModel>> ListCustomFilterFields(string listName)
        {
            return await _filterFieldsProvider.ListCustomFilterFields(listName);
        }

        /// <summary>
        /// List Filter Field Definitions
        /// </summary>
        [HttpGet]
        public async Task<FilterSettingsViewModel> ListFilterFields(string listName)
        {
            var supported = await _filterFieldsProvider.ListFilterFields(listName);
            return supported;
        }

        #endregion Filter Fields

        #region SavedFilters

        /// <summary>
        /// List stored filters
        /// </summary>
        [HttpGet]
        public async Task<StoredFilterSetListResponse> ListStoredFilters(string listName)
        {
            // The definitions must be loaded before the stored filters, because the service's List
            // call needs them as an argument.
            var supported = await _filterFieldsProvider.ListFilterFields(listName);
            List<StoredFilterSetModel> storedFilterSet = await _storedFiltersService.List(listName, supported, _user);               
            return new StoredFilterSetListResponse(storedFilterSet);
        }
       

        /// <summary>
        /// The list name is used only to pick field definitions; the stored set itself is located
        /// by id alone, without the current user.
        /// </summary>
        [HttpGet]
        public async Task<StoredFilterSetResponse> GetStoredFilterById(int id, string listName)
        {
            var supported = await _filterFieldsProvider.ListFilterFields(listName);
            StoredFilterSetModel storedFilterSet = await _storedFiltersService.GetById(id, supported);
            return new StoredFilterSetResponse(storedFilterSet);
        }

        /// <summary>
        /// Creates a new or updates an existing stored filter.
        /// </summary>
        [HttpPost]
        public async Task<long> Update(Models.Requests.StoredFiltersUpdateRequest request)
        {
            // The list name comes from inside the filter set, so request.FilterSet must be
            // non-null or this line throws before any service call.
            var supported = await _filterFieldsProvider.ListFilterFields(request.FilterSet.ListName);
            // Whatever id the service returns is sent back to the caller unchanged.
            var id = await _storedFiltersService.Update(request.FilterSet, supported, _user);
            return id;
        }

        /// <summary>
        /// Deletes by id only; no field definitions or user are passed.
        /// </summary>
        [HttpPost]
        public async Task Delete(int filterSetId)
        {
            await _storedFiltersService.Delete(filterSetId);
        }

        /// <summary>
        /// Both the target id and the IsFavorite value come from the request and are forwarded as
        /// given.
        /// </summary>
        [HttpPost]
        public async Task ToggleFavoriteStatus(Models.Requests.StoredFiltersUpdateOrderRequest request)
        {
            await _storedFiltersService.ToggleFavoriteStatus(request.Id, request.IsFavorite);
        }

        #endregion SavedFilters

        /// <summary>
        /// Lookup endpoints share one shape: a free-text searchTerm plus an optional id, forwarded
        /// to the matching filter service method, with the list wrapped in a lookup response.
        /// </summary>
        [HttpGet]
        public async Task<FilterLookupResponse> ListAgent(string searchTerm, int? id)
        {
            var result = await _filtersService.ListAgentsAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListAgentGroup(string searchTerm, int? id)
        {
            var result = await _filtersService.ListAgentGroupsAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListHost(string searchTerm, int? id)
        {
            var result = await _filtersService.ListHostsAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }
        [HttpGet]
        public async Task<FilterLookupResponse> ListWorkDefinition(string searchTerm, int? id)
        {
            var result = await _filtersService.ListWorkDefinitionsAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }
        

        [HttpGet]
        public async Task<FilterLookupResponse> ListAccessGroup(string searchTerm, int? id)
        {
            // The only lookup that also passes the current user to the service.
            var result = await _filtersService.ListAccessGroupsAsync(searchTerm, id, _user);
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListWorkflowSchema(string searchTerm, int? id)
        {
            var result = await _filtersService.ListWorkflowSchemaAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListLicenseName(string searchTerm, int? id)
        {
            var result = await _filtersService.ListLicensesAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        /// <summary>
        /// Same lookup shape as the others; the blank line before the body has no effect.
        /// </summary>
        [HttpGet]
        public async Task<FilterLookupResponse> ListProject(string searchTerm, int? id)

        {
            var result = await _filtersService.ListProjectsAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListWorkQueue(string searchTerm, int? id)
        {
            var result = await _filtersService.ListWorkQueuesAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        /// <summary>
        /// Dependency lookups take an extra optional baseEntityId that is forwarded with the search
        /// term and id.
        /// </summary>
        [HttpGet]
        public async Task<FilterLookupResponse> ListDependencyLicense(string searchTerm, int? id, int? baseEntityId)
        {
            var result = await _filtersService.ListDependencyLicenseAsync(searchTerm, id, baseEntityId);
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListDependencyAuthor(string searchTerm, int? id, int? baseEntityId)
        {
            var result = await _filtersService.ListDependencyAuthorAsync(searchTerm, id, baseEntityId);
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListDependencyTag(string searchTerm, int? id, int? baseEntityId)
        {
            var result = await _filtersService.ListDependencyTagAsync(searchTerm, id, baseEntityId);
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListQueue(string searchTerm, int? id)
        {
            var result = await _filtersService.ListDataQueuesAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        /// <summary>
        /// Takes a string id and returns a user-specific lookup response type instead of the
        /// general one.
        /// </summary>
        [HttpGet]
        public async Task<FilterUsersLookupResponse> ListUserModel(string searchTerm, string id)
        {
            var result = await _filtersService.ListUsersAsync(searchTerm, id);
            return new FilterUsersLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListLicenseStatus(string searchTerm, string id)
        {
            var result = await _filtersService.ListLicenseStatusAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        /// <summary>
        /// List Schedule Type for lookup filtering
        /// </summary>
        [HttpGet]
        public async Task<FilterLookupResponse> ListScheduleType(string searchTerm, int? id)
        {
            var result = await _filtersService.ListScheduleTypesAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        /// <summary>
        /// List Data for lookup filtering
        /// </summary>
        [HttpGet]
        public async Task<FilterLookupResponse> ListData(string searchTerm, int? id)
        {
            var result = await _filtersService.ListDataAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        /// <summary>
        /// Role and user lookups return the string-id response type, matching their string id
        /// parameter.
        /// </summary>
        [HttpGet]
        public async Task<FilterLookupStringIdResponse> ListUserRoles(string searchTerm, string id)
        {
            var result = await _filtersService.ListUserRolesAsync(searchTerm, id);
            return new FilterLookupStringIdResponse(result);
        }

        /// <summary>
        /// Takes a string id like the role lookup but wraps its result in the general lookup
        /// response.
        /// </summary>
        [HttpGet]
        public async Task<FilterLookupResponse> ListUserGroups(string searchTerm, string id)
        {
            var result = await _filtersService.ListUserGroupsAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupStringIdResponse> ListUser(string searchTerm, string id)
        {
            var result = await _filtersService.ListUserAsync(searchTerm, id);
            return new FilterLookupStringIdResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListIsFree(string searchTerm, string id)
        {
            var result = await _filtersService.ListIsFreeAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        /// <summary>
        /// The only lookup with no parameters, so the full list is always returned.
        /// </summary>
        [HttpGet]
        public async Task<FilterLookupResponse> ListRpaProjectTemplate()
        {
            var result = await _filtersService.ListRpaProjectTemplateAsync();
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListWorkflowStartType(string searchTerm, string id)
        {
            var result = await _filtersService.ListWorkflowStartTypeAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }

        /// <summary>
        /// Like the dependency lookups, the Nuget author and tag lookups forward an optional
        /// baseEntityId.
        /// </summary>
        [HttpGet]
        public async Task<FilterLookupResponse> ListNugetAuthor(string searchTerm, int? id, int? baseEntityId)
        {
            var result = await _filtersService.ListNugetAuthorAsync(searchTerm, id, baseEntityId);
            return new FilterLookupResponse(result);
        }

        [HttpGet]
        public async Task<FilterLookupResponse> ListNugetTag(string searchTerm, int? id, int? baseEntityId)
        {
            var result = await _filtersService.ListNugetTagAsync(searchTerm, id, baseEntityId);
            return new FilterLookupResponse(result);
        }

        /// <summary>
        /// Last lookup endpoint, following the common searchTerm and optional id shape.
        /// </summary>
        [HttpGet]
        public async Task<FilterLookupResponse> ListEventSubscription(string searchTerm, int? id)
        {
            var result = await _filtersService.ListEventSubscriptionsAsync(searchTerm, id);
            return new FilterLookupResponse(result);
        }
    }
}
