using System;
using System.IO;
using System.Linq;

/// <summary>
/// Starts the host: Host [DATA_FOLDER] [--select] [--sandbox], then one command a line on standard input.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        string dataPath = args.FirstOrDefault(a => !a.StartsWith("--")) ?? Path.Combine(Path.GetTempPath(), "settings-host");
        var host = new Host(Path.GetFullPath(dataPath), args.Contains("--select"), args.Contains("--sandbox"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            host.Run(line);
        }
    }
}
