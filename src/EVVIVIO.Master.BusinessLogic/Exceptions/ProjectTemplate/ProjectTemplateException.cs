namespace EVVIVIO.Master.BusinessLogic.Exceptions.ProjectTemplate;

/// <summary>
/// A project template could not be changed; the message says why.
/// </summary>
public class ProjectTemplateException : Exception
{
    public ProjectTemplateException(long templateId, string message) : base(message)
    {
        TemplateId = templateId;
    }

    public long TemplateId { get; }
}
