/*
 * Persists preferences as JSON under the per-user application data folder and mirrors only the
 * language into the current user's registry key. Load falls back to defaults on any read or parse
 * failure. Save writes the file first, then the registry value that DefaultLanguage reads back.
 */
using System.IO;
using System.Runtime.Versioning;
using System.Text.Json;
using Microsoft.Win32;

namespace ZipRar.Services;

/// <summary>Small persisted state for app behavior.</summary>
public sealed class AppSettings
{
    private const string RegistryKey = @"Software\ZipRar";
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "ZipRar", "settings.json");
    /// <summary>
    /// The initializer also runs when Load deserializes, so the registry is read even when the file
    /// later supplies a language.
    /// </summary>
    public string Language { get; set; } = DefaultLanguage();
    /// <summary>
    /// Format and Overwrite have no initializer, so they start at each enum's zero value.
    /// </summary>
    public ZipRar.Core.CreateFormat Format { get; set; }
    public ZipRar.Core.OverwriteMode Overwrite { get; set; }
    public ZipRar.Core.CompressionPreset Preset { get; set; } = ZipRar.Core.CompressionPreset.Normal;
    public bool OpenAfterExtract { get; set; } = true;
    public bool AutoUpdate { get; set; } = true;
    public DateTime LastUpdateCheck { get; set; }

    /// <summary>Uses the installer-selected language when present, otherwise a Vietnamese-first best effort.</summary>
    [SupportedOSPlatform("windows")]
    private static string DefaultLanguage()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RegistryKey);
        // Only "vi" or "en" is accepted from the registry; any other value or a missing key falls
        // through to the UI culture, e.g. a French system yields "en".
        if (key?.GetValue(nameof(Language)) is string value && (value == "vi" || value == "en")) return value;
        return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "vi" ? "vi" : "en";
    }

    public static AppSettings Load()
    {
        // A missing file, denied access, malformed JSON or a literal null document all produce
        // fresh defaults instead of an exception.
        try { return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new(); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { return new(); }
    }

    public void Save()
    {
        try
        {
            // Creates the ZipRar folder on first save; the call does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this));
            using var key = Registry.CurrentUser.CreateSubKey(RegistryKey);
            key.SetValue(nameof(Language), Language);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
