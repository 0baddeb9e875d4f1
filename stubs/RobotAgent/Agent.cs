// Stand-in for the robot agent: it signs in with its machine key, connects to the server's AgentHub,
// says who it is, and answers the calls the server makes on it (run a robot with or without the
// project binary, stop, state, screenshot, diagnostic data, disconnect).
using Microsoft.AspNetCore.SignalR.Client;

namespace RobotAgent;

public sealed class Agent
{
    private readonly Options _options;
    private readonly Guid _key;
    private readonly Log _log;
    private readonly int _screenWidth;
    private readonly int _screenHeight;
    private readonly HubConnection _hub;
    private readonly TaskCompletionSource _ended = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly Lock _runLock = new();
    private RobotRun? _run;

    public Agent(Options options, Guid key, Log log, int? screenWidth = null, int? screenHeight = null)
    {
        _options = options;
        _key = key;
        _log = log;
        _screenWidth = screenWidth is > 0 ? screenWidth.Value : 64;
        _screenHeight = screenHeight is > 0 ? screenHeight.Value : 48;
        _hub = Server.Connect(options.Server, options.AgentHub, SignInAsync);

        // Handlers that run a robot or leave only start the work: the client handles the server's
        // messages one at a time, and the run itself calls the hub.
        _hub.On<byte[], string, string>("RunRobot", (file, entryPoint, parameters) =>
            Start(_ => Task.FromResult(file), entryPoint, parameters));
        _hub.On<string, string, string, string>("RunRobotWithoutProjectBinary", (fileId, fileHash, entryPoint, parameters) =>
            Start(token => DownloadAsync(fileId, fileHash, token), entryPoint, parameters));
        _hub.On("StopRobot", () =>
        {
            lock (_runLock)
            {
                _log.Write(_run is { IsRunning: true } ? "StopRobot: stopping the run" : "StopRobot: no run to stop");
                _run?.Stop();
            }
        });
        _hub.On<StateReply>("GetState", () =>
        {
            lock (_runLock)
            {
                return new StateReply(_run is { IsRunning: true } ? LifeState.Running : LifeState.Idle);
            }
        });
        _hub.On<byte[]>("RequestScreenshot", () => Machine.Screenshot(_screenWidth, _screenHeight));
        _hub.On<int, int, string>("RequestDiagnosticData", Machine.Diagnostics);
        _hub.On("Disconnect", () =>
        {
            _log.Write("The server disconnects this agent");
            _ = Task.Run(StopAsync);
        });
        _hub.Reconnecting += e =>
        {
            _log.Write($"Connection lost ({e?.Message}); reconnecting");
            return Task.CompletedTask;
        };
        _hub.Reconnected += connectionId =>
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    await AnnounceAsync();
                }
                catch (Exception e)
                {
                    _log.Write($"Announcing after a reconnect failed: {e.Message}");
                }
            });
            return Task.CompletedTask;
        };
        _hub.Closed += e =>
        {
            if (e == null)
            {
                _ended.TrySetResult();
            }
            else
            {
                _ended.TrySetException(e);
            }

            return Task.CompletedTask;
        };
    }

    /// <summary>
    /// Ends when the connection is closed: normally (stopped, or disconnected by the server) or with
    /// the error that lost it.
    /// </summary>
    public Task Completion => _ended.Task;

    /// <summary>
    /// Signs in, connects and tells the server who it is; throws when any of it fails.
    /// </summary>
    public async Task StartAsync(CancellationToken token)
    {
        await _hub.StartAsync(token);
        await AnnounceAsync();
    }

    public async Task StopAsync()
    {
        lock (_runLock)
        {
            _run?.Stop();
        }

        await _hub.StopAsync();
    }

    /// <summary>
    /// Runs until stopped by the token, disconnected by the server or the connection is lost for good.
    /// </summary>
    public async Task RunAsync(CancellationToken token)
    {
        await StartAsync(token);
        using (token.Register(() => _ = Task.Run(StopAsync)))
        {
            await Completion;
        }
    }

    public async Task<object?> InvokeOnceAsync(string method, object?[] arguments, CancellationToken token)
    {
        await _hub.StartAsync(token);
        try
        {
            return await _hub.InvokeCoreAsync(method, typeof(object), arguments, token);
        }
        finally
        {
            await _hub.StopAsync();
        }
    }

    private Task<SignIn> SignInAsync() => Server.AgentSignInAsync(_options.Server, _key);

    private async Task AnnounceAsync()
    {
        var masterVersion = await _hub.InvokeAsync<string>("Version", Machine.Version);
        var configuration = await _hub.InvokeAsync<Dictionary<string, string>>("GetConfiguration");
        await _hub.InvokeAsync("UpdateAgentInfo", Machine.AgentData());
        await _hub.InvokeAsync("UpdateAgentInfoExtAsync", Machine.ClientInfo());
        _log.Write($"Connected to server version {masterVersion}; configuration: "
                   + string.Join(", ", configuration.Select(c => $"{c.Key}={c.Value}")));
    }

    private void Start(Func<CancellationToken, Task<byte[]>> project, string entryPoint, string parameters)
    {
        lock (_runLock)
        {
            if (_run is { IsRunning: true })
            {
                _log.Write($"A run of {entryPoint} was asked for while another run goes on; it is left out");
                return;
            }

            _log.Write($"Run of {entryPoint} asked for");
            _run = new RobotRun(_hub, _log, _options.RunTime, project, entryPoint, parameters);
            _run.Start();
        }
    }

    /// <summary>
    /// The project file from ProjectHub ("GetFile", a stream of chunks), checked against the hash the
    /// server sent and kept by that hash, so a project already here is not downloaded again.
    /// </summary>
    private async Task<byte[]> DownloadAsync(string fileId, string fileHash, CancellationToken token)
    {
        var cacheFile = fileHash.All(char.IsAsciiHexDigit) && fileHash.Length > 0
            ? Path.Combine(Path.GetTempPath(), "robotagent-stub", fileHash.ToUpperInvariant() + ".zip")
            : null;
        if (cacheFile != null && File.Exists(cacheFile))
        {
            var cached = await File.ReadAllBytesAsync(cacheFile, token);
            if (string.Equals(RobotRun.Hash(cached), fileHash, StringComparison.OrdinalIgnoreCase))
            {
                _log.Write($"Project file {fileId} is here already ({cached.Length} bytes)");
                return cached;
            }
        }

        var projectHub = Server.Connect(_options.Server, _options.ProjectHub, SignInAsync, reconnect: false);
        await using (projectHub)
        {
            await projectHub.StartAsync(token);
            using var file = new MemoryStream();
            var chunks = 0;
            await foreach (var chunk in projectHub.StreamAsync<byte[]>("GetFile", fileId, token))
            {
                file.Write(chunk);
                chunks++;
            }

            var data = file.ToArray();
            var hash = RobotRun.Hash(data);
            if (fileHash.Length > 0 && !string.Equals(hash, fileHash, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"The project file {fileId} has the hash {hash}, not {fileHash}");
            }

            _log.Write($"Project file {fileId} downloaded: {data.Length} bytes in {chunks} chunks");
            if (cacheFile != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)!);
                await File.WriteAllBytesAsync(cacheFile, data, token);
            }

            return data;
        }
    }
}
