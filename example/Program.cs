/*
 * Command-line example that opens settings through one Manager<T>, prints the path and values,
 * and, when given a new title, saves it and reads the file back through the aliased second
 * Manager<T>. This shows that both read the same file.
 */
using Jallevel.Norvedex.CustomGroup.StandardSolutions.SettingsManager;
using RalbeRaManager = RalbeRa.Standard.SettingsManager.Manager<ExampleSettings>;

// Usage: dotnet run --project example -- [<settings file> [<new title>]]
Manager<ExampleSettings> manager;
try
{
    // With no first argument this passes null, and the manager picks its default path: the tests
    // expect SettingsManager/settings.json beside the app.
    manager = new Manager<ExampleSettings>(args.Length > 0 ? args[0] : null);
}
catch (ArgumentException e)
{
    // Per the tests, unreadable JSON in an existing file also lands here as ArgumentException;
    // exit code 1 marks failure.
    Console.WriteLine(e.Message);
    return 1;
}

Console.WriteLine($"Settings file: {manager.SettingsFilePath}");
Print(manager.Settings);

if (args.Length > 1)
{
    // Settings are null when no file exists yet, so the save starts from defaults: empty title,
    // port 0, no tags.
    var settings = manager.Settings ?? new ExampleSettings();
    settings.Title = args[1];
    manager.UpdateSettings(settings);
    Console.WriteLine("Saved the new title, with a backup of the old file if there was one.");
    Console.Write("Read back by RalbeRa's manager: ");
    // A fresh manager rereads from disk, so this shows the saved file rather than cached state.
    Print(new RalbeRaManager(manager.SettingsFilePath).Settings);
}
return 0;

static void Print(ExampleSettings? settings) => Console.WriteLine(settings == null
    ? "No settings yet."
    : $"Title: {settings.Title}, Port: {settings.Port}, Tags: {string.Join(", ", settings.Tags)}");

public class ExampleSettings
{
    public string Title { get; set; } = "";
    public int Port { get; set; }
    public List<string> Tags { get; set; } = new();
}
