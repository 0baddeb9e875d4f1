// Stand-in for the robot agent and the host service: the command line of the stand-in.
namespace RobotAgent;

/// <summary>
/// What the command line says: the mode (agent or host), the server, the machine key, the hub paths,
/// how long a robot run lasts, and for agent mode an optional single hub call.
/// </summary>
public sealed record Options(string Mode, Uri Server, Guid Key, string AgentHub, string HostHub, string ProjectHub,
    TimeSpan RunTime, string? Invoke, IReadOnlyList<string> InvokeArguments)
{
    public static Options Parse(string[] args)
    {
        if (args.Length == 0 || args[0] is not ("agent" or "host"))
        {
            throw new ArgumentException("The first argument is the mode: agent or host.");
        }

        var values = new Dictionary<string, string>
        {
            ["--server"] = "http://127.0.0.1:5080",
            ["--agent-hub"] = "/agentHub",
            ["--host-hub"] = "/hostHub",
            ["--project-hub"] = "/projectHub",
            ["--run-seconds"] = "1",
        };
        string? invoke = null;
        var invokeArguments = new List<string>();
        for (var i = 1; i < args.Length; i++)
        {
            if (args[i] == "--invoke" && i + 1 < args.Length)
            {
                invoke = args[i + 1];
                invokeArguments.AddRange(args.Skip(i + 2));
                break;
            }

            if (!(values.ContainsKey(args[i]) || args[i] == "--key") || i + 1 >= args.Length)
            {
                throw new ArgumentException($"Unexpected argument: {args[i]}");
            }

            values[args[i]] = args[++i];
        }

        if (!values.TryGetValue("--key", out var key) || !Guid.TryParse(key, out var machineKey))
        {
            throw new ArgumentException("--key must be the machine key (a GUID).");
        }

        if (!Uri.TryCreate(values["--server"], UriKind.Absolute, out var server))
        {
            throw new ArgumentException("--server must be an absolute URL.");
        }

        if (!double.TryParse(values["--run-seconds"], System.Globalization.CultureInfo.InvariantCulture, out var runSeconds) || runSeconds < 0)
        {
            throw new ArgumentException("--run-seconds must be a number of seconds.");
        }

        if (invoke != null && args[0] != "agent")
        {
            throw new ArgumentException("--invoke is for agent mode.");
        }

        return new Options(args[0], server, machineKey, values["--agent-hub"], values["--host-hub"], values["--project-hub"],
            TimeSpan.FromSeconds(runSeconds), invoke, invokeArguments);
    }
}
