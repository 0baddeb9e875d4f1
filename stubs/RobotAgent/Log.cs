// Stand-in for the robot agent and the host service: the stand-in's own log, written to the console
// and kept (its last lines) for the diagnostic data the server asks an agent for.
namespace RobotAgent;

public sealed class Log(string source)
{
    private const int Kept = 500;
    private static readonly Queue<string> Lines = new();

    public void Write(string message)
    {
        var line = $"{DateTime.UtcNow:O} [{source}] {message}";
        lock (Lines)
        {
            Lines.Enqueue(line);
            if (Lines.Count > Kept)
            {
                Lines.Dequeue();
            }

            Console.WriteLine(line);
        }
    }

    /// <summary>
    /// The last lines of the log, oldest first.
    /// </summary>
    public static List<string> Last(int count)
    {
        lock (Lines)
        {
            return Lines.Skip(Math.Max(0, Lines.Count - Math.Max(0, count))).ToList();
        }
    }
}
