using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IProjectTemplateService : IVersionedStoredEntityService<RpaProjectTemplate, RpaProjectTemplateVersion>
{
    Task<RpaProjectTemplate?> GetByIdAsync(long id);

    Task<List<RpaProjectTemplate>> GetAllAsync(ProjectTemplateType? templateType = null);

    Task<bool> TemplateExistsAsync(long templateId);

    Task<bool> TemplateExistsAsync(string templateName);

    Task UpdateAsync(ProjectTemplateModelEdit model);

    /// <summary>
    /// Deletes the template and returns it.
    /// </summary>
    Task<RpaProjectTemplate> DeleteByIdAsync(long id);

    Task<RpaProjectTemplateVersion?> GetVersionAsync(long id);

    /// <summary>
    /// The version by the id of its stored file.
    /// </summary>
    Task<RpaProjectTemplateVersion?> GetVersionAsync(Guid fileId);

    /// <summary>
    /// The given version of the template, or its highest version when none is given.
    /// </summary>
    Task<RpaProjectTemplateVersion?> FindVersionAsync(long templateId, string? version = null);

    Task<ProjectTemplateVersionModel> UpdateVersionAsync(ProjectTemplateVersionModel model);

    /// <summary>
    /// Deletes the version and returns its template.
    /// </summary>
    Task<RpaProjectTemplate> DeleteVersionByIdAsync(long id);

    Task<Stream> GetFileAsync(long templateId, string version);
}
