// Console host standing in for the game (not the game itself): reads one command a line from standard
// input. Usage: dotnet run --project stubs/ConsoleHost -- [--data FOLDER]
using Seamarks.ConsoleHost;

var dataAt = Array.IndexOf(args, "--data");
var dataFolder = dataAt >= 0 ? args[dataAt + 1] : Path.Combine(Environment.CurrentDirectory, "seamarks-data");
using var host = new ConsoleHost(dataFolder, Console.Out);
while (Console.ReadLine() is { } line)
{
    host.Execute(line);
}
