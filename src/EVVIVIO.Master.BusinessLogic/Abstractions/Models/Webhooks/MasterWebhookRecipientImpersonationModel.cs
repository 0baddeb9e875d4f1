namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Webhooks;

/// <summary>
/// The kinds of recipient a workflow run is addressed to, as callers name them.
/// </summary>
public class MasterWebhookRecipientImpersonationModel
{
    public const string UserImpersonationName = "User";
    public const string GroupImpersonationName = "Group";
    public const string RoleImpersonationName = "Role";
}
