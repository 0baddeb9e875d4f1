namespace EVVIVIO.Master.Workflows.Core.Exceptions;

/// <summary>
/// A workflow schema could not be built into a runnable workflow.
/// </summary>
public class WorkflowBuildingException(string message = null, Exception innerException = null) : Exception(message, innerException);
