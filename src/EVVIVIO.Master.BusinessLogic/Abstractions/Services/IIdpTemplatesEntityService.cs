/*
 * Stores IDP templates. A template can be found by id or by name, and either lookup may return
 * null. Create and update take an IdpTemplateModel, create returns the saved entity, and delete
 * goes by id.
 */
using EVVIVIO.Master.Common.Models.Idp.BusinessLogic;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.SerializationTypes.Table;
using EVVIVIO.Master.IDP.Core.ViewModels;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Stored IDP templates.
/// </summary>
public interface IIdpTemplatesEntityService
{
    Task<IdpTemplate?> GetByIdAsync(long id);

    Task<IdpTemplate?> GetByNameAsync(string name);

    Task<IdpTemplate> CreateAsync(IdpTemplateModel model);

    Task UpdateAsync(IdpTemplateModel model);

    Task DeleteAsync(long id);

    /// <summary>
    /// Whether an IDP process uses the template.
    /// </summary>
    Task<bool> UsingInProcessAsync(long id);

    /// <summary>
    /// Counts the samples that belong to the template with this id.
    /// </summary>
    Task<int> CountSamplesAsync(long templateId);
}
