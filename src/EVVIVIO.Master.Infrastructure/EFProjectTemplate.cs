using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Infrastructure;

/// <summary>
/// The fields of a project template row that the templates list filters by (the filter field ids).
/// </summary>
public class EFProjectTemplate
{
    public string Name { get; set; }

    public string ActiveVersionNum { get; set; }

    public long? AccessGroupId { get; set; }

    public ProjectTemplateType ProjectTemplateType { get; set; }
}
