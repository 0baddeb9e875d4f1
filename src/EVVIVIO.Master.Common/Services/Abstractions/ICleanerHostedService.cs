namespace EVVIVIO.Master.Common.Services.Abstractions;

/// <summary>
/// Runs the queued log clean-up processes.
/// </summary>
public interface ICleanerHostedService
{
    Task ExecuteAsync(CancellationToken cancellationToken);
}
