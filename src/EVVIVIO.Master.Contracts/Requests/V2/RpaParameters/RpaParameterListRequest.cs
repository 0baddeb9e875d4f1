namespace EVVIVIO.Master.Contracts.Requests.V2.RpaParameters;

/// <summary>
/// Filter of the parameter list: a search term, a DataType name and an access group.
/// </summary>
public class RpaParameterListRequest
{
    public string? SearchTerm { get; set; }

    public string? Type { get; set; }

    public long? AccessGroupId { get; set; }
}
