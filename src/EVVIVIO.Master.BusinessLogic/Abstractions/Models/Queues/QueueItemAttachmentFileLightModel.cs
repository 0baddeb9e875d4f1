namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Queues;

/// <summary>
/// An attachment file of a queue item without its content (QueueItemAttachmentFileMappingProfile). No caller reads a member yet.
/// </summary>
public class QueueItemAttachmentFileLightModel
{
}
