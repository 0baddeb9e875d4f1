/*
 * Project access built on the versioned stored entity service. Projects are found by id or
 * filtered by access group name and privacy. Versions are found by id, by file id or per project,
 * and a version's file can be read as a stream.
 */
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IProjectService : IVersionedStoredEntityService<RpaProject, RpaProjectVersion>
{
    Task<RpaProject?> GetByIdAsync(long id);

    Task<bool> ProjectExistsAsync(long id);

    Task<List<RpaProject>> GetAllAsync(string? accessGroupName, bool? isPrivate);

    Task<RpaProjectVersion?> GetVersionAsync(long id);

    /// <summary>
    /// The version by the id of its stored file.
    /// </summary>
    Task<RpaProjectVersion?> GetVersionAsync(Guid fileId);

    Task<List<RpaProjectVersion>> GetVersionsAsync(long projectId);

    /// <summary>
    /// Finds a version by project id and version text. The version text may be null, and the result
    /// is null when nothing matches.
    /// </summary>
    Task<RpaProjectVersion?> FindVersionAsync(long projectId, string? version);

    Task<Stream> GetFileAsync(long projectId, string version);
}
