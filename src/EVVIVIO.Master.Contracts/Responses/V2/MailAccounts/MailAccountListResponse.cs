namespace EVVIVIO.Master.Contracts.Responses.V2.MailAccounts;

/// <summary>
/// The mail accounts of a list request.
/// </summary>
public record MailAccountListResponse(List<MailAccountListResponseItem> Items);
