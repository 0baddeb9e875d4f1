/*
 * Supplies id-and-title choices for each lookup. Every method takes optional search text and an
 * optional id, so one call can either search or resolve the title of a value already chosen. The
 * methods differ mainly in the entity they read, the id type that entity uses, and whether a user
 * or a base entity narrows the choices.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Choices offered by the filter lookups of the list screens: id and title of the matching
/// entities, optionally narrowed by search text or by id.
/// </summary>
public interface IFiltersService
{
    /// <summary>
    /// These lookups cover entities keyed by long ids. Both the search text and the id may be null.
    /// </summary>
    Task<List<IdTitlePair>> ListAgentsAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListAgentGroupsAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListHostsAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListWorkDefinitionsAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListWorkflowSchemaAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListLicensesAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListProjectsAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListWorkQueuesAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListDataQueuesAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListScheduleTypesAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListDataAsync(string? searchTerm, long? id);
    Task<List<IdTitlePair>> ListEventSubscriptionsAsync(string? searchTerm, long? id);

    /// <summary>
    /// The access groups the user may see.
    /// </summary>
    Task<List<IdTitlePair>> ListAccessGroupsAsync(string? searchTerm, long? id, IMasterUser user);

    /// <summary>
    /// These lookups have values keyed by strings, so the id arrives as text instead of a long.
    /// </summary>
    Task<List<IdTitlePair>> ListLicenseStatusAsync(string? searchTerm, string? id);
    Task<List<IdTitlePair>> ListUserGroupsAsync(string? searchTerm, string? id);
    Task<List<IdTitlePair>> ListIsFreeAsync(string? searchTerm, string? id);
    Task<List<IdTitlePair>> ListWorkflowStartTypeAsync(string? searchTerm, string? id);

    /// <param name="baseEntityId">The dependency whose values are listed.</param>
    Task<List<IdTitlePair>> ListDependencyLicenseAsync(string? searchTerm, long? id, long? baseEntityId);
    /// <summary>
    /// Like the license lookup above, these also take a baseEntityId naming the dependency or
    /// package whose values are listed.
    /// </summary>
    Task<List<IdTitlePair>> ListDependencyAuthorAsync(string? searchTerm, long? id, long? baseEntityId);
    Task<List<IdTitlePair>> ListDependencyTagAsync(string? searchTerm, long? id, long? baseEntityId);
    Task<List<IdTitlePair>> ListNugetAuthorAsync(string? searchTerm, long? id, long? baseEntityId);
    Task<List<IdTitlePair>> ListNugetTagAsync(string? searchTerm, long? id, long? baseEntityId);

    /// <summary>
    /// These return TextIdTitlePair, whose id is text; they serve user and role identifiers.
    /// </summary>
    Task<List<TextIdTitlePair>> ListUserAsync(string? searchTerm, string? id);
    Task<List<TextIdTitlePair>> ListUsersAsync(string? searchTerm, string? id);
    Task<List<TextIdTitlePair>> ListUserRolesAsync(string? searchTerm, string? id);

    /// <summary>
    /// Takes no search text and no id argument.
    /// </summary>
    Task<List<IdTitlePair>> ListRpaProjectTemplateAsync();
}
