namespace Seamarks.Tests;

using Seamarks.ConsoleHost;

/// <summary>The console host on a fresh data folder, run one typed command a line.</summary>
public sealed class Session : IDisposable
{
    private readonly StringWriter output = new();

    public Session(string? dataFolder = null, string? assetsFolder = null)
    {
        this.DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("seamarks").FullName;
        this.Host = new ConsoleHost(this.DataFolder, this.output, assetsFolder);
    }

    public string DataFolder { get; }
    public ConsoleHost Host { get; }

    /// <summary>Runs the lines and returns what they printed.</summary>
    public string Run(params string[] lines)
    {
        this.output.GetStringBuilder().Clear();
        foreach (var line in lines) this.Host.Execute(line);
        return this.output.ToString();
    }

    public void Dispose() => this.Host.Dispose();
}
