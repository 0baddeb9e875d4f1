namespace EVVIVIO.Master.Common.Constants;

/// <summary>
/// Paths of the screens that other screens and middleware redirect to. Registered as a service.
/// </summary>
public class RedirectPaths
{
    public string ADMIN_EDIT_PATH => "/Admin/Edit";

    public string ADMIN_GET_AD_USERS => "/Admin/GetADUsers";

    public string MaintenancePath => "/Maintenance";

    public string QUEUE_DETAILS_PATH(long dataQueueId) => $"/QueueItems/Index/{dataQueueId}";

    public string AGENT_EDIT(long agentId) => $"/Agents/Edit/{agentId}";

    public string DATA_EDIT(long rpaParameterId) => $"/RpaParameters/Edit/{rpaParameterId}";

    public string MAIL_SETTINGS() => "/MailAccounts";

    public string WAREHOUSE_SETTINGS(long warehouseSettingId) => $"/WarehouseSettings/Edit/{warehouseSettingId}";

    public string MAIL_ACCOUNT_EDIT(long mailAccountId) => $"/MailAccounts/Edit/{mailAccountId}";
}
