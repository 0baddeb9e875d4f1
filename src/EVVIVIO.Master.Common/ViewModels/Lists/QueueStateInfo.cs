namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// Item counts of a queue: new items and items being processed.
/// </summary>
public class QueueStateInfo
{
    public int NewElementsCount { get; set; }

    public int ProcessingElementsCount { get; set; }
}
