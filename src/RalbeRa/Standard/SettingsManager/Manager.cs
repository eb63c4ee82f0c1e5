using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace RalbeRa.Standard.SettingsManager;

// Менеджер настроек
public class Manager<T>
{
    // Путь к файлу настроек
    public string SettingsFilePath { get; }

    // Настройки
    private T _settings;
    /// <summary>
    /// Stays default(T) when no settings file existed at construction, and the deserializer's
    /// result may also be null for a JSON "null" document.
    /// </summary>
    public T? Settings => _settings;

    // Параметры (де)сериализации настроек
    private readonly JsonSerializerOptions _serializerOptions = new()
    {
        IgnoreReadOnlyFields = true,
        IgnoreReadOnlyProperties = true,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.Cyrillic),
        ReadCommentHandling = JsonCommentHandling.Skip,
        WriteIndented = true
    };

    /// <summary>
    /// A null or empty path falls back to SettingsManager/settings.json under the application base
    /// directory.
    /// </summary>
    public Manager(string? settingsFilePath = null)
    {
        // Задание пути к файлу настроек
        SettingsFilePath = string.IsNullOrEmpty(settingsFilePath) ? Path.Combine(AppContext.BaseDirectory, "SettingsManager", "settings.json") : settingsFilePath;

        // Проверка наличия директории для файла настроек
        var directory = Path.GetDirectoryName(SettingsFilePath);
        // GetDirectoryName returns null for a root path, so such a path is rejected here.
        if (directory == null) throw new ArgumentNullException(nameof(directory), "Менеджер настроек: неверный формат строки для пути к файлу настроек.");

        // Создание новой директории при отсутствии
        if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

        // При отсутствии файла настроек чтение не выполняется
        if (!File.Exists(SettingsFilePath)) return;

        // Чтение файла настроек, если файл действительно существует
        try
        {
            lock (SettingsFilePath)
                _settings = JsonSerializer.Deserialize<T>(File.ReadAllText(SettingsFilePath), _serializerOptions)!;
        }
        catch (Exception e)
        {
            // Any read or parse failure is rethrown as ArgumentException, keeping the original as
            // the inner exception.
            throw new ArgumentException(
                $"Менеджер настроек: файл по заданному пути существует, но не может быть прочитан. {e.Message}", nameof(settingsFilePath), e);
        }
    }

    // Сохранение обновлённых настроек
    public void UpdateSettings(T newSettings, bool getBackUp = true)
    {
        // Settings are replaced in memory before the backup and the write, so if either throws,
        // Settings already holds the new values while the file still holds the old ones.
        _settings = newSettings;

        // При указании необходимости, делается бэкап файла настроек
        if (getBackUp && File.Exists(SettingsFilePath))
            File.Copy(SettingsFilePath, Path.Combine(Path.GetDirectoryName(SettingsFilePath) ?? AppContext.BaseDirectory,
                $"_back-{DateTime.Now:yyyy-MM-dd-HH-mm-ss-fff}{Path.GetFileName(SettingsFilePath)}"));

        lock (SettingsFilePath)
            File.WriteAllText(SettingsFilePath, JsonSerializer.Serialize(_settings, _serializerOptions));
    }
}
