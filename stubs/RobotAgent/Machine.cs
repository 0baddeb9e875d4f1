// Stand-in for the robot agent and the host service: what they report about the machine they run on
// (client info, state, diagnostic data, a screenshot), read from this machine.
using System.Diagnostics;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace RobotAgent;

/// <summary>
/// The machine facts sent with UpdateAgentInfoExtAsync / UpdateHostInfoExtAsync (the server's ClientInfo).
/// </summary>
public sealed record ClientInfo(string OperationSystem, string ComputerName, string? MacAddress);

/// <summary>
/// The agent's answer to GetState (the server's StateModel). The server knows Offline (0) only and
/// takes any other answer as an agent that is alive.
/// </summary>
public sealed record StateReply(LifeState State);

public enum LifeState
{
    Offline = 0,
    Idle = 1,
    Running = 2,
}

public static class Machine
{
    public static string Version => typeof(Machine).Assembly.GetName().Version?.ToString() ?? "1.0.0";

    public static ClientInfo ClientInfo() => new(RuntimeInformation.OSDescription, Environment.MachineName, MacAddress());

    /// <summary>
    /// The name/value pairs sent with UpdateAgentInfo.
    /// </summary>
    public static Dictionary<string, string> AgentData() => new()
    {
        ["MachineName"] = Environment.MachineName,
        ["UserName"] = Environment.UserName,
        ["OS"] = RuntimeInformation.OSDescription,
        ["ProcessorCount"] = Environment.ProcessorCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
        ["Runtime"] = RuntimeInformation.FrameworkDescription,
        ["AgentVersion"] = Version,
    };

    /// <summary>
    /// The answer to RequestDiagnosticData, as JSON in the form of the server's DiagnosticData: the share
    /// of memory in use, this machine's largest processCount processes by memory (working set in MB), and
    /// the last logCount lines of the stand-in's log as the application event log (it reads no system log).
    /// </summary>
    public static string Diagnostics(int processCount, int logCount)
    {
        var processes = Process.GetProcesses()
            .Select(p =>
            {
                using (p)
                {
                    try
                    {
                        return new { p.ProcessName, p.WorkingSet64 };
                    }
                    catch (Exception e) when (e is InvalidOperationException or System.ComponentModel.Win32Exception)
                    {
                        return null;
                    }
                }
            })
            .Where(p => p != null)
            .OrderByDescending(p => p!.WorkingSet64)
            .Take(Math.Max(0, processCount))
            .Select(p => new { Name = p!.ProcessName, WorkingSetSize = Math.Round(p.WorkingSet64 / 1048576.0, 1) })
            .ToList();
        // The memory load is the one the last collection saw: one is made now, so that there is one.
        GC.Collect(0);
        var memory = GC.GetGCMemoryInfo();
        var lines = Log.Last(logCount);
        return JsonSerializer.Serialize(new
        {
            AllocatedMemoryPercent = memory.TotalAvailableMemoryBytes > 0
                ? (100.0 * memory.MemoryLoadBytes / memory.TotalAvailableMemoryBytes).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)
                : string.Empty,
            TopConsumingProcesses = processes,
            LastMessagesFromSystemEventLog = Array.Empty<object>(),
            LastMessagesFromApplicationEventLog = lines.Select((line, i) => new
            {
                TimeGenerated = line.Split(' ', 2)[0],
                EventType = "Information",
                SourceName = "RobotAgent",
                Message = line.Split(' ', 2).ElementAtOrDefault(1) ?? string.Empty,
                RecordNumber = (uint)(i + 1),
            }),
        });
    }

    /// <summary>
    /// The answer to RequestScreenshot: a PNG of one solid colour (this stand-in has no screen).
    /// </summary>
    public static byte[] Screenshot(int width, int height)
    {
        var row = new byte[1 + width * 3];
        for (var x = 0; x < width; x++)
        {
            row[1 + x * 3] = 0x1E;
            row[2 + x * 3] = 0x6F;
            row[3 + x * 3] = 0xC8;
        }

        using var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, leaveOpen: true))
        {
            for (var y = 0; y < height; y++)
            {
                zlib.Write(row);
            }
        }

        var header = new byte[13];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8; // bit depth
        header[9] = 2; // colour type RGB
        using var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        WriteChunk(png, "IHDR", header);
        WriteChunk(png, "IDAT", pixels.ToArray());
        WriteChunk(png, "IEND", []);
        return png.ToArray();
    }

    private static string? MacAddress() => NetworkInterface.GetAllNetworkInterfaces()
        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
        .Select(n => n.GetPhysicalAddress().ToString())
        .FirstOrDefault(a => a.Length > 0);

    private static void WriteChunk(Stream png, string type, byte[] data)
    {
        var typeAndData = new byte[4 + data.Length];
        System.Text.Encoding.ASCII.GetBytes(type, typeAndData);
        data.CopyTo(typeAndData, 4);
        Span<byte> number = stackalloc byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
        png.Write(number);
        png.Write(typeAndData);
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(number, Crc32(typeAndData));
        png.Write(number);
    }

    private static uint Crc32(byte[] bytes)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
        }

        return ~crc;
    }
}
