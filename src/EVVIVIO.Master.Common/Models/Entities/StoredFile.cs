namespace EVVIVIO.Master.Common.Models.Entities;

/// <summary>
/// The content of an uploaded file (project, template or dependency version, queue item
/// attachment), kept in the database; the entity that owns it holds its id.
/// </summary>
public class StoredFile
{
    public Guid Id { get; set; }
    public byte[] Content { get; set; } = [];
}
