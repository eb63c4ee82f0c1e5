using System.Text.Encodings.Web;
using System.Text.Json;

namespace Jallevel.Norvedex.CustomGroup.StandardSolutions.SettingsManager;
/// <summary>
/// Представляет объект, управляющий настройками интеграции.
/// </summary>
public class Manager<T>
{
    /// <summary>
    /// Cyrillic is written unescaped and comments in the file are skipped on read.
    /// </summary>
    private readonly JsonSerializerOptions _serializerOptions = new()
    {
        IgnoreReadOnlyFields = true,
        IgnoreReadOnlyProperties = true,
        Encoder = JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.BasicLatin,
            System.Text.Unicode.UnicodeRanges.Cyrillic),
        ReadCommentHandling = JsonCommentHandling.Skip,
        WriteIndented = true
    };

    private T _settings;

    /// <summary>
    /// Возвращает путь к файлу с настройками интеграции.
    /// </summary>
    public string SettingsFilePath { get; }

    /// <summary>
    /// Возвращает текущие настройки интеграции.
    /// </summary>
    public T Settings => _settings;

    /// <summary>
    /// Создает новый объект менеджера настроек.
    /// </summary>
    /// <param name="settingsFilePath">Путь к файлу с настройками. Если параметр не задан, поиск будет производиться по пути к исполняемой библиотеке.</param>
    /// <exception cref="ArgumentException">Файл настроек существует, но не может быть прочитан.</exception>
    /// <exception cref="ArgumentNullException" />
    public Manager(string? settingsFilePath = null)
    {
        // Both null and an empty string fall back to SettingsManager/settings.json under the
        // application base folder.
        SettingsFilePath = string.IsNullOrEmpty(settingsFilePath)
            ? Path.Combine(AppContext.BaseDirectory, "SettingsManager", "settings.json")
            : settingsFilePath;

        var directory = Path.GetDirectoryName(SettingsFilePath) ??
                        throw new ArgumentNullException(nameof(settingsFilePath), "Менеджер настроек: неверный формат строки для пути к файлу настроек.");

        if (Directory.Exists(directory) == false)
            Directory.CreateDirectory(directory);

        // With no file, Settings stays at default (null for reference types) and nothing is
        // written until UpdateSettings.
        if (File.Exists(SettingsFilePath) == false)
            return;

        // Any read or parse failure is rethrown as ArgumentException, keeping the cause as the
        // inner exception.
        try
        {
            lock (SettingsFilePath)
            {
                // A file holding only the JSON literal null yields default here despite the
                // null-forgiving operator.
                _settings = JsonSerializer.Deserialize<T>(File.ReadAllText(SettingsFilePath), _serializerOptions)!;
            }
        }
        catch (Exception ex) { throw new ArgumentException($"Менеджер настроек: файл по заданному пути существует, но не может быть прочитан. {ex.Message}", nameof(settingsFilePath), ex); }
    }

    /// <summary>
    /// Обновляет настройки объекта в файле на диске.
    /// </summary>
    /// <param name="newSettings">Новые настройки.</param>
    /// <param name="getBackUp">Создать резервную копию файла перед сохранением новых данных.</param>
    public void UpdateSettings(T newSettings, bool getBackUp = true)
    {
        // The in-memory value is replaced before the write, so if the backup or the write throws,
        // Settings already returns the new value.
        _settings = newSettings;

        // The backup is a copy in the same folder, named "_back-" plus a millisecond timestamp
        // plus the original file name. It is skipped when no file exists yet.
        if (getBackUp && File.Exists(SettingsFilePath))
            File.Copy(SettingsFilePath, Path.Combine(Path.GetDirectoryName(SettingsFilePath) ?? AppContext.BaseDirectory,
                $"_back-{DateTime.Now:yyyy-MM-dd-HH-mm-ss-fff}{Path.GetFileName(SettingsFilePath)}"));

        lock (SettingsFilePath)
            File.WriteAllText(SettingsFilePath, JsonSerializer.Serialize(_settings, _serializerOptions));
    }
}
