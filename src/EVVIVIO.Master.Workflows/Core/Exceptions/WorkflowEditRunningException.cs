namespace EVVIVIO.Master.Workflows.Core.Exceptions;

/// <summary>
/// A running workflow cannot be changed.
/// </summary>
public class WorkflowEditRunningException(string message = null, Exception innerException = null) : Exception(message, innerException);
