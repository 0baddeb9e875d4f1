/*
 * Runs as a hosted background service that broadcasts a parameterless "heartbeat" message to every
 * client connected to HostHub every 15 seconds until the service is stopped.
 */
using Microsoft.AspNetCore.SignalR;

namespace Master.Hubs;
/// <summary>
/// Sends a heart-beat signal to all connected clients in regular intervals.
/// </summary>
public class HeartBeat: BackgroundService
{
    private const int HEART_BEAT_TIMER_SECONDS = 15;

    private readonly IHubContext<HostHub> _hostHubContext;

    public HeartBeat(IHubContext<HostHub> hostHubContext)
    {
        _hostHubContext = hostHubContext;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await _hostHubContext.Clients.All.SendAsync("heartbeat", stoppingToken);
                await Task.Delay(HEART_BEAT_TIMER_SECONDS * 1000, stoppingToken);
            }
            catch
            {
                // After a failed send or delay it waits half the interval (15 * 1000 / 2 = 7500
                // ms) before retrying. Once stoppingToken is cancelled, this delay also throws,
                // which ends ExecuteAsync.
                await Task.Delay(HEART_BEAT_TIMER_SECONDS * 1000 / 2, stoppingToken);
            }
        }
    }
}
