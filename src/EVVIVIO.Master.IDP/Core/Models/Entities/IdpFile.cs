using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.IDP.Core.Models.Entities;

/// <summary>
/// A document stored for IDP recognition.
/// </summary>
public class IdpFile : IEntity
{
    public long Id { get; set; }
    public string FileName { get; set; } = null!;
    public byte[] Content { get; set; } = [];
}
