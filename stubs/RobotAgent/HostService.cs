// Stand-in for the host service (the program that starts agents on a machine): it signs in with its
// machine key, connects to the server's HostHub, answers the server's heartbeat, and starts and stops
// agents of this stand-in in its own process when the server says so.
using Microsoft.AspNetCore.SignalR.Client;

namespace RobotAgent;

/// <summary>
/// The server's answer to GetAgentInfo: the agent's key, and its login and screen size when the agent
/// runs under credentials.
/// </summary>
public sealed record AgentInfo(Guid Key, string? Login, string? Password, int? ScreenWidth, int? ScreenHeight);

public sealed class HostService
{
    private readonly Options _options;
    private readonly Log _log;
    private readonly Dictionary<Guid, Agent> _agents = new();
    private HubConnection? _hub;
    private string? _hostId;

    public HostService(Options options, Log log)
    {
        _options = options;
        _log = log;
    }

    public async Task RunAsync(CancellationToken token)
    {
        var signIn = await Server.HostSignInAsync(_options.Server, _options.Key);
        _hostId = signIn.Id();
        _log.Write($"Signed in as host {signIn.Username} (id {_hostId})");

        var hub = _hub = Server.Connect(_options.Server, _options.HostHub, () => Server.HostSignInAsync(_options.Server, _options.Key));
        var ended = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        hub.On("heartbeat", () => hub.SendCoreAsync("HeartBeat", [null, null]));
        // Starting and stopping an agent calls the hub, so it runs apart from the message handler.
        hub.On<Guid>("StartAgent", key => { _ = Task.Run(() => StartAgentAsync(key, token)); });
        hub.On<Guid>("StopAgent", key => { _ = Task.Run(() => StopAgentAsync(key)); });
        hub.Reconnected += connectionId =>
        {
            _ = Task.Run(AnnounceAsync);
            return Task.CompletedTask;
        };
        hub.Closed += e =>
        {
            if (e == null)
            {
                ended.TrySetResult();
            }
            else
            {
                ended.TrySetException(e);
            }

            return Task.CompletedTask;
        };

        await hub.StartAsync(token);
        await AnnounceAsync();
        try
        {
            await ended.Task.WaitAsync(token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        finally
        {
            List<Agent> agents;
            lock (_agents)
            {
                agents = _agents.Values.ToList();
            }

            await Task.WhenAll(agents.Select(a => a.StopAsync()));
            await hub.StopAsync();
        }
    }

    private async Task AnnounceAsync()
    {
        try
        {
            var hub = _hub!;
            var masterVersion = await hub.InvokeAsync<string>("Version", Machine.Version);
            await hub.InvokeAsync("UpdateHostInfoExtAsync", Machine.ClientInfo());
            _log.Write($"Connected to server version {masterVersion}");
        }
        catch (Exception e)
        {
            _log.Write($"Announcing the host failed: {e.Message}");
        }
    }

    private async Task StartAgentAsync(Guid key, CancellationToken token)
    {
        lock (_agents)
        {
            if (_agents.ContainsKey(key))
            {
                _log.Write($"StartAgent {key}: it runs already");
                return;
            }
        }

        try
        {
            var info = await _hub!.InvokeAsync<AgentInfo>("GetAgentInfo", key.ToString(), token);
            var agent = new Agent(_options, key, new Log($"agent {key}"), info.ScreenWidth, info.ScreenHeight);
            lock (_agents)
            {
                _agents[key] = agent;
            }

            try
            {
                await agent.StartAsync(token);
            }
            catch
            {
                lock (_agents)
                {
                    _agents.Remove(key);
                }

                throw;
            }

            _log.Write($"StartAgent {key}: started" + (string.IsNullOrEmpty(info.Login) ? "" : $" for the login {info.Login}"));
            _ = WatchAsync(key, agent);
        }
        catch (Exception e)
        {
            _log.Write($"StartAgent {key} failed: {e.Message}");
            await ReportAsync("AgentStartFailed", key.ToString());
        }
    }

    private async Task StopAgentAsync(Guid key)
    {
        Agent? agent;
        lock (_agents)
        {
            _agents.TryGetValue(key, out agent);
        }

        if (agent == null)
        {
            _log.Write($"StopAgent {key}: it does not run here");
            return;
        }

        await agent.StopAsync();
        _log.Write($"StopAgent {key}: stopped");
    }

    /// <summary>
    /// Forgets an agent when it ends; an agent that ended with an error (its connection lost for good)
    /// is reported to the server as crashed, so the server resets it.
    /// </summary>
    private async Task WatchAsync(Guid key, Agent agent)
    {
        try
        {
            await agent.Completion;
        }
        catch (Exception e)
        {
            _log.Write($"Agent {key} crashed: {e.Message}");
            await ReportAsync("HostNotify", new { e.Message }, _hostId, null, key.ToString());
        }
        finally
        {
            lock (_agents)
            {
                _agents.Remove(key);
            }
        }
    }

    private async Task ReportAsync(string method, params object?[] arguments)
    {
        try
        {
            await _hub!.InvokeCoreAsync(method, arguments);
        }
        catch (Exception e)
        {
            _log.Write($"{method} could not be reported: {e.Message}");
        }
    }
}
