namespace EVVIVIO.Master.Common.SerializationTypes;

/// <summary>
/// Parameters handed to a work item at its start, in place of the work definition's own values.
/// </summary>
public class ParamsForSend
{
    public List<ComplexTaskParameters> TaskParameters { get; set; } = [];
}
