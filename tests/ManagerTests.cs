/*
 * xUnit tests that check two Manager<T> settings implementations behave alike. The abstract base
 * holds every test and reaches an implementation only through Open, which returns the resolved
 * path, a getter for the current settings and an update delegate taking a backup flag. Each
 * derived class plugs in one library. xUnit builds a new instance per test, so each test works in
 * a fresh temp folder that Dispose removes.
 */
using System.Text.Json;
using Xunit;

public class Sample
{
    public string Title { get; set; } = "";
    public int Port { get; set; }
    public List<string> Tags { get; set; } = new();
}

/// <summary>
/// The jobs of Manager&lt;T&gt;, run against each version through <see cref="Open"/>; each test works in its own folder.
/// </summary>
public abstract class ManagerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    protected abstract (string Path, Func<Sample?> Settings, Action<Sample, bool> Update) Open(string? path);

    private string FilePath => Path.Combine(_dir, "settings.json");

    /// <summary>
    /// The recursive delete also removes backups and nested folders that tests create.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ReadsFileWithCommentsAndCyrillic()
    {
        // The // comment requires the reader to allow comments, and the Cyrillic text checks UTF-8
        // decoding.
        File.WriteAllText(FilePath, "{\n  // comment\n  \"Title\": \"Привет\",\n  \"Port\": 8080,\n  \"Tags\": [\"a\", \"б\"]\n}");

        var settings = Open(FilePath).Settings()!;

        Assert.Equal("Привет", settings.Title);
        Assert.Equal(8080, settings.Port);
        Assert.Equal(new[] { "a", "б" }, settings.Tags);
    }

    [Fact]
    public void MissingFolderIsCreatedAndNoFileWritten()
    {
        // The "new" subfolder does not exist yet, so opening must create it.
        var path = Path.Combine(_dir, "new", "settings.json");

        var manager = Open(path);

        Assert.True(Directory.Exists(Path.Combine(_dir, "new")));
        // Without a file, the settings are null and the constructor writes nothing.
        Assert.Null(manager.Settings());
        Assert.False(File.Exists(path));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    public void NullOrEmptyPathFallsBackToDefault(string? path) =>
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "SettingsManager", "settings.json"), Open(path).Path);

    [Fact]
    public void UpdateSettingsWritesIndentedUnescapedJson()
    {
        var manager = Open(FilePath);

        // false skips the backup; on a first save there is nothing to back up anyway.
        manager.Update(new Sample { Title = "Настройки", Port = 1, Tags = { "x" } }, false);

        Assert.Equal("Настройки", manager.Settings()!.Title);
        var text = File.ReadAllText(FilePath);
        Assert.Contains("\n  \"Title\": \"Настройки\"", text);
        // A second manager rereads the file to check the round trip from disk.
        var reread = Open(FilePath).Settings()!;
        Assert.Equal(("Настройки", 1), (reread.Title, reread.Port));
        Assert.Equal(new[] { "x" }, reread.Tags);
    }

    [Fact]
    public void BackupIsMadeOnlyWhenAskedAndFileExists()
    {
        var manager = Open(FilePath);
        manager.Update(new Sample { Title = "first" }, true);
        // The first save had no existing file, so only settings.json is present.
        Assert.Single(Directory.GetFiles(_dir));

        var old = File.ReadAllText(FilePath);
        manager.Update(new Sample { Title = "second" }, true);
        // A backup is named "_back-" plus a digit stamp plus the original file name.
        var backup = Assert.Single(Directory.GetFiles(_dir, "_back-*settings.json"));
        // The stamp is a four-digit group, five two-digit groups and a three-digit group, joined
        // by hyphens.
        Assert.Matches(@"^_back-\d{4}(-\d\d){5}-\d{3}settings\.json$", Path.GetFileName(backup));
        // The backup keeps the content from before the second save.
        Assert.Equal(old, File.ReadAllText(backup));

        manager.Update(new Sample { Title = "third" }, false);
        // false adds no file, leaving settings.json and the one backup.
        Assert.Equal(2, Directory.GetFiles(_dir).Length);
    }

    [Fact]
    public void InvalidJsonThrowsArgumentExceptionWithCause()
    {
        File.WriteAllText(FilePath, "{ not json");

        // The constructor parses an existing file at once, so bad JSON fails on open.
        var ex = Assert.Throws<ArgumentException>(() => Open(FilePath));

        Assert.Equal("settingsFilePath", ex.ParamName);
        Assert.IsAssignableFrom<JsonException>(ex.InnerException);
    }
}

public class JallevelManagerTests : ManagerTests
{
    protected override (string, Func<Sample?>, Action<Sample, bool>) Open(string? path)
    {
        var manager = new Jallevel.Norvedex.CustomGroup.StandardSolutions.SettingsManager.Manager<Sample>(path);
        // Settings is wrapped in a lambda so each call reads the current value, and the
        // UpdateSettings method group converts to Action<Sample, bool>.
        return (manager.SettingsFilePath, () => manager.Settings, manager.UpdateSettings);
    }
}

public class RalbeRaManagerTests : ManagerTests
{
    protected override (string, Func<Sample?>, Action<Sample, bool>) Open(string? path)
    {
        var manager = new RalbeRa.Standard.SettingsManager.Manager<Sample>(path);
        return (manager.SettingsFilePath, () => manager.Settings, manager.UpdateSettings);
    }
}
