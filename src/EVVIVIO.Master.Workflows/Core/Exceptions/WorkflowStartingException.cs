namespace EVVIVIO.Master.Workflows.Core.Exceptions;

/// <summary>
/// A workflow could not be started.
/// </summary>
public class WorkflowStartingException(string message = null, Exception innerException = null) : Exception(message, innerException);
