using EVVIVIO.Master.IDP.Core.SerializationTypes.Table;

namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// A recognition result without its image, with the queue item it belongs to (if any).
/// </summary>
public class IdpTemplateResultSimple
{
    public IdpTemplateResultSimple(IdpTemplateResult? result, Guid? guid = null, long? id = null)
    {
        TextElements = result?.TextElements ?? [];
        TableElements = result?.TableElements ?? [];
        Guid = guid;
        Id = id;
    }

    /// <summary>
    /// Guid of the queue item.
    /// </summary>
    public Guid? Guid { get; }

    /// <summary>
    /// Id of the queue item.
    /// </summary>
    public long? Id { get; }

    public List<IdpTextElement> TextElements { get; }
    public List<IdpTableElement> TableElements { get; }
}
