using EVVIVIO.Master.Contracts.Models;

namespace EVVIVIO.Master.Contracts.Responses.V2.RpaParameters;

/// <summary>
/// A secret parameter with its decrypted values (a credential as login and password).
/// </summary>
public class RpaParameterSecretDetailsResponse : RpaParameterApiModel
{
    public long Id { get; set; }
}
