namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Kind of a work queue.
/// </summary>
public enum WorkQueueType
{
    Null,
    Queue,
    Global,
    OcrWorker,
}
