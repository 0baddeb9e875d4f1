namespace EVVIVIO.Master.Common.Models.CustomQueryModels;

/// <summary>
/// A row of the query that lists IDP processes. No caller reads a member yet.
/// </summary>
public class IdpProcessCustomQueryResultItem
{
}
