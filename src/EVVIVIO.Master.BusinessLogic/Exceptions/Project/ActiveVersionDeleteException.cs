namespace EVVIVIO.Master.BusinessLogic.Exceptions.Project;

/// <summary>
/// The active version of a project cannot be deleted.
/// </summary>
public class ActiveVersionDeleteException : Exception
{
    public ActiveVersionDeleteException(long projectId)
        : base($"The active version of project {projectId} cannot be deleted")
    {
        ProjectId = projectId;
    }

    public long ProjectId { get; }
}
