namespace Master.Models.RunnerHubModels;

/// <summary>
/// Represents a job for disconnecting a runner.
/// </summary>
public class RunnerDisconnectJobModel
{
    /// <summary>
    /// Gets or sets the username associated with the runner.
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// Gets or sets the exception that occurred during the job.
    /// </summary>
    public Exception Exception { get; set; }
}
