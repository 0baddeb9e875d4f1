/*
 * A separate work item parameter type with no members beyond those of WorkItemParameter.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters;

public class WorkItemUserInputParameter : WorkItemParameter;
