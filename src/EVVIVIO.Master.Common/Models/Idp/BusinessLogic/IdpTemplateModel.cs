using EVVIVIO.Master.IDP.Core.ViewModels;

namespace EVVIVIO.Master.Common.Models.Idp.BusinessLogic;

/// <summary>
/// An IDP template to create or save.
/// </summary>
public class IdpTemplateModel
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public long? AccessGroupId { get; set; }

    /// <summary>
    /// LanguageOptions values in their order.
    /// </summary>
    public List<long> SelectedLanguages { get; set; } = [];

    /// <summary>
    /// Samples to create with the template.
    /// </summary>
    public List<IdpTemplateSampleViewModel> Samples { get; set; } = [];
}
