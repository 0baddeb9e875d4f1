namespace EVVIVIO.Master.BusinessLogic.Abstractions.Auth;

/// <summary>
/// Outcome of a token exchange: the token response on success, an OAuth error code otherwise.
/// </summary>
public class TokenExchangeResult
{
    public bool IsSuccess { get; set; }

    public string? ErrorCode { get; set; }

    public string? ErrorDescription { get; set; }

    public TokenExchangeData? Data { get; set; }
}
