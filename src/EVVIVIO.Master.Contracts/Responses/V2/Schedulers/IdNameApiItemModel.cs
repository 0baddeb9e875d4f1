namespace EVVIVIO.Master.Contracts.Responses.V2.Schedulers;

/// <summary>
/// An item that a scheduler refers to, by id and name.
/// </summary>
public record IdNameApiItemModel(long? Id, string Name);
