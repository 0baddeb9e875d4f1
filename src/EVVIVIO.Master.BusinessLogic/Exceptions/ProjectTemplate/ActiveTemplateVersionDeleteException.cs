namespace EVVIVIO.Master.BusinessLogic.Exceptions.ProjectTemplate;

/// <summary>
/// The active version of a project template cannot be deleted.
/// </summary>
public class ActiveTemplateVersionDeleteException : Exception
{
    public ActiveTemplateVersionDeleteException(long templateId)
        : base($"The active version of project template {templateId} cannot be deleted")
    {
        TemplateId = templateId;
    }

    public long TemplateId { get; }
}
