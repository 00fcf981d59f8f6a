// Stand-in for the ParnasBaseControls library: the suite's settings, kept as INI-style
// key/value sections in one file under a single writable configuration folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ParnasBaseControls;

/// <summary>
/// The settings file <c>config.ini</c> in <see cref="ConfigsDirectory"/>: lines
/// <c>[section]</c> and <c>key=value</c>. Read when created; every change is written at once.
/// </summary>
public class MainConfig
{
    /// <summary>Environment variable that, when set, names the configuration folder.</summary>
    public const string ConfigsDirectoryVariable = "CYSARIX_CONFIGS_DIR";

    private static readonly object fileLock = new();
    private static string configsDirectory;

    /// <summary>
    /// The folder of all configuration files: the value assigned here, else the folder named by
    /// the CYSARIX_CONFIGS_DIR environment variable, else &lt;ApplicationData&gt;/CYSARIX
    /// (~/.config/CYSARIX on Linux). Created when missing.
    /// </summary>
    public static string ConfigsDirectory
    {
        get
        {
            string path = configsDirectory;
            if (string.IsNullOrWhiteSpace(path))
                path = Environment.GetEnvironmentVariable(ConfigsDirectoryVariable);
            if (string.IsNullOrWhiteSpace(path))
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                path = string.IsNullOrEmpty(appData)
                    ? Path.Combine(AppContext.BaseDirectory, "Configs")
                    : Path.Combine(appData, "CYSARIX");
            }
            Directory.CreateDirectory(path);
            return path;
        }
        set => configsDirectory = value;
    }

    private readonly Dictionary<string, Dictionary<string, string>> sections = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Full path of the settings file.</summary>
    public string FilePath { get; }

    public MainConfig()
    {
        FilePath = Path.Combine(ConfigsDirectory, "config.ini");
        lock (fileLock)
            Load();
    }

    internal string GetValue(string section, string key)
    {
        lock (fileLock)
            return sections.TryGetValue(section ?? "", out var values) && values.TryGetValue(key ?? "", out var value)
                ? value
                : null;
    }

    internal void SetValue(string section, string key, string value)
    {
        lock (fileLock)
        {
            // Re-read first so that changes written by another instance are kept.
            Load();
            if (!sections.TryGetValue(section ?? "", out var values))
                sections[section ?? ""] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            values[key ?? ""] = value ?? "";
            Save();
        }
    }

    private void Load()
    {
        sections.Clear();
        if (!File.Exists(FilePath))
            return;
        Dictionary<string, string> current = null;
        foreach (string rawLine in File.ReadAllLines(FilePath, Encoding.UTF8))
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                continue;
            if (line[0] == '[' && line[^1] == ']')
            {
                string name = line[1..^1].Trim();
                if (!sections.TryGetValue(name, out current))
                    sections[name] = current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                continue;
            }
            int eq = line.IndexOf('=');
            if (eq <= 0 || current == null)
                continue;
            current[line[..eq].Trim()] = Unescape(line[(eq + 1)..].Trim());
        }
    }

    private void Save()
    {
        var text = new StringBuilder();
        foreach (var section in sections)
        {
            text.Append('[').Append(section.Key).Append(']').AppendLine();
            foreach (var pair in section.Value)
                text.Append(pair.Key).Append('=').Append(Escape(pair.Value)).AppendLine();
            text.AppendLine();
        }
        try
        {
            File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Debug.WriteLine($"MainConfig: cannot write {FilePath}: {e.Message}");
        }
    }

    private static string Escape(string value)
        => value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");

    private static string Unescape(string value)
    {
        var result = new StringBuilder(value.Length);
        for (int i = 0; i < value.Length; i++)
        {
            if (value[i] == '\\' && i + 1 < value.Length)
            {
                char next = value[++i];
                result.Append(next switch { 'n' => '\n', 'r' => '\r', _ => next });
            }
            else
                result.Append(value[i]);
        }
        return result.ToString();
    }
}

/// <summary>One named section of a <see cref="MainConfig"/>.</summary>
public class SectionMainConfig
{
    private readonly string section;
    private readonly MainConfig config;

    public SectionMainConfig(string section, MainConfig config)
    {
        this.section = section;
        this.config = config ?? throw new ArgumentNullException(nameof(config));
    }

    /// <summary>The stored value, or null when the key is absent.</summary>
    public string GetValue(string key) => config.GetValue(section, key);

    /// <summary>Stores the value and writes the file at once.</summary>
    public void SetValue(string key, string value) => config.SetValue(section, key, value);
}

/// <summary>Paths of the configuration files.</summary>
public static class ConfigFile
{
    /// <summary>The configuration folder; the same as <see cref="MainConfig.ConfigsDirectory"/>.</summary>
    public static string PathMainFolderConfigs => MainConfig.ConfigsDirectory;
}
