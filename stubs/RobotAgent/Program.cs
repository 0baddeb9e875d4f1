// Stand-in for the robot agent and the host service (outside programs that connect to the server's
// AgentHub and HostHub). Usage:
//   RobotAgent agent --server http://127.0.0.1:5080 --key <agent machine key> [--run-seconds N]
//   RobotAgent agent --server ... --key ... --invoke <AgentHub method> [JSON arguments...]
//   RobotAgent host  --server http://127.0.0.1:5080 --key <host key>
// --invoke calls one AgentHub method and prints its result; each argument is read as JSON ('"text"',
// 5, '{"a":1}'), or taken as text when it is not JSON.
// Hub paths: --agent-hub (/agentHub), --host-hub (/hostHub), --project-hub (/projectHub).
using System.Runtime.InteropServices;
using System.Text.Json;
using RobotAgent;

Options options;
try
{
    options = Options.Parse(args);
}
catch (ArgumentException e)
{
    Console.Error.WriteLine(e.Message);
    Console.Error.WriteLine("Usage: RobotAgent agent|host --server <url> --key <machine key> [--run-seconds N] "
                            + "[--agent-hub /agentHub] [--host-hub /hostHub] [--project-hub /projectHub] [--invoke <method> [JSON args...]]");
    return 2;
}

// Ctrl+C and SIGTERM end the stand-in cleanly: it closes its connections before it exits.
using var stop = new CancellationTokenSource();
using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);

try
{
    if (options.Mode == "host")
    {
        await new HostService(options, new Log("host")).RunAsync(stop.Token);
        return 0;
    }

    var agent = new Agent(options, options.Key, new Log($"agent {options.Key}"));
    if (options.Invoke != null)
    {
        // One call to an AgentHub method, with each argument taken as JSON (or as text when it is not JSON).
        var arguments = options.InvokeArguments.Select(ParseArgument).ToArray();
        var result = await agent.InvokeOnceAsync(options.Invoke, arguments, stop.Token);
        Console.WriteLine(JsonSerializer.Serialize(result));
        return 0;
    }

    await agent.RunAsync(stop.Token);
    return 0;
}
catch (Exception e) when (e is not OperationCanceledException || !stop.IsCancellationRequested)
{
    Console.Error.WriteLine($"{options.Mode} failed: {e.Message}");
    return 1;
}
catch (OperationCanceledException)
{
    return 0;
}

void Stop(PosixSignalContext context)
{
    context.Cancel = true;
    stop.Cancel();
}

static object? ParseArgument(string text)
{
    try
    {
        return JsonSerializer.Deserialize<JsonElement>(text);
    }
    catch (JsonException)
    {
        return text;
    }
}
