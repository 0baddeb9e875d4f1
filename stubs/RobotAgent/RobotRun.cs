// Stand-in for the robot agent: one run of a robot. It runs no real robot: it takes the licence the
// server locked for the agent, gets the project (sent along or downloaded from ProjectHub), reads the
// entry point from the project archive, logs it with the parameters and reports the run finished,
// stopped, soft-stopped or failed through the AgentHub methods the server expects.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;

namespace RobotAgent;

public sealed class RobotRun
{
    private readonly HubConnection _hub;
    private readonly Log _log;
    private readonly TimeSpan _runTime;
    private readonly Func<CancellationToken, Task<byte[]>> _project;
    private readonly string _entryPoint;
    private readonly string _parameters;
    private readonly CancellationTokenSource _stop = new();
    private Task _task = Task.CompletedTask;

    public RobotRun(HubConnection hub, Log log, TimeSpan runTime, Func<CancellationToken, Task<byte[]>> project,
        string entryPoint, string parameters)
    {
        _hub = hub;
        _log = log;
        _runTime = runTime;
        _project = project;
        _entryPoint = entryPoint;
        _parameters = parameters;
    }

    public bool IsRunning => !_task.IsCompleted;

    public void Start() => _task = Task.Run(RunAsync);

    /// <summary>
    /// A hard stop (the server's StopRobot): the run ends and reports OnRobotStoped.
    /// </summary>
    public void Stop() => _stop.Cancel();

    private async Task RunAsync()
    {
        try
        {
            // The licence check stays with the server: a run goes on only with the licence the server
            // locked for this agent.
            var licence = await _hub.InvokeAsync<string>("GetLicense", _stop.Token);
            if (string.IsNullOrEmpty(licence))
            {
                _log.Write("No robot licence is locked for this agent: the run does not start");
                await _hub.InvokeAsync("OnRobotNoVacantLicense", "No robot licence is locked for this agent");
                return;
            }

            var project = await _project(_stop.Token);
            var entryPoint = ReadEntryPoint(project, _entryPoint, out var lines);
            await LogAsync("Information", $"Running entry point {entryPoint} ({lines} lines) with parameters: {DescribeParameters(_parameters)}");

            var end = DateTime.UtcNow + _runTime;
            do
            {
                if (await _hub.InvokeAsync<bool>("CheckSoftStopFlag", _stop.Token))
                {
                    await LogAsync("Information", $"Soft stop requested: entry point {entryPoint} ends early");
                    await _hub.InvokeAsync("OnRobotFinished", "Soft stopped");
                    return;
                }

                var left = end - DateTime.UtcNow;
                if (left > TimeSpan.Zero)
                {
                    await Task.Delay(left < TimeSpan.FromSeconds(1) ? left : TimeSpan.FromSeconds(1), _stop.Token);
                }
            } while (DateTime.UtcNow < end);

            _stop.Token.ThrowIfCancellationRequested();
            await LogAsync("Information", $"Entry point {entryPoint} finished successfully");
            await _hub.InvokeAsync("OnRobotFinished", "Success");
        }
        catch (OperationCanceledException) when (_stop.IsCancellationRequested)
        {
            await ReportAsync("OnRobotStoped", "Stopped by the server");
        }
        catch (Exception e)
        {
            await ReportAsync("OnRobotException", e.Message);
        }
    }

    private async Task ReportAsync(string method, string message)
    {
        _log.Write($"{method}: {message}");
        try
        {
            await _hub.InvokeAsync(method, message);
        }
        catch (Exception e)
        {
            _log.Write($"{method} could not be reported: {e.Message}");
        }
    }

    /// <summary>
    /// One log line of the run; its level is a name of the server's LogLevel (Information, Warning, ...),
    /// as the server's log mapping reads it.
    /// </summary>
    private async Task LogAsync(string level, string message)
    {
        _log.Write(message);
        var batch = new { LogMessages = new[] { new { Date = DateTime.UtcNow, Level = level, Message = message } } };
        await _hub.InvokeAsync("SendLogMessages", batch);
    }

    /// <summary>
    /// The entry point's entry in the project archive (the given one, else the manifest's "main"), read
    /// through; the number of its lines comes back.
    /// </summary>
    private static string ReadEntryPoint(byte[] project, string entryPoint, out int lines)
    {
        using var archive = new ZipArchive(new MemoryStream(project), ZipArchiveMode.Read);
        if (string.IsNullOrEmpty(entryPoint))
        {
            var manifest = archive.GetEntry("project.json") ?? throw new InvalidDataException("The project names no entry point");
            using var json = JsonDocument.Parse(manifest.Open());
            entryPoint = json.RootElement.TryGetProperty("main", out var main) ? main.GetString() ?? "" : "";
        }

        var wanted = entryPoint.Replace('\\', '/').TrimStart('/');
        var entry = archive.Entries.FirstOrDefault(e => string.Equals(e.FullName.Replace('\\', '/'), wanted, StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidDataException($"The project has no entry point '{entryPoint}'");
        using var reader = new StreamReader(entry.Open());
        lines = 0;
        while (reader.ReadLine() != null)
        {
            lines++;
        }

        return entry.FullName;
    }

    /// <summary>
    /// "name=value, ..." of the parameters the server sent (its ParamsForSend JSON), or the text as sent.
    /// </summary>
    private static string DescribeParameters(string parameters)
    {
        try
        {
            using var json = JsonDocument.Parse(parameters);
            var list = json.RootElement.EnumerateObject()
                .FirstOrDefault(p => p.NameEquals("TaskParameters") || p.NameEquals("taskParameters")).Value;
            if (list.ValueKind != JsonValueKind.Array)
            {
                return parameters;
            }

            var pairs = list.EnumerateArray().Select(p =>
                $"{Text(p, "Name")}={Text(p, "Value")}").ToList();
            return pairs.Count == 0 ? "(none)" : string.Join(", ", pairs);
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException)
        {
            return string.IsNullOrEmpty(parameters) ? "(none)" : parameters;
        }
    }

    private static string Text(JsonElement item, string name) =>
        item.EnumerateObject().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value is
            { ValueKind: not JsonValueKind.Undefined } value
            ? value.ValueKind == JsonValueKind.String ? value.GetString() ?? "" : value.GetRawText()
            : "";

    /// <summary>
    /// The SHA-256 of a project file in the server's form (upper-case hex).
    /// </summary>
    public static string Hash(byte[] data) => Convert.ToHexString(SHA256.HashData(data));
}
