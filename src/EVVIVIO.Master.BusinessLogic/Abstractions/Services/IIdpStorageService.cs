using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.IDP.Core.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Storage of documents sent for IDP recognition.
/// </summary>
public interface IIdpStorageService
{
    Task<IdpFile> UploadFileAsync(byte[] content, string fileName);
}
