using EVVIVIO.Master.Common.Models.Idp.BusinessLogic;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.SerializationTypes.Table;
using EVVIVIO.Master.IDP.Core.ViewModels;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// The sample documents of IDP templates.
/// </summary>
public interface IIdpTemplateSampleService
{
    Task<IdpTemplateSample?> GetByIdAsync(long id);

    Task<IdpTemplateSample> GetCurrentSampleByTemplateIdAsync(long templateId);

    Task CreateAsync(IdpTemplateSampleModelCreate model);

    Task UpdateAsync(IdpTemplateSampleModelEdit model);

    Task DeleteAsync(long id);

    /// <summary>
    /// The template's samples, id to description.
    /// </summary>
    Task<Dictionary<long, string>> GetDescriptionsAsync(long templateId);

    /// <summary>
    /// Names of the semantic elements already used in the template's samples (except the given one).
    /// </summary>
    Task<List<string>> GetSemanticElementNamesAsync(long templateId, long? excludedSampleId = null);

    /// <summary>
    /// The recognition language stored in the template's sample settings.
    /// </summary>
    Task<long> GetLanguageOptionFromJsonAsync(long templateId);
}
