namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Creates the database schema and the rows the program needs to be usable.
/// </summary>
public interface IDbInitializer
{
    Task InitializeAsync();
}
